using System;
using System.Collections.Generic;

namespace GingerCore.Mail
{
    public interface IMailMessageStorage
    {
        /// <summary>
        /// Взвращает список UID, которые сохранены локально после указанной даты
        /// </summary>
        /// <param name="account"></param>
        /// <param name="sinceDate"></param>
        /// <returns></returns>
        HashSet<int> GetStoredUIDs(MailAccount account, DateTime sinceDate);

        /// <summary>
        /// Заполняем списко mailInfoList
        /// </summary>
        /// <param name="account"></param>
        /// <param name="uids"></param>
        /// <param name="mailInfoList"></param>
        void FillMailMessagesList(MailAccount account, int[] uids, List<MailMessageInfo> mailInfoList);

        void FillMailMessagesList(MailAccount account, DateTime AfterDate, List<MailMessageInfo> mailInfoList);

        bool AddMailMessageInfo(MailAccount account, MailMessageInfo info);

        void SetMessageSeen(MailAccount account, MailMessageInfo info);

        void SetMessageSeen(MailAccount account, long uid);

        void CompressStorages(System.DateTime before);

        void SetAccountManager(MailAccountsManager manager);

    }
}
