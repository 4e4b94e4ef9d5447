#region

using System.Data;
using GingerCore.Semantic;
using GingerCore;
using GingerCore.Config;
using System;
#endregion

namespace GingerCore
{
    public class SemanticServiceG4TableBased : SemanticServiceBase
    {
        #region Constants

        private static char DELIMETER_SYNONYMS = '_';

        #endregion

        #region Config Properties

        /// <summary>Внутренний идентификатор коннектора к данным</summary>
        [Configurable(typeof(ConfigDataConnector)), PropertyDisplayName("Коннектор")]
        public int DataConnectorID { get; set; }

        /// <summary>Имя таблицы содержащей настройки парсера</summary>
        [Configurable, PropertyDefaultValue("utParserProperties")]
        public string TableNameParserProperties { get; set; }

        /// <summary>Имя поля в таблице настроек парсера, содержащей название характеристик парсера</summary>
        [Configurable, PropertyDefaultValue("PropertyName")]
        public string ColumnNameParserPropertiesKey { get; set; }

        /// <summary>Имя поля в таблице настроек парсера, содержащей значения характеристик парсера</summary>
        [Configurable, PropertyDefaultValue("PropertyValue")]
        public string ColumnNameParserPropertiesValue { get; set; }

        /// <summary>Имя таблицы содержащей возможные комбинации лексемм</summary>
        [Configurable, PropertyDefaultValue("utCombinations")]
        public string TableNameCombinations { get; set; }

        /// <summary>Имя поля в таблице содержащей возможные комбинации лексемм. Содержит строки, которые могут быть преобразованы объектом GingerSplitter к списку лексемм</summary>
        [Configurable, PropertyDefaultValue("Combination")]
        public string ColumnNameCombination { get; set; }

        /// <summary>Имя таблицы содержащей список синонимов</summary>
        [Configurable, PropertyDefaultValue("utSynonims")]
        public string TableNameSynonyms { get; set; }

        /// <summary>Имя поля в таблице содержащг списки синонимов. Содержит синонимичные слова, разделенные символом "_"</summary>
        [Configurable, PropertyDefaultValue("SynonimLexems")]
        public string ColumnNameSynonymLexems { get; set; }

        /// <summary>Имя поля в таблице содержащей список синонимов. Содержит состояние списка синонимов (обязательный, исключительный, обычный)</summary>
        [Configurable, PropertyDefaultValue("StatusID")]
        public string ColumnNameSynonymStatus { get; set; }

        /// <summary>Имя поля в таблице содержащей список синонимов (не используется)</summary>
        [Configurable, PropertyDefaultValue("SynonimCategory")]
        public string ColumnNameSynonymCategory { get; set; }
        #endregion

        /// <summary>Внутренний объект содержащий бд с данными</summary>
        private DataSet _sourceDataSet;

        private void initDataSet()
        {
            _sourceDataSet = new DataSet("SemanticData");
            DataTable tableProperties = _sourceDataSet.Tables.Add(TableNameParserProperties);
            DataColumn propertyNameColumn = tableProperties.Columns.Add(ColumnNameParserPropertiesKey);
            tableProperties.Columns.Add(ColumnNameParserPropertiesValue);
            tableProperties.PrimaryKey = new[] { propertyNameColumn };
            _sourceDataSet.Tables.Add(TableNameCombinations).Columns.Add(ColumnNameCombination);
            DataTable tableSynonyms = _sourceDataSet.Tables.Add(TableNameSynonyms);
            tableSynonyms.Columns.Add(ColumnNameSynonymLexems);
            tableSynonyms.Columns.Add(ColumnNameSynonymStatus);
            tableSynonyms.Columns.Add(ColumnNameSynonymCategory);
        }

        /// <summary>Прочитать данные из связаных таблиц</summary>
        /// <returns>Успешно ли прочитаны данные</returns>
        private bool fillDataSet()
        {
            #region Браковка ошибок
            if (_sourceDataSet != null)
            {
                DataUtils.EmptyDataSet(_sourceDataSet);
                _sourceDataSet.Dispose();
            }
            #endregion
            initDataSet();
            IDataConnector connector = AppManager.GetDataConnector(DataConnectorID);
            #region Браковка ошибок
            if (connector == null)
                return false;
            #endregion

            connector.FillTable(TableNameParserProperties, _sourceDataSet.Tables[TableNameParserProperties]);
            connector.FillTable(TableNameCombinations, _sourceDataSet.Tables[TableNameCombinations]);
            connector.FillTable(TableNameSynonyms, _sourceDataSet.Tables[TableNameSynonyms]);

            return true;
        }

        /// <summary>Заполняет свойства парсера, тегнутые атрибутом [UserProperty] значениями из базы</summary>
        /// <param name="parser">Парсер который необходимо настроить</param>
        private void SetParserProperties(GingerSplitter parser)
        {
            #region Инициализация переменных
            DataTable properties = _sourceDataSet.Tables[TableNameParserProperties];
            #endregion
            foreach (System.Reflection.PropertyInfo userProp in ReflectionUtils.ExtractPropertiesByAttribute(parser.GetType(), typeof(UserPropertyAttribute)))
            {
                DataRow propertyRow = properties.Rows.Find(userProp.Name);
                if (propertyRow == null)
                    continue;
                string stringValue = ValueUtils.ValueToString(propertyRow[ColumnNameParserPropertiesValue]);
                ReflectionUtils.TrySetPropertyValueFromString(parser, userProp, stringValue);
            }
        }

        ///<summary>Загружает списки возможных комбинаций лексем</summary>
        ///<param name="joinManager">объект для загрузки</param>
        ///<param name="splitter">парсер строки</param>
        private void LoadCombinations(LexemJoinManager joinManager, GingerSplitter splitter)
        {
            #region Инициализация переменных
            DataTable combiTable = _sourceDataSet.Tables[TableNameCombinations];
            #endregion
            #region Бежим по всем комбинациям и добавляем их в массив joinManager
            for (int i = 0; i < combiTable.Rows.Count; i++)
                joinManager.Add(splitter.Tokenize(combiTable.Rows[i][ColumnNameCombination].ToString()));
            #endregion
        }

        /// <summary>Загружает списки синонимов</summary>
        /// <param name="syns">объект для загрузки</param>
        private void LoadSynonyms(LexemSetsDictionary syns)
        {
            #region Инициализация переменных
            DataTable sourceDataTable = _sourceDataSet.Tables[TableNameSynonyms];
            #endregion
            #region Бежим по всем синонимичным спискам и добавляем их в словарь syns
            for (int i = 0; i < sourceDataTable.Rows.Count; i++)
            {
                DataRow row = sourceDataTable.Rows[i];
                string[] words = row[ColumnNameSynonymLexems].ToString().Split(new[] { DELIMETER_SYNONYMS });
                LexemSet lexemSet = syns.Add(words);
                if (lexemSet == null)
                    continue;
                int state = ValueUtils.ValueAsInteger(row[ColumnNameSynonymStatus], 0);
                if (state == 1)
                    lexemSet.State = LexemSetState.requied;
                else if (state == 2)
                    lexemSet.State = LexemSetState.ignored;
            }
            #endregion
        }

        #region Implementation of SemanticServiceBase

        protected override void LoadData()
        {
            #region Браковка исключений
            if (!fillDataSet())
            {
                AppManager.SendMessage("Не удалось прочитать данные", GetDisplayName(), MessageLevel.critical, false, false);
                return;
            }
            #endregion
            SetParserProperties(Splitter);
            LoadCombinations(Joiner, Splitter);
            LoadSynonyms(Synonyms);
        }

        #endregion
    }
}
