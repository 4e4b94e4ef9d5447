/*
 * Links a brand picked from the PM table to the brand table in the database.
 * InitInstanceProperties resolves the PM table controller, then the database brand controller
 * (taken from the brand reference book when one is set), and checks the edit command; Execute
 * relies on the two controller fields it fills. Execute asks the user for one PM row and looks up
 * an existing database brand by that row's name and PM code. It then either rewrites that brand's
 * PM code or inserts a new brand, moves the database controller to the affected key and reports
 * success through ExecuteResult.
 */
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace RaltaTec
{
    /// <summary>
    /// Импорт информации об брендах с ZenlaTo
    /// </summary>
    [ConfigDisplayName("Импорт бренда из PM")]
    [ConfigDescription("Импортирует название бренда из PM. Если бренд уже существует обновляет ссылку на PM")]
    public class ImportPMBrandComponent : GingerComponentBase, IGingerExecutableComponent
    {
            #region Properties

            /// <summary>
            /// Задает контроллер данных PM
            /// </summary>
            [PropertyDisplayName("Бренды PM")]
            [PropertyDescription("Таблица с данными о брендах в PM")]
            [Configurable(typeof(ConfigDataTableController))]
            [ConfigImportant]
            public int PMBrandTableControllerID { get; set; }

            /// <summary>
            /// Задает код контреллера БД
            /// </summary>
            [PropertyDisplayName("Бренды - таблица")]
            [PropertyDescription("Таблица с данными о брендах в базе данных")]
            [Configurable(typeof(ConfigDataTableController))]
            [ConfigDisposable(0)]
            public int DBBrandTableControllerID { get; set; }

            /// <summary>
            /// Задает код контреллера БД
            /// </summary>
            [PropertyDisplayName("Бренды - справочник")]
            [SelectType(typeof(IReferenceBookDataTableController))]
            [PropertyDescription("Справочник брендов. Перекрывает параметр 'Бренды - таблица'.")]
            [Configurable(typeof(ConfigReferenceBook))]
            [ConfigDisposable(0)]
            public int BrandReferenceBookID { get; set; }

            /// <summary>
            /// Inplace-edit command that writes the PM code into an existing database brand;
            /// Execute passes it the found brand key and the PM row's id value.
            /// </summary>
            [Configurable(typeof(ConfigCommand))]
            [ConfigImportant]
            [ConfigCommandMethod(CommandMethod.ExecuteInplaceEditCommand)]
            [PropertyDisplayName("Команда редактирования")]
            public int UpdatePMIDCommandID { get; set; }

            /// <summary>
            /// Context parameter name under which the PM brand name is handed to the lookup and
            /// insert commands.
            /// </summary>
            [Configurable]
            [PropertyDisplayName("Поле - название бренда")]
            [PropertyDescription("Название бренда в базе данных")]
            [PropertyDefaultValue("BrandName")]
            public string BrandFieldName { get; set; }

            /// <summary>
            /// Context parameter name for the PM code, shared by the lookup and insert commands.
            /// </summary>
            [Configurable]
            [PropertyDisplayName("Поле - код PM")]
            [PropertyDescription("Название поля с кодом бренда в PM")]
            [PropertyDefaultValue("PMID")]
            public string PMIDFieldName { get; set; }

            /// <summary>
            /// Column of the selected PM row that supplies the brand name.
            /// </summary>
            [Configurable]
            [PropertyDisplayName("Поле - бренд в PM")]
            [PropertyDefaultValue("name")]
            public string BrandInPM { get; set; }

            /// <summary>
            /// Column of the selected PM row that supplies the PM code, read both into the context
            /// and into the edit command.
            /// </summary>
            [Configurable]
            [PropertyDisplayName("Поле - id в PM")]
            [PropertyDefaultValue("id")]
            public string IDInPM { get; set; }

            /// <summary>
            /// Its result is converted to an integer, and anything above 0 is taken as an existing
            /// brand key.
            /// </summary>
            [Configurable(typeof(ConfigCommand))]
            [ConfigCommandMethod(CommandMethod.ExecuteScalarCommand)]
            [PropertyDisplayName("Команда - поиск существующего")]
            [PropertyDescription("Скалярная команда возвращающая код существующего бренда в бд по коду в PM или названию бренда")]
            public int GetExistsBrandCommandID { get; set; }

            /// <summary>
            /// A null or DBNull result stops Execute with ExecuteResult left false.
            /// </summary>
            [Configurable(typeof(ConfigCommand))]
            [ConfigCommandMethod(CommandMethod.ExecuteScalarCommand)]
            [PropertyDisplayName("Команда - добавление нового")]
            [PropertyDescription("Скалярная команда возвращающая код добавленного бренда")]
            public int InsertNewBrandWithPMCommandID { get; set; }

        #endregion

        #region Methods

        #region IGingerExecutableComponent Members

        /// <summary>
        /// Задает контекст выполнения
        /// </summary>
        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }
        /// <summary>
        /// Created once per component instance; Execute builds its own context and does not read
        /// this one.
        /// </summary>
        GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Задает результат выполнения операции
        /// </summary>
        public bool ExecuteResult
        {
            get;
            private set;
        }

        /// <summary>
        /// Выполняет импорт
        /// </summary>
        public void Execute()
        {
            // Reset first so that every early return below leaves the component reporting failure.
            ExecuteResult = false;
            DataRow row;
            // Needs _pmController from InitInstanceProperties; if the user cancels the row choice,
            // the method returns here.
            if (!AppManager.SelectDataRow(_pmController, out row))
                return;
            GingerContext ctx = new GingerContext();
            // Both parameters are keyed by database field names but take their values from PM
            // column names, so one context feeds the lookup and, when needed, the insert.
            ctx.Add(this.BrandFieldName, row[this.BrandInPM]);
            ctx.Add(this.PMIDFieldName, row[this.IDInPM]);
            object dbBrandID = AppManager.ExecuteScalar(this.GetExistsBrandCommandID, ctx);
            // Example: a lookup returning 12 takes this branch and edits brand 12; a result that
            // converts to 0 falls through to the insert.
            if (dbBrandID.ValueAsInteger() > 0)
            { //Изменить ссылку на PM
                // A failed edit returns before the key move, so ExecuteResult stays false.
                if (!AppManager.ExecuteInplaceEdit(UpdatePMIDCommandID, dbBrandID, row[this.IDInPM]))
                    return;
            }
            else
            { //Добавить новый бренд
                // The insert reuses ctx, and its returned key replaces the lookup result so the
                // key move below targets the new brand.
                dbBrandID = AppManager.ExecuteScalar(InsertNewBrandWithPMCommandID, ctx);
                if (dbBrandID.IsNullOrDBNull())
                    return; //Все плохо
            }
            //Сдвинуть индекс выбранного элемента
            _dbController.InsureKey(dbBrandID);
            ExecuteResult = true;
        }

        /// <summary>
        /// Filled by InitInstanceProperties; the as-cast yields null when the controller is not an
        /// IDataTableController.
        /// </summary>
        IDataTableController _pmController;
        IDataTableController _dbController;

        /// <summary>
        /// Sends a configuration error and returns false at the first unmet condition; it checks
        /// the two controllers and the edit command, not the lookup and insert commands.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (!AppManager.ConfigManager.DataTableControllers.Exists(this.PMBrandTableControllerID))
            {
                AppManager.SendConfigurationError("Не задан контроллер брендов в PM");
                return false;
            }
            _pmController = AppManager.GetDataController(PMBrandTableControllerID) as IDataTableController;
            // A nonzero reference book ID replaces DBBrandTableControllerID with the book's table
            // controller ID; if that book does not exist, the configured table ID is kept.
            if (this.BrandReferenceBookID != 0)
            {
                if (AppManager.ConfigManager.ReferenceBooks.Exists(this.BrandReferenceBookID))
                {
                    var rb = AppManager.GetReferenceBook(this.BrandReferenceBookID) as IReferenceBookDataTableController;
                    if (rb == null)
                    {
                        AppManager.SendConfigurationError("Указанный справочник должен поддерживать интерфейс 'IReferenceBookDataTableController'");
                        return false;
                    }
                    DBBrandTableControllerID = rb.TableController.ConfigID;
                }
            }
            // Runs after the replacement, so it validates whichever controller ID was chosen.
            if (!AppManager.ConfigManager.DataTableControllers.Exists(this.DBBrandTableControllerID))
            {
                AppManager.SendConfigurationError("Не задан контроллер брендов в базе данных");
                return false;
            }
            _dbController = AppManager.GetDataController(DBBrandTableControllerID) as IDataTableController;
            if (!AppManager.ConfigManager.Commands.Exists(UpdatePMIDCommandID))
            {
                AppManager.SendConfigurationError("Не задана команда редактирования поля c кодом бренда в PM.");
                return false;
            }
            return true;
        }
        #endregion

        #endregion

    }
}
