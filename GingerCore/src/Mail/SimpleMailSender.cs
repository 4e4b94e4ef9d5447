using System;
using System.Collections.Generic;
using System.Threading;

namespace GingerCore.Mail
{
    /// <summary>
    /// Класс реализует отправку писем требуемому списку получателей
    /// с учетом ограничений, задаваемых в аккаунте по количествам одновременно отправляемых
    /// писем, частоте и задержкам между отправками
    /// </summary>
    public class SimpleMailSender
    {
        /// <summary>
        /// Отправка одиночного сообщения
        /// </summary>
        private bool SendSingle(MailAccount account)
        {
            SendPotionStartSend?.Invoke(this, new EventArgs());
            try
            {
                Service.SendMail(account, Recipients.Keys[0], MessageTitle, MessageBody, Attachments.ToArray(), CopyToSender);
            }
            catch (Exception ex)
            {
                Service.AppManager.SendMessage(ex, Service.GetDisplayName(), MessageLevel.critical);
                SendPotionFailed?.Invoke(this, new EventArgs());
                return false;
            }
            Recipients[Recipients.Keys[0]] = true;
            SendPotionSuccess?.Invoke(this, new EventArgs());
            SendAll?.Invoke(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Выполняет отправку массового сообщения
        /// </summary>
        private bool SendMass(MailAccount account)
        {

            int maxCount = GetMaxRecipientsCount(account);
            List<string> reciepents = new List<string>();
            for (int i = 0; i < Recipients.Count; i++)
            {
                reciepents.Add(Recipients.Keys[i]);
                if (reciepents.Count == maxCount || i == Recipients.Count - 1)
                {
                    SendPotionStartSend?.Invoke(this, new EventArgs());
                    if (!Service.SendMail(account, reciepents.ToArray(), MessageTitle, MessageBody, Attachments.ToArray()))
                    {
                        SendPotionFailed?.Invoke(this, new EventArgs());
                        return false;
                    }
                    foreach (string reciepent in reciepents)
                    {
                        Recipients[reciepent] = true;
                    }
                    reciepents.Clear();
                    SendPotionSuccess?.Invoke(this, new EventArgs());
                    if (i < Recipients.Count - 1)
                    {
                        // Засыпаем, если это не последняя порция и есть задержка
                        if (account.DelaySendingInSec > 0)
                        {
                            SendPaused?.Invoke(this, new EventArgs());
                            Thread.Sleep(account.DelaySendingInSec * 1000);
                            SendPausedEnded?.Invoke(this, new EventArgs());
                        }
                    }

                }
            }
            SendAll?.Invoke(this, new EventArgs());
            return true;
        }



        public event EventHandler SendPotionStartSend;
        public event EventHandler SendPotionSuccess;
        public event EventHandler SendPotionFailed;
        public event EventHandler SendPaused;
        public event EventHandler SendPausedEnded;
        public event EventHandler SendAll;
        /// <summary>
        /// Сервис фактической отправки сообщений
        /// </summary>
        public MailService Service
        {
            get;
            set;
        }

        /// <summary>
        /// Акаунт отправки
        /// </summary>
        public MailAccount Account
        {
            get;
            set;
        }

        /// <summary>
        /// Отправлять ли копию отправителю
        /// </summary>
        public bool CopyToSender
        {
            get;
            set;
        }


        /// <summary>
        /// Список получателей
        /// </summary>
        public SortedList<string, bool> Recipients = new SortedList<string, bool>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Заглавие сообщения
        /// </summary>
        public string MessageTitle { get; set; }
        /// <summary>
        /// Тело сообщения
        /// </summary>
        public string MessageBody { get; set; }

        /// <summary>
        /// Список имен файлов вложения (если не нужно, то пустой)
        /// </summary>
        public List<string> Attachments = new List<string>();

        public void FillRecipients(string[] adresses)
        {
            Recipients.Clear();
            foreach (string adress in adresses)
            {
                if (MailService.IsValidEmail(adress) && (!Recipients.ContainsKey(adress)))
                {
                    Recipients.Add(adress, false);
                }
            }
        }

        /// <summary>
        /// Возвращает количество необходимых потоков для отправки имеющихся получателей
        /// </summary>
        /// <param name="account">Аккаунт для проверки</param>
        public int GetRequiedMessagesCount(MailAccount account)
        {
            if (account == null) return 0;
            if (Recipients.Count == 0) return 0;

            int maxCount = GetMaxRecipientsCount(account);

            return (Recipients.Count + maxCount - 1) / maxCount;

        }
        /// <summary>
        /// Возвращает количество максимально допустимого для аккаунта количество получателей в одном сообщении
        /// </summary>
        /// <param name="account">Аккаунт для проверки</param>
        public int GetMaxRecipientsCount(MailAccount account)
        {
            if (account == null)
            {
                return 5;
            }
            if (account.MaxRecipientsCount <= 0)
            {
                return 5;
            }
            return account.MaxRecipientsCount;
        }

        /// <summary>
        /// Отправка письма с учетом настроек аккаунта
        /// </summary>
        public bool Send()
        {
            if (Recipients.Count == 0)
            {
                Service.AppManager.SendMessage("No recipients supplied", Service.GetDisplayName(), MessageLevel.warning, false, false);
                return false;
            }
            if (Recipients.Count == 1)
            {
                return SendSingle(Account);
            }
            else
            {
                return SendMass(Account);
            }
        }
    }
}
