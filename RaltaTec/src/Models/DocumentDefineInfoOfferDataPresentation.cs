/*
 * Binds a perfume definer list to the rows of the current offer document and exposes scriptable
 * commands to rematch them. The controller set up by the base class must be a
 * DefineInfoOfferDataList. InitController must run before SetDocument, ExecuteRefresh or the
 * detect commands, since all of them use that list. SetDocument and a full refresh reload the list
 * from the document's rows, while a single-row refresh rematches one row through the perfume
 * service. The detect commands run a DefineInfoDetector over all definers or only over unmatched
 * ones, then raise a list change so views reread the values.
 */
using GingerCore;
using GingerCore.Config;
using Config = GingerCore.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTec.Models
{
    /// <summary>
    /// Слой для определения предложения
    /// </summary>
    [ConfigDisplayName("Определитель парфюмерии - представление в прайс-листе")]
    [ConfigDescription("Сопоставление записей в прайс-листе с моделью Парфюмерный Каталог")]
    public class DocumentDefineInfoOfferDataPresentation : DataPresentationDataList, IDocumentChildPresentation
    {
        /// <summary>
        /// Список определений
        /// </summary>
        private DefineInfoOfferDataList _defineList;

        /// <summary>
        /// Документ определения
        /// </summary>
        private IOfferDocument _doc;

        /// <summary>
        /// Документ предложений
        /// </summary>
        public IGingerDocument Document => _doc;

        /// <summary>
        /// A document that is not an offer document shows a message and leaves the list unchanged,
        /// although _doc is now null.
        /// </summary>
        public void SetDocument(IGingerDocument doc)
        {
            _doc = doc as IOfferDocument;
            if(_doc == null)
            {
                AppManager.SendMessage("Текущий документ не является предложением", GetDisplayName());
                return;
            }
            _defineList.Load(_doc.Rows);
            ResetItems();
        }
        
        /// <summary>
        /// Инициализация контроллера
        /// </summary>
        /// <returns></returns>
        protected override bool InitController()
        {
            // Base initialization runs first. The controller it provides must be the offer definer
            // list; otherwise a message is shown and false is returned.
            var r = base.InitController();
            if (r)
            {
                _defineList = Controller as DefineInfoOfferDataList;
                if(_defineList == null)
                {
                    AppManager.SendMessage("Контроллер предложений не является парфюмерным прайс-листом", GetDisplayName());
                    r = false;
                }                
            }
            return r;
        }

        public override bool ExecuteRefresh(int rowIndex = -1)
        {
            // A negative index reloads every row from the document. A valid index rematches only
            // that definer, and an index past the end returns false.
            if(rowIndex < 0)
            {
                _defineList.Load(_doc.Rows);
                ResetItems();
            }
            else if(rowIndex < _defineList.Count)
            {
                // The offer's native name is the text matched, since DefineInfoOffer.ItemName
                // reads OfferRow.NativeName.
                _defineList.ParfumService.ResetDefineInfo(_defineList[rowIndex].ItemName, _defineList[rowIndex]);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Идентификатор компонента для интерактивного обучения
        /// </summary>
        [Config.Configurable(typeof(ConfigGingerComponent))]
        [Config.SelectType(typeof(IParfumPropertyLearnComponent))]
        [PropertyDisplayName("Компонент обучения")]
        [PropertyDescription("Визуальный компонент для ввода синонимов парфюмерных свойств")]
        public int LearnComponentID { get; set; }

        /// <summary>
        /// Определение всех записей
        /// </summary>
        [Config.ScriptableMethod("Переопределение представления всех записей")]
        public void ExecuteDetect()
        {
            
            // Detection runs over the whole list, then RaiseListChanged tells views to reread.
            DefineInfoDetector detector = new DefineInfoDetector(_defineList, _defineList.ParfumService);
            detector.DetectAll();
            RaiseListChanged();
        }

        /// <summary>
        /// Обработка только несопоставленных данных
        /// </summary>
        [Config.ScriptableMethod("Переопределение представления для несопоставленных")]
        public void ExecuteDetectUnkown()
        {
            // Collects only definers whose offer row is not marked Defined, so rows that are
            // already matched keep their results.
            List<DefineInfoOffer> lst = new List<DefineInfoOffer>();
            foreach (var i in _defineList)
            {
                if (!i.OfferRow.Defined)
                {
                    lst.Add(i);
                }
            }
            DefineInfoDetector detector = new DefineInfoDetector(lst, _defineList.ParfumService);
            detector.DetectAll();

            RaiseListChanged();
        }
        /// <summary>
        /// Обработка брендов и линий для только несопоставленных данных
        /// </summary>
        [Config.ScriptableMethod("Переопределение представления брендов и ароматов для несопоставленных")]
        public void ExecuteDetectBrandUnkown()
        {
            List<DefineInfoOffer> lst = new List<DefineInfoOffer>();
            foreach (var i in _defineList)
            {
                if (!i.OfferRow.Defined)
                {
                    lst.Add(i);
                }
            }
            DefineInfoDetector detector = new DefineInfoDetector(lst, _defineList.ParfumService);
            // For the unmatched subset, only brand and line are recomputed.
            detector.DetectBrandsAndLines();

            RaiseListChanged();
        }

        /// <summary>
        /// Определение только брендов
        /// </summary>
        [Config.ScriptableMethod("Переопределение представления брендов для всех записей")]
        public void ExecuteDetectBrandOnly()
        {
            DefineInfoDetector detector = new DefineInfoDetector(_defineList, _defineList.ParfumService);
            detector.DetectBrands();
            RaiseListChanged();
        }

        public void ExecuteDetectAllExceptLine()
        {
            // This command has no detector, so it shows no progress and one failing row stops the
            // loop. The finally block still closes the wait state before the exception propagates
            // past RaiseListChanged.
            base.AppManager.WaitBegin("Идет сопоставление..");
            try
            {
                foreach (var r in _defineList)
                {
                    _defineList.ParfumService.ResetDefineInfoExceptLine(r.ItemName, r);
                }
            }
            finally
            {
                base.AppManager.WaitEnd();
            }
            RaiseListChanged();
        }

        /// <summary>
        /// Запуск компонента для обучения
        /// </summary>
        [Config.ScriptableMethod("Запуск компонента для обучения с текущим контекстом")]
        public void ExecuteLearn(long itemID)
        {
            // Looks up the definer by item ID. If none is found, or the always-on-top component
            // for LearnComponentID is not a learning component, nothing happens.
            var dio = this._defineList.Find(itemID);
            if(dio != null)
            {
                if(AppManager.GetAllwaysTopComponent(LearnComponentID) is IParfumPropertyLearnComponent lc)
                {
                    lc.DefineInfo = dio;
                }
            }
        }

    }
}
