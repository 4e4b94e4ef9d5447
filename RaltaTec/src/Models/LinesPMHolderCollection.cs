using System;
using System.Collections.Generic;
using GingerCore;
using GingerCore.Config;
using GingerCore.ZenlaTo;
using RaltaTec.ZenlaToCore;

namespace RaltaTec.Models
{
    /// <summary>
    /// Коллекция линий из ZenlaTo для заданного бренда
    /// </summary>
    [ConfigDisplayName("Линии PM - общий список")]
    [ConfigDescription("Загрузка парфюмерных линий из Price Master по мере необходимости или в самом начале")]
    public class LinesPMHolderCollection : DataListItems<LinePM>, IZenlaToGingerItemsCollection
    {
        #region propertyes

        /// <summary>
        /// Содержит индекс по словам, в которых встречается значение линии.
        /// Используется для определения линий в сервисе Парфюмерии
        /// </summary>
        private Dictionary<string, List<LinePM>> _namesIndex = new Dictionary<string, List<LinePM>>(StringComparer.CurrentCultureIgnoreCase);

        private Dictionary<long, List<LinePM>> _brandDict = new Dictionary<long, List<LinePM>>();

        private LexemJoinManager _joiner = new LexemJoinManager();

        private ParfumService _serviceParfum;

        private ParfumService getPMService()
        {
            if (_serviceParfum == null)
                _serviceParfum = AppManager.GetService(ParfumServiceID) as ParfumService;
            return _serviceParfum;
        }

        /// <summary>
        /// Код Парфюмерного сервиса. Нужен в случае отображения списка строк
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(ParfumService))]
        public int ParfumServiceID
        {
            get;
            set;
        }

        public ParfumService ParfumService
        {
            get { return getPMService(); }
        }

        /// <summary>
        /// Склейка лексем для сравнения с названиями линий
        /// </summary>
        public ILexemJoiner Joiner
        {
            get { return _joiner; }
        }
        #endregion

        #region IZenlaToGingerItemCollection

        /// <summary>
        /// Выдает линии выбранного бренда. 
        /// Они помещаются в основную коллекцию (IndexDictionary).
        /// И помещаются при необходимости в отдельный индекс
        /// </summary>
        /// <param name="brandID">Код бренда ZenlaTo для запроса</param>
        /// <returns></returns>
        public IEnumerable<LinePM> SelectBrand(long brandID)
        {
            if (!_brandDict.ContainsKey(brandID))
            {
                foreach(var item in ParfumService.GetZenlaToLinesList(brandID))
                {
                    item.LinesCollection = this;
                    IndexDictionary[item.ItemID] = item;
                }
                _brandDict.Add(brandID, ParfumService.GetZenlaToLinesList(brandID));
            }
            return _brandDict[brandID];
        }
     

        public override bool LoadData()
        {
            DataLoaded = true;
            return true;
        }
        #endregion

        #region code logic

        /// <summary>
        /// Индекс по именам для сервиса определения названия.
        /// Показывает для слова список линий в которых это слово встречается
        /// </summary>
        public Dictionary<string, List<LinePM>> IndexNames
        {
            get
            {
                return _namesIndex;
            }
        }

        /// <summary>
        /// Обновление после загрузки записи
        /// </summary>
        /// <param name="id">Уникальный код линии</param>
        public void UpdateIndexNames(int id)
        {
            // ищем по коду если есть снимаем старые
            var line = Find(id);
            if (line != null)
            {
                AddToExtended(line);
            }
        }

        /// <summary>
        /// Определение линии по имени для внутреннего сервиса
        /// При этом заполнение отдельного списка
        /// </summary>
        /// <param name="inputName"></param>
        public void DetectInfo(DefineInfo info, string inputName)
        {
            info.LineLexems.Clear();
            // Разбиваем имя на лексемы в соответствии с алгоритмом
            string[] inputLexems = StringUtils.Tokenize(inputName, StringUtils.TokenizeDelimeters());
            // Склеиваем лексемы в соответствии с алгоритмом сравнения
            string[] patternString = Joiner.Combine(inputLexems, false);
            // Если бренд не определен, то и линию определять не обязательно с этим брендом
            if (info.BrandID <= 0)
                return;
            // Перебираем склеенные лексемы
            for (int i = 0; i < patternString.Length; ++i)
            {
                // Проверяем склейку со всеми линиями
                if (IndexNames.ContainsKey(patternString[i]))
                {
                    foreach (var l in IndexNames[patternString[i]])
                    {
                        // Если бренд определен и линия относится к определенному бренду
                        if (l.Brand != null && l.Brand.ItemID == info.BrandID)
                        {
                            // Линию найдена в списке линий бренда
                            info.LineLexems.Add(new DefineLexemInfo(patternString[i], i, l));
                        }
                    }
                }
            }
        }

        public string[] GetTestingLexems(string inputName)
        {
            List<string> list = new List<string>(inputName.Split(StringUtils.TokenizeDelimeters(), StringSplitOptions.RemoveEmptyEntries));
            List<string> joiner = new List<string>(list.Count);
            for (int i = 0; i < list.Count; ++i)
            {
                if (ParfumService.LexemIsPack(list[i]) || ParfumService.LexemIsVolume(list[i]))
                    continue;
                joiner.Add(list[i]);
            }
            return joiner.ToArray();
        }
        #endregion
    }
}
