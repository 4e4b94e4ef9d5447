/*
 * Goes through every offer document held by the configured offer service and calls SaveLexemCashe
 * on each one, showing progress in a wait indicator. InitInstanceProperties must run first,
 * because it resolves the service that Execute iterates over.
 */
using GingerCore;
using GingerCore.Config;

namespace RaltaTec
{[ConfigDisplayName("Обновление лексем в БД")]
    [ConfigDescription("Для всех загруженных прайсов запускает метод SaveLexemCashe")]
    public class UpdateAllLexemDBComponent:GingerComponentBase,IGingerExecutableComponent
    {
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        public bool ExecuteResult { get;private set; }
        GingerContext _executeContext = new GingerContext();

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(IOfferService))]
        public int OfferServiceID { get; set; }

        /// <summary>
        /// Set only in InitInstanceProperties.
        /// </summary>
        OfferServiceDB _service;



        /// <summary>
        /// Each document is cast to OfferDocumentDB before saving. The progress text counts from 1,
        /// so after the first of 10 documents it reads 1 of 10. ExecuteResult becomes true only
        /// after the loop completes.
        /// </summary>
        public void Execute()
        {
            ExecuteResult = false;
            AppManager.WaitBegin("Запуск");
            for (int i = 0; i < _service.OfferDocuments.Count; i++)
            {
                ((OfferDocumentDB)_service.OfferDocuments[i]).SaveLexemCashe();
                int res = i + 1;
                AppManager.WaitUpdate("Обновлен "+res.ToString()+" из " + _service.OfferDocuments.Count.ToString());
            }
            AppManager.WaitEnd();
            ExecuteResult = true;
        }

        /// <summary>
        /// The selection filter allows any IOfferService, but only an OfferServiceDB is accepted
        /// here. Any other service fails initialisation with a configuration error.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            _service = AppManager.GetService(OfferServiceID) as OfferServiceDB;
            if (_service == null)
            {
                AppManager.SendConfigurationError("Не удалось найти сервис предложений");
                return false;
            }
            return true;
        }
    }
}
