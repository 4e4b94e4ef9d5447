/*
 * Opens the PM account's link through the shell. InitInstanceProperties builds the account from
 * application variables and checks it, storing it in _account, and Execute then relies on that
 * stored account. ExecuteResult is true only when opening the link throws nothing.
 */
using GingerCore;
using GingerCore.Config;
using System;

namespace RaltaTec
{
    [ConfigDisplayName("Открыть страницу поиска в PM")]
    [ConfigDescription("Исполняемый компонент открывающий станицу поиска в ZenlaTo Online")]
    public class WebMobileOpenSearchPageComponent : GingerComponentBase, IGingerExecutableComponent
    {
        private GingerContext _execContext = new GingerContext();

        public GingerContext ExecuteContext
        {
            get { return _execContext; }
        }

        public bool ExecuteResult { get; private set; }

        private MobilePMAccount _account = null;

        public void Execute()
        {
            ExecuteResult = false;
            try
            {
                // Any exception from building or opening the link is reported and leaves the
                // result false.
                ShellUtils.OpenFile(_account.GetLink());
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                return;
            }
            ExecuteResult = true;
        }

        protected override bool InitInstanceProperties()
        {
            //проверим параметры аккаунта PM
            _account = MobilePMAccount.CreateFromApplicationVaraiables(AppManager);
            if (_account == null)
            {
                //ошибка, пользователь введет данные в Config
                return false;
            }

            string errCaption;
            string errMsg;
            // Only the caption of a failed check is shown; the detail text goes unused here.
            if (!_account.Check(out errCaption, out errMsg))
            {
                AppManager.SendMessage(errCaption, GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }
            return true;
        }
    }
}
