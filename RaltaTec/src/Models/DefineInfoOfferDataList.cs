/*
 * Keeps one DefineInfoOffer per offer row of a price list and runs bulk matching over sets of
 * definers. DefineInfoOfferDataList is filled by Load, which passes the list itself as each item's
 * holder. On initialization it fetches the perfume service from the application manager and
 * declines to start without that service or its offer service. DefineInfoDetector takes a
 * collection and a service, then calls one of the service's reset methods for each item. It
 * reports progress every 100 items and turns a failed item into a message so the remaining items
 * still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerCore;
using GingerCore.Config;

namespace RaltaTec.Models
{
    /// <summary>
    /// Список-определитель предложений
    /// </summary>
    [ConfigDisplayName("Определитель парфюмерии - список")]
    [ConfigDescription("Набор записей из прайс-листа для сопоставления с моделью Парфюмерный Каталог")]
    public class DefineInfoOfferDataList : DataListItems<DefineInfoOffer>, IGingerItemsCollection
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public DefineInfoOfferDataList(ParfumService ps)
        {
            ParfumService = ps;
        }

        /// <summary>
        /// ParfumService stays null here; customInitialize is where it is fetched.
        /// </summary>
        public DefineInfoOfferDataList()
        {

        }

        /// <summary>
        /// Парфюмерный сервис
        /// </summary>
        public ParfumService ParfumService { get; private set; }

        /// <summary>
        /// Загрузка строк предложения
        /// </summary>
        /// <param name="collection">Коллекция для загрузки</param>
        public void Load(IEnumerable<IOfferRow> collection)
        {
            // Existing definers are dropped first, so Load replaces the contents rather than
            // appending. Each new definer gets this list as its holder and the current
            // ParfumService, which is null if neither the service constructor nor customInitialize
            // has set it.
            this.Clear();
            foreach (var i in collection)
            {
                base.Add(new DefineInfoOffer(this.ParfumService, i, this));
            }
        }

        protected override DataLoadModel getLoadModel()
        {
            return DataLoadModel.Async;
        }

        /// <summary>
        /// Both the perfume service and its offer service must exist. If either is missing, a
        /// message is shown and false is returned before the base initialization runs.
        /// </summary>
        protected override bool customInitialize()
        {
            ParfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
            if (ParfumService == null)
            {
                AppManager.SendMessage("Сервис парфюмерии недоступен", GetDisplayName());
                return false;
            }
            if (ParfumService.OfferService == null)
            {
                AppManager.SendMessage("Сервис прайс-листов недоступен", GetDisplayName());
                return false;
            }
            return base.customInitialize();
        }

        /// <summary>
        /// Массовое определение предложений
        /// </summary>
        public void Detect(IEnumerable<DefineInfo> collection)
        {
            int totalCount = collection.Count();
        }
    }

    /// <summary>
    /// Массовый определитель записей
    /// </summary>
    public class DefineInfoDetector
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="parfumService"></param>
        public DefineInfoDetector(IEnumerable<DefineInfo> collection, ParfumService parfumService)
        {
            // The count is taken once here and used as the total in every progress message. A
            // lazily built sequence is therefore enumerated here and again by each detect method.
            totalCount = collection.Count();
            _collection = collection;
            _service = parfumService;
            // Taken from the service, so a null service throws in the constructor.
            AppManager = _service.AppManager;
        }
        /// <summary>
        /// Коллекция определения
        /// </summary>
        private IEnumerable<DefineInfo> _collection;

        /// <summary>
        /// Сервис парфюмерии
        /// </summary>
        private ParfumService _service;
        /// <summary>
        /// Количество определений
        /// </summary>
        private int totalCount;
        /// <summary>
        /// Менеджер приложения
        /// </summary>
        public GingerAppManager AppManager { get; }

        public void DetectAll()
        {
            // i counts up to 100 and resets, while j counts every item. Progress is posted after
            // items 100, 200 and so on: with 250 items, "100 of 250" and "200 of 250" appear and
            // the last 50 pass silently.
            _service.AppManager.WaitBegin("Идет определение..");
            int i = 0;
            int j = 0;
            foreach (var item in _collection)
            {
                i ++;
                j ++;
                if(i == 100)
                {
                    _service.AppManager.WaitUpdate($"Обработано {j} из {totalCount}");
                    i = 0;
                }
                // An exception for one item is reported with its name, and the loop moves on to
                // the next item.
                try
                {
                    _service.ResetDefineInfo(item.ItemName, item);
                }
                catch
                {
                    AppManager.SendMessage("Ошибка определения " + item.ItemName, _service.GetDisplayName());
                }               
            }
            // Closes the wait state opened at the start of the method.
            AppManager.WaitEnd();
        }

        public void DetectBrands()
        {
            // Same loop as DetectAll, but each item gets a brand-only reset.
            _service.AppManager.WaitBegin("Идет определение..");
            int i = 0;
            int j = 0;
            foreach (var item in _collection)
            {
                i++;
                j++;
                if (i == 100)
                {
                    _service.AppManager.WaitUpdate($"Обработано {j} из {totalCount}");
                    i = 0;
                }
                try
                {
                    _service.ResetDefineInfoBrandOnly(item.ItemName, item);
                }
                catch
                {
                    AppManager.SendMessage("Ошибка определения " + item.ItemName, _service.GetDisplayName());
                }
            }
            AppManager.WaitEnd();
        }

        public void DetectAllExceptLine()
        {
            // Same loop as DetectAll, but the reset covers every property except line.
            _service.AppManager.WaitBegin("Идет определение..");
            int i = 0;
            int j = 0;
            foreach (var item in _collection)
            {
                i++;
                j++;
                if (i == 100)
                {
                    _service.AppManager.WaitUpdate($"Обработано {j} из {totalCount}");
                    i = 0;
                }
                try
                {
                    _service.ResetDefineInfoExceptLine(item.ItemName, item);
                }
                catch
                {
                    AppManager.SendMessage("Ошибка определения " + item.ItemName, _service.GetDisplayName());
                }
            }
            AppManager.WaitEnd();
        }

        public void DetectBrandsAndLines()
        {
            // Same loop as DetectAll, but only brand and line are reset for each item.
            _service.AppManager.WaitBegin("Идет определение..");
            int i = 0;
            int j = 0;
            foreach (var item in _collection)
            {
                i++;
                j++;
                if (i == 100)
                {
                    _service.AppManager.WaitUpdate($"Обработано {j} из {totalCount}");
                    i = 0;
                }
                try
                {
                    _service.ResetDefineInfoBrandAndLine(item.ItemName, item);
                }
                catch
                {
                    AppManager.SendMessage("Ошибка определения " + item.ItemName, _service.GetDisplayName());
                }
            }
            AppManager.WaitEnd();
        }

    }
}
