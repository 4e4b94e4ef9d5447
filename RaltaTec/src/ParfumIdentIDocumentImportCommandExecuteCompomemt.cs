using System;
using System.Data;
using GingerCore;
using GingerCore.Config;
using GingerCore.Data;

namespace RaltaTec
{
    /// <summary>
    /// Импорт данных из таблицы с использованием парфюмерного идентификатора
    /// </summary>
    [ConfigDescription("Импорт табличных данных c парфюмерными идентификаторами из файла в документ")]
    public class ParfumIdentIDocumentImportCommandExecuteCompomemt : DocumentImportCommandExecuteComponnent
    {
        /// <summary>
        /// Сервис парфюмерии - в котом есть сведения о форматах идентификаторов
        /// и есть способ добавить новый продукт если его отсутствует в таблице
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(ParfumService))]
        public int ParfumServiceID { get; set; }

        /// <summary>
        /// Имя поля с идентификатором идентификатора из парфюмерного сервиса -
        /// в это поле будет записан идентификатор товара.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("ProductID")]
        public string FieldNameProductID { get; set; }

        /// <summary>
        /// Имя поля с количеством товара. Если требуется проверка количества
        /// и у поля нет значения(0, пробел и т.д) запись будет удалена.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue("Quant")]
        public string FieldNameQuant { get; set; }

        [Configurable]
        [PropertyDefaultValue("ProductName")]
        public string FieldNameProductName { get; set; }

        [Configurable]
        [PropertyDescription("Только для записей с количеством больше 0. " +
            "Поле с количеством должно быть указано.")]
        public bool CheckQuantatyField { get; set; }

        ///////////////////////////////////////////////////////////////////////
        //

        public ParfumService ParfumService
        {
            get;
            private set;
        }

        public override bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            bool res = base.SetAppManager(value, config);
            if (res)
            {
                if (ParfumServiceID == 0)
                {
                    ParfumService = AppManager.GetService(typeof(ParfumService)) as ParfumService;
                }
                else
                {
                    ParfumService = AppManager.GetService(ParfumServiceID) as ParfumService;
                }
            }
            else
            {
                return false;
            }

            if (ParfumService == null)
            {
                res = false;
                AppManager.SendMessage("Сервис парфюмерии недоступен", GetDisplayName(), MessageLevel.Error);
            }

            if(CheckQuantatyField && string.IsNullOrWhiteSpace(FieldNameQuant))
            {
                res = false;
                AppManager.SendConfigurationError("Требуется проверка количества, но отсутствует поле с количеством");
            }

            return res;
        }

        protected override void ModifyImportTable(System.Data.DataTable importTable)
        {
            base.ModifyImportTable(importTable);

            // добавить поле где будут писаться идентификаторы товарного каталога

            if (importTable.Columns.IndexOf(FieldNameProductID) < 0)
            {
                importTable.Columns.Add(FieldNameProductID, typeof(int)).DefaultValue = 0;
            }

            var removeRows = new System.Collections.Generic.List<DataRow>();
            foreach(DataRow row in importTable.Rows)
            {
                //is quantatu field checking requered?
                if (CheckQuantatyField) { 
                    if (ValueUtils.ValueAsInteger(row[FieldNameQuant],0) <= 0)
                    {
                        // not set or not positive quantaty value
                        removeRows.Add(row);
                        continue;
                    }
                }

                // указана ли строка с идентификатором
                if (ParfumServiceLocalIdent
                    .TryParse(row[ParfumService.FieldNameParfumIdent].ToString(), out var id))
                {
                    // успешный парсинг параметров локального идентификатора
                    // заполнить идентификатор строки параметрами товарного каталога

                    if (ParfumService.FindProductID(id, out var prodID))
                    {
                        row[FieldNameProductID] = prodID;
                    }
                    else
                    {
                        // не нашли в товарном каталоге - добавить
                        if (ParfumService.AppendProduct(id, out prodID, out var append_message))
                        {
                            row[FieldNameProductID] = prodID;
                        }
                        else
                        {
                            // ошибка добавления
                            removeRows.Add(row);
                            AppManager.SendMessage(append_message, GetDisplayName(), MessageLevel.Warning);
                        }
                    }
                }
                else
                {
                    removeRows.Add(row);
                }
            }

            // обработка удаленных строк

            foreach(var r in removeRows)
            {
                r.Delete();
            }
            importTable.AcceptChanges();
        }

        protected override void ModifyDataFields(DataFieldSet dfs)
        {
            // удалить редактирование поля идентификатора между символами источниками
            // и идентификатором системы

            base.ModifyDataFields(dfs);
            if (dfs.Contains(FieldNameProductID))
            {
                var field = dfs.Find(FieldNameProductID);
                dfs.Remove(field);
            }
        }
    }
}
