using GingerCore;
using GingerCore.Config;
using RaltaTec;
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;


namespace PMLibWinForms
{
    /// <summary>
    /// Выгрузка SelfOfferRows в шаблон. 
    /// </summary>
    /// <remarks>
    /// Шаблон Excel может содержать графику и динамические строки.
    /// Динамические строки формируются из бд на основании определенного SQL.
    /// </remarks>
    [ConfigDescription("Выгрузка прайс-листа из БД или SelfOfferRows по шаблону")]
    public class SelfOfferExcelExportComponent : IGingerComponent, ISelfOfferExporterFile
    {
        private ConfigGingerComponent _config;

        #region IGingerComponent
        /// <summary>
        /// Идентификатор конфигурации
        /// </summary>
        public int ConfigID
        {
            get { return _config.ID; }
        }

        /// <summary>
        /// Менеджер
        /// </summary>
        public GingerAppManager AppManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Релиз
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Описание
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return _config.Description;
        }
        
        /// <summary>
        /// Отображаемое имя
        /// </summary>
        /// <returns></returns>
        public string GetDisplayName()
        {
            return _config.DisplayName;
        }
        
        /// <summary>
        /// Освобождение менеджера
        /// </summary>
        public void Release()
        {
            this.AppManager = null;
        }
        
        /// <summary>
        /// Установить менеджер
        /// </summary>
        /// <param name="value"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            if (value == null) return false;
            this.AppManager = value;

            // Проверяем на то, что пришло нужная нам конфигурация
            if (config is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)config;
            }
            else
            {
                AppManager.SendConfigurationError(config.DisplayName + " is not a ConfigGingerComponent");
                return false;
            }


            // Подтягиваем COMPONENT-настройки из дизайнера
            _config.GetExtendedConfigProperties().Apply(this);

            return true;
        }

        #endregion

        /// <summary>
        /// Создать выгрузку SelfOfferRowList в Excel-файл по выбору пользователя
        /// </summary>
        /// <param name="lst">Список для выгрузки</param>
        /// <returns></returns>
        public bool Export(SelfOfferRowList lst)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Excel 2007|*.xlsx";
                dialog.DefaultExt = ".xlsx";
                if (DialogResult.OK == dialog.ShowDialog())
                {
                    bool res = SaveFile(lst, dialog.FileName);
                    if (res)
                    {
                        GingerCore.ShellUtils.OpenFile(dialog.FileName);
                    }
                    return res;
                }
                return false;
            }
        }

        /// <summary>
        /// Сохранить выгрузку прайс-листа SelfOfferRows по шаблону в файл
        /// </summary>
        /// <param name="fileName">Путь к выходному файлу</param>
        /// <param name="lst">Прайс-лист для выгрузки</param>
        /// <returns></returns>
        public bool SaveFile(SelfOfferRowList lst, string fileName)
        {
            System.Data.DataTable dt = lst.ToDataTable();

            try
            {
                string path = Path.Combine(AppManager.HomePath, TemplateFileName);

                DataServices.ExcelExportUtils.WriteDataTableToTemplate(dt,
                                            2, // index of headers row
                                            path,
                                            fileName,
                                            OfferServiceBase.DN_PRODUCT_NAME,
                                            lst.ProductGroupFieldName,
                                            1);

                // Запись тайтлов в файл
                if (!String.IsNullOrEmpty(TitleTemplate) && (TitleTemplateRow > 0) && (TitleTemplateCol > 0))
                {
                    string title = TitleTemplate;
                    if (TitleTemplateAddDateNow)
                    {
                        title = String.Concat(title, " ", DateTime.Now.ToShortDateString());
                    }
                    DataServices.ExcelExportUtils.WriteStringToFile(fileName, title, TitleTemplateRow, TitleTemplateCol, 1);
                }
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex.Message, GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }

            DataUtils.EmptyDataTable(dt);
            dt.Dispose();
            return true;
        }

        /// <summary>
        /// Сохранить выгрузку документа выбранного поставщика в файл шаблона
        /// </summary>
        /// <param name="fileName">Путь к файлу Excel</param>
        /// <returns></returns>
        public virtual bool SaveFile(string fileName)
        {
            System.Data.DataTable dt = this.AppManager.ExecuteSelectCommand(SelectCommandID, null);

            if (null == dt)
            {
                return false;
            }
            
            bool res = SaveFile(dt, fileName);
            DataUtils.EmptyDataTable(dt);

            dt.Dispose();
            return res;
        }


        /// <summary>
        /// Сохранить выгрузку таблицы данных по шаблону в файл
        /// </summary>
        /// <param name="table">Таблица данных для выгрузки</param>
        /// <param name="fileName">Путь к выходному файлу</param>
        /// <returns></returns>
        public bool SaveFile(System.Data.DataTable table, string fileName)
        {
            if (table == null)
            {
                return false;
            }

            try
            {
                string path = Path.Combine(AppManager.HomePath, TemplateFileName);

                DataServices.ExcelExportUtils.WriteDataTableToTemplate(table,
                                            2, // index of headers row
                                            path,
                                            fileName,
                                            ProductFieldName,
                                            GroupFieldName,
                                            1);

                // Запись тайтлов в файл
                if (!String.IsNullOrEmpty(TitleTemplate) && (TitleTemplateRow > 0) && (TitleTemplateCol > 0))
                {
                    string title = TitleTemplate;
                    if (TitleTemplateAddDateNow)
                    {
                        title = String.Concat(title, " ", DateTime.Now.ToShortDateString());
                    }
                    DataServices.ExcelExportUtils.WriteStringToFile(fileName, title, TitleTemplateRow, TitleTemplateCol, 1);
                }
            }
            catch (Exception ex)
            {
                AppManager.SendMessage(ex.Message, GetDisplayName(), MessageLevel.Error, false, false);
                return false;
            }

            return true;
        }

        #region Properties
        #region Config_properties 
        /// <summary>
        /// Идентификатор команды выборки данных для выгрузки
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.Select)]
        public int SelectCommandID { get; set; }

        /// <summary>
        /// Путь к Excel-шаблону
        /// </summary>
        [Configurable]
        public string TemplateFileName { get; set; }

        /// <summary>
        /// Поле в данных, в котором содержится наименование товара
        /// </summary>
        [Configurable]
        public string ProductFieldName { get; set; }

        /// <summary>
        /// Поле в данных, в котором содержится имя группы товара
        /// </summary>
        [Configurable]
        public string GroupFieldName { get; set; }

        /// <summary>
        /// Шаблон имени выходного файла
        /// </summary>
        [Configurable]
        public string OutputNameTemplate { get; set; }

        /// <summary>
        /// Строка значения шапки таблицы (используется при замене текста)
        /// </summary>
        [Configurable]
        public string TitleTemplate { get; set; }

        /// <summary>
        /// Номер строки для вставки шапки таблицы
        /// </summary>
        [Configurable]
        public int TitleTemplateRow { get; set; }

        /// <summary>
        /// Номер столбца для вставки шапки таблицы
        /// </summary>
        [Configurable]
        public int TitleTemplateCol { get; set; }

        /// <summary>
        /// Добавлять текущую дату в шапку выгрузки
        /// </summary>
        [Configurable]
        public bool TitleTemplateAddDateNow { get; set; }

        /// <summary>
        /// Компонент выгрузки (постоянное поле)
        /// </summary>
        public string OfferName
        {
            get { return GetDisplayName(); }
        }
        #endregion
        #endregion

        private string GetTodayStr()
        {
            return DateTime.Now.Day.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Year.ToString();
        }

        /// <summary>
        /// Получить имя выходного файла
        /// </summary>
        /// <returns></returns>
        public string GetDefaultOuptutFileName()
        {
            string fileName = OutputNameTemplate;
            if (String.IsNullOrEmpty(fileName)) fileName = Path.GetFileNameWithoutExtension(TemplateFileName) + " " + GetTodayStr();
            if (fileName.Contains("[Date]")) fileName = fileName.Replace("[Date]", GetTodayStr());
            fileName += System.IO.Path.GetExtension(TemplateFileName);
            return fileName;
        }

        /// <summary>
        /// Создание выгрузки из документа (диалог сохранения файла)
        /// </summary>
        public void Create()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Excel 2007|*.xlsx";
                dialog.DefaultExt = ".xlsx";
                if (DialogResult.OK == dialog.ShowDialog())
                {
                    if (SaveFile(dialog.FileName))
                    {
                        GingerCore.ShellUtils.OpenFile(dialog.FileName);
                    }
                }
            }
        }
    }
}
