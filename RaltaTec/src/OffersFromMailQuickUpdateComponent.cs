/*
 * Loads offers from mail through an OfferMailDetectList into the configured offer service and
 * reports how many documents were loaded. InitInstanceProperties resolves the service by
 * OfferServiceID and fails when it is not an IOfferService; Execute then passes it with a cutoff
 * date and a list that collects the loaded documents.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.Collections.Generic;

namespace RaltaTec
{
    /// <summary>
    /// Быстрое получение прайс-листов с последующим обновлением
    /// </summary>
    [ConfigDescription("Исполняемый компонент - загрузка прайс-листов за последние сутки из почты")]
    public class OffersFromMailQuickUpdateComponent : GingerComponentBase, IGingerExecutableComponent
    {
        #region IGingerExecutableComponent members
        public GingerContext ExecuteContext { get { return _context; } }
        #endregion IGingerExecutableComponent members

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        public int OfferServiceID { get; set; }

        public bool ExecuteResult { get; private set; }

        public void Execute()
        {
            ExecuteResult = false;
            OfferMailDetectList detectedMailList = new OfferMailDetectList();
            // определяем за сутки назад
            var dateTake = DateTime.Now.Date.AddDays(-1);
            // пробуем его получить
            List<IOfferDocument> docList = new List<IOfferDocument>();
            // dateTake is midnight of the previous local day; for example a run at 15:00 on any
            // day passes 00:00 of the day before, whatever the hour.
            detectedMailList.QuickCheckAndLoadOffersNoEvents(_service, dateTake, docList);
            // The reported number is how many documents the call placed in docList; ExecuteResult
            // becomes true even when that number is 0.
            AppManager.SendMessage("Обновлено предложений - " + docList.Count.ToString(), GetDisplayName(), MessageLevel.Information);
            ExecuteResult = true;
        }

        #region dependency injection
        protected override bool InitInstanceProperties()
        {
            _service = AppManager.GetService(OfferServiceID) as IOfferService;
            if (_service == null)
            {
                AppManager.SendConfigurationError("Offer service not found");
                return false;
            }
            return true;
        }

        private IOfferService _service;
        private GingerContext _context = new GingerContext();
        #endregion dependency injection
    }
}
