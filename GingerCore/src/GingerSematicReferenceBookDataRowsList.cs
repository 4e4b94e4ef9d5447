/*
 * Narrows a data-table reference list to rows chosen by a semantic index, and falls back to the
 * base class selection when index search can't be set up. SetAppManager resolves the semantic
 * service and the row indexator. Only when both exist does it build a SemanticItemsCollection
 * whose CollectionChanged event reruns PerfomSelection. PerfomSelection then asks the indexator
 * for row IDs, and FillRowsByID rebuilds the list from the base controller's table within the
 * MaxResultsCount and ShowAll limits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using GingerCore.Config;

namespace GingerCore
{
    /// <summary>
    /// Implementation of the controller of the reference source that uses data from the Table property. 
    /// It has a sematic index server.
    /// </summary>
    public class GingerSematicReferenceBookDataRowsList : GingerReferenceBookDataRowsList
    {

        /// <summary>
        /// Resolved in SetAppManager; when it is null, index search stays off.
        /// </summary>
        SemanticServiceBase _sematicService;

        /// <summary>
        /// Component with index from rows ID
        /// </summary>
        [Configurable(typeof(ConfigGingerComponent))]
        [SelectType(typeof(IndexatorRowID))]
        [PropertyDisplayName("Компонент индекса")]
        public int RowIndexatorComponentID { get; set; }

        /// <summary>
        /// Sematic index service
        /// </summary>
        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(SemanticServiceBase))]
        [PropertyDisplayName("Сервис семантики")]
        public int SematicServiceID { get; set; }


        /// <summary>
        /// Cap on index hits. When the hits exceed it, ShowAll decides between the whole table and
        /// an empty list, as FillRowsByID does.
        /// </summary>
        [Configurable]
        [PropertyDefaultValue(100)]
        [PropertyDisplayName("Макс. результатов")]
        [PropertyDescription("Максимум результатов к выдаче. Если превышение то в зависимости от параметра 'Выдача всего' либо полный список либо пусто")]
        public int MaxResultsCount { get; set; }

        [Configurable]
        [PropertyDisplayName("Выдача всего")]
        [PropertyDescription("Если Да то при превышении макс результатов выдавать весь список")]
        public bool ShowAll { get; set; }

        [Configurable]
        [PropertyDisplayName("Имя в контексте")]
        [PropertyDescription("Название поля в контексте для парсинга значения по лексемам")]
        [PropertyDefaultValue("NativeName")]
        public string ListenContextName { get; set; }

        /// <summary>
        /// Created from RowIndexatorComponentID only after the semantic service resolved; it turns
        /// the semantic items into row IDs.
        /// </summary>
        IndexatorRowID _indexator;

        /// <summary>
        /// True only once the service, the indexator and the semantic items collection all exist.
        /// PerfomSelection checks it before touching _indexator or _selectSematicItems.
        /// </summary>
        bool _alllowIndexSearch;

        /// <summary>
        /// Initialize controller. Fill fields from config table. Create index search
        /// </summary>
        /// <param name="value">AppManager</param>
        /// <param name="config">configuration item</param>
        /// <returns>success</returns>
        public override bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            // The base setup must succeed first; if it fails, false is returned before any
            // semantic setup.
            if (!base.SetAppManager(value, config))
                return false;

            _sematicService = AppManager.GetService(SematicServiceID) as SemanticServiceBase;

            // A missing service only sends a warning. The method still returns true, and selection
            // keeps the base behavior.
            if (_sematicService == null)
            {
                AppManager.SendMessage("Сервис семантики недоступен. Поиск по словам невозможен", GetDisplayName(), MessageLevel.warning);
            }
            else
            {
                _indexator = AppManager.CreateComponent(RowIndexatorComponentID) as IndexatorRowID;

                if (_indexator == null)
                {
                    AppManager.SendMessage("Не удалось создать индекс источника данныx. Поиск по словам невозможен", GetDisplayName(), MessageLevel.warning);
                }
                else
                {
                    // Subscribing to CollectionChanged makes every change in the search items
                    // rerun the selection, so the list follows the current terms.
                    _selectSematicItems = new SemanticItemsCollection(_sematicService);
                    _selectSematicItems.CollectionChanged += new EventHandler(SelectSematicItems_CollectionChanged);
                    _alllowIndexSearch = true;
                }
            }

            return true;
        }

        private void SelectSematicItems_CollectionChanged(object sender, EventArgs e)
        {
            PerfomSelection();
        }


        private SemanticItemsCollection _selectSematicItems;

        /// <summary>
        /// Fill data from _table by rows ID
        /// </summary>
        /// <param name="rowsID">The array of row ID( means table column format = ID)</param>
        private void FillRowsByID(int[] rowsID)
        {
            DataRow row;

            // The list is emptied and listeners are notified before the refill, so they never keep
            // showing rows from the previous search.
            Clear();

            RaiseListChanged();

            // No hits leaves the list empty, unless ShowAll is set, in which case every table row
            // is shown.
            if (rowsID.Length == 0)
            {
                if (ShowAll)
                {
                    AddRange(_controller.Table.Select());
                }
            }
            else if (rowsID.Length > MaxResultsCount)
            {
                // Too many hits is handled like no hits. For example, with MaxResultsCount 100 and
                // 150 IDs, ShowAll true shows all rows and false leaves the list empty.
                if (ShowAll)
                {
                    AddRange(_controller.Table.Select());
                }
            }
            else
            {
                // выбираем строки
                List<DataRow> rowlist = new List<DataRow>(rowsID.Length);

                for (int i = 0; i < rowsID.Length; i++)
                {
                    // DataRowCollection.Find looks rows up by the table's primary key, so the
                    // table needs one. IDs with no matching row are skipped, and the rest keep the
                    // indexator's order.
                    row = _controller.Table.Rows.Find(rowsID[i]);
                    if (row != null)
                        rowlist.Add(row);
                }

                AddRange(rowlist.ToArray());
            }

            // The second notification reports the refilled list.
            RaiseListChanged();
        }

        /// <summary>
        /// Run perform controll action (search) call update result
        /// </summary>
        protected override void PerfomSelection()
        {
            // Without index search, the base class selection runs unchanged.
            if (!_alllowIndexSearch)
            {
                base.PerfomSelection();
            }
            else
            {
                FillRowsByID(_indexator.SelectRowsID(_selectSematicItems));
            }

        }

    }
}
