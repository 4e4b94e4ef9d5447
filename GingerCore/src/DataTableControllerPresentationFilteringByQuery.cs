/*
 * Narrows a controller table presentation to rows whose key appears in the result of a separate
 * select command. When the source controller is set, it finds that command by its configured ID
 * and, if the command has parameters, fills a kept context from a dialog. It then runs the command
 * and collects integer values from the configured column into a key set. Row selection later keeps
 * only base rows whose primary key is in that set, so keys must be loaded first or every row is
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore.Config;

namespace GingerCore
{
    [ConfigDisplayName("Представление - часть таблицы контроллера")]
    [ConfigDescription("Представление данных таблицы контроллера, по ключам из другого запроса  БД. Ключ - число!")]
    public class DataTableControllerPresentationFilteringByQuery : DataTableControllerPresentation
    {
        #region Properties

        /// <summary>
        /// Идентификатор команды для получения ключей
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.select)]
        public int ArrayKeySelectCommandID { get; set; }

        /// <summary>
        /// Имя поля для загрузки фильтрующих ключей
        /// </summary>
        [Configurable]
        [PropertyDescription("Имя поля для загрузки фильтрующих ключей")]
        public string ArraKeyFieldName { get; set; }

        #endregion

        #region  Fields
        /// <summary>
        /// Набор внешних ключей
        /// </summary>
        private HashSet<int> _extKeysSet = new HashSet<int>();

        /// <summary>
        /// Контекст параметров для загрузки внешних ключей
        /// </summary>
        private GingerContext _extKeysSelectContext = new GingerContext();

        #endregion

        #region Methods

        /// <summary>
        /// Получить контекст выбора внешних ключей
        /// </summary>
        /// <returns></returns>
        private bool selectKeyContext()
        {
            // A command that cannot be found returns false, which makes SetSourceController stop
            // before touching the base.
            GingerCore.Config.ConfigCommand cmd = AppManager.ConfigManager.Commands.Find(ArrayKeySelectCommandID);
            if (cmd == null)
            {
                return false;
            }

            // The dialog is shown only for commands with parameters; a failed or declined dialog
            // returns false. The dialog result is joined into the same context object each time,
            // so it is reused by selectExtKeys.
            if (cmd.GetConfigParameters().Length > 0)
            {
                GingerContext context;
                if (AppManager.GetContextForCommandDialog(cmd, out context, null))
                {
                    _extKeysSelectContext.Join(context, true);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Загрузка внешних ключей, по которым будет произведен отбор записей
        /// </summary>
        private void selectExtKeys()
        {
            // Clearing first means a repeated load replaces the keys instead of adding to them; if
            // ExecuteReader returns false the set stays empty and SelectRows returns no rows.
            _extKeysSet.Clear();
            IDataReader rd;
            if (AppManager.ExecuteReader(out rd, ArrayKeySelectCommandID, _extKeysSelectContext))
            using (rd)
            {
                // A missing column or a non-integer value throws here, which SetSourceController
                // catches and reports; duplicate keys collapse in the HashSet.
                int ordinal = rd.GetOrdinal(ArraKeyFieldName);
                while (rd.Read())
                {
                    _extKeysSet.Add(rd.GetInt32(ordinal));
                }
            }
        }

        /// <summary>
        /// Выборка записей таблицы с учетом переданных условий
        /// </summary>
        /// <param name="filter">переданный пользователем фильтр</param>
        /// <param name="sort">варианты сортировки</param>
        /// <returns>Выбранные записи</returns>
        protected override DataRow[] SelectRows(string filter, string sort)
        {
            List<DataRow> selectRows = new List<DataRow>();
            DataRow[] rows = base.SelectRows(filter, sort);
            for (int i = 0; i < rows.Length; i++)
            {
                // Only the first primary-key column is used, so the table must define a primary
                // key. Example: base rows with keys 1, 2, 3 and key set {2, 3, 7} give rows 2 and
                // 3, in base order.
                int rowKey = ValueUtils.ValueAsInteger(rows[i][rows[i].Table.PrimaryKey[0]], 0);
                if (_extKeysSet.Contains(rowKey))
                    selectRows.Add(rows[i]);
            }

            return selectRows.ToArray();
        }

        /// <summary>
        /// Задать источник данных для представления
        /// </summary>
        /// <returns>true-удачное присваивание источника</returns>
        protected override bool SetSourceController()
        {
            // Order matters: parameter context, then keys, then the base assignment, so rows are
            // never filtered against a stale or empty set.
            if (!selectKeyContext())
            {
                return false;
            }
            try
            {
                selectExtKeys();
            }
            catch (Exception error)
            {
                AppManager.SendMessage(error, GetDisplayName(), MessageLevel.critical);
                return false;
            }

            return base.SetSourceController();
        }

        #endregion
    }
}
