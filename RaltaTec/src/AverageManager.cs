/*
 * Holds markup rules as SelfOfferAverageList objects keyed by integer rule ID, and GetPrice
 * applies one of them to a price. Rules come from one of two sources: every row of a data table
 * controller, read through three configured columns for ID, name and serialized content, or a
 * single name and content pair stored under ID 0. In controller mode the class subscribes to the
 * controller's add, update, delete and source-change events, so the dictionary follows the table
 * after the first load. Each Initialize call first resets state and detaches from any previous
 * controller. Initialized turns true only when setup runs to its end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GingerCore;

namespace RaltaTec
{
    public class AverageManager : IPriceMarkupCalculator
    {
        /// <summary>
        /// Message template with one placeholder, which RaiseErrorField fills with one of the field
        /// labels below.
        /// </summary>
        private static string ERRFIELD = "Поле '{0}' не указано или отсутствует в источнике данных";

        private static string FIELD_ID = "Код профиля наценок";
        private static string FIELD_NAME = "Наззвание профиля наценок";
        private static string FIELD_CONTENT = "Содержимое профиля наценок";

        private bool _initialized = false;

        /// <summary>
        /// Maps rule ID to rule. Both LoadRule overloads replace an existing entry, so when an ID
        /// appears twice only the last loaded rule is kept.
        /// </summary>
        private Dictionary<int, SelfOfferAverageList> _avList = new Dictionary<int, SelfOfferAverageList>();
        /// <summary>
        /// Reports through the controller's AppManager, so it may only run after _controller has
        /// been assigned and checked for null.
        /// </summary>
        private void RaiseErrorField(string fname)
        {
            _controller.AppManager.SendConfigurationError(String.Format(ERRFIELD, fname));
        }
        protected IDataTableController _controller = null;
        private string _idField, _nameField, _contentField;
        public void Initialize(IDataTableController controller, string idField, string nameField, string contentField)
        {
            // The reset comes first, so every early return below leaves Initialized false and the
            // dictionary empty.
            _initialized = false;
            _avList.Clear();
            if(_controller != null)
            {
                // Unsubscribing before _controller is replaced stops the old controller's events
                // from reaching this instance. In C# removing a handler that was never added does
                // nothing, so this also works after an earlier setup that returned before
                // subscribing.
                ClearControllerEventHandlers();
            }
            _controller = controller;
            if(_controller == null) { return; }
            // The load-model error is only reported; validation and loading still continue.
            if( _controller.LoadModel != DataLoadModel.Startup && _controller.LoadModel != DataLoadModel.ByRequest)
            {
                _controller.AppManager.SendConfigurationError("Контроллер наценок должен иметь модель загрузки на старте или по требованию");
            }
            // проверка свойств
            if (String.IsNullOrWhiteSpace(idField)) { RaiseErrorField(FIELD_ID); return; }
            // IndexOf returns -1 for a column the table does not have.
            if (_controller.Table.Columns.IndexOf(idField) < 0) { RaiseErrorField(FIELD_ID); return; }
            _idField = idField;

            if (String.IsNullOrWhiteSpace(nameField)) { RaiseErrorField(FIELD_NAME); return; }
            if (_controller.Table.Columns.IndexOf(nameField) < 0) { RaiseErrorField(FIELD_NAME); return; }
            _nameField = nameField;

            if (String.IsNullOrWhiteSpace(contentField)) { RaiseErrorField(FIELD_CONTENT); return; }
            if (_controller.Table.Columns.IndexOf(contentField) < 0) { RaiseErrorField(FIELD_CONTENT); return; }
            _contentField = contentField;
            // Rows are loaded before subscribing, so change events only ever arrive on top of a
            // complete load.
            ReloadData();
            MapControllerEventHandlers();
            _initialized = true;
            
        }

        /// <summary>
        /// Инициалиация одного правила из значений
        /// </summary>
        /// <param name="ruleName"></param>
        /// <param name="content"></param>
        public void Initialize(string ruleName, string content)
        {
            // The single rule is stored under ID 0 and the controller is dropped. After this,
            // GetPrice(0, ...) uses this rule and no table event changes the dictionary.
            _initialized = false;
            _avList.Clear();
            if (_controller != null)
            {
                ClearControllerEventHandlers();
                _controller = null;
            }
            LoadRule(0, ruleName, content);
            _initialized = true;
        }

        private void ReloadData()
        {
            _avList.Clear();
            for (int i = 0; i < _controller.Table.Rows.Count; i++)
            {
                LoadRule(_controller.Table.Rows[i]);
            }
        }
        private void LoadRule(DataRow row)
        {
            SelfOfferAverageList av = new SelfOfferAverageList();
            // 0 is passed as the fallback value for the rule ID, so rows that end up with that
            // value share key 0 and overwrite each other.
            int rid = ValueUtils.ValueAsInteger(row[_idField], 0);
            av.DisplayName = ValueUtils.ValueToString(row[_nameField]);
            av.FromSerializeString(ValueUtils.ValueToString(row[_contentField]));
            if (_avList.ContainsKey(rid))
            {
                _avList[rid] = av;
            }
            else
            {
                _avList.Add(rid, av);
            }
        }


        private void LoadRule(int ruleID, string ruleName, string ruleContent)
        {
            if (_avList.ContainsKey(ruleID))
            {
                _avList.Remove(ruleID);
            }
            SelfOfferAverageList av = new SelfOfferAverageList();
            av.FromSerializeString(ruleContent);
            // A blank name becomes a generated label; for example, ID 0 gives "Правило 0".
            if (String.IsNullOrWhiteSpace(ruleName)) { av.DisplayName = "Правило " + ruleID.ToString(); } else { av.DisplayName = ruleName; }
            _avList.Add(ruleID, av);
        }

        #region IDataAcceptor

        /// <summary>
        /// Удаление правила из списка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Controller_DeleteData(object sender, DataControllerEventArgs e)
        {
            // -1 is passed as the fallback for the key. Dictionary.Remove on a missing key just
            // returns false.
            _avList.Remove(ValueUtils.ValueAsInteger(e.KeyValue, -1));
        }

        /// <summary>
        /// Обнвовление данных правила
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Controller_UpdateData(object sender, DataControllerEventArgs e)
        {
            // Rows.Find searches by the table's primary key and throws if the table has none. A
            // key with no matching row is ignored.
            DataRow row = _controller.Table.Rows.Find(e.KeyValue);
            if (row != null)
            {
                LoadRule(row);
            }
        }

        /// <summary>
        /// Works the same as update, because LoadRule adds a new ID or replaces an existing one.
        /// </summary>
        private void Controller_AddData(object sender, DataControllerEventArgs e)
        {
            DataRow row = _controller.Table.Rows.Find(e.KeyValue);
            if(row != null)
            {
                LoadRule(row);
            }
        }

        private void Controller_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            // A new data source replaces everything, so the dictionary is rebuilt from all rows.
            ReloadData();
        }

        


        #endregion

        /// <summary>
        /// Must match MapControllerEventHandlers handler for handler, or a leftover subscription
        /// would keep updating this instance after the controller changes.
        /// </summary>
        private void ClearControllerEventHandlers()
        {
            _controller.DataSourceChanged -= Controller_DataSourceChanged;
            _controller.AddData -= Controller_AddData;
            _controller.UpdateData -= Controller_UpdateData;
            _controller.DeleteData -= Controller_DeleteData;
        }

        private void MapControllerEventHandlers()
        {
            _controller.DataSourceChanged += Controller_DataSourceChanged;
            _controller.AddData += Controller_AddData;
            _controller.UpdateData += Controller_UpdateData;
            _controller.DeleteData += Controller_DeleteData;
        }


        #region IPriceMarkutCalculator
        /// <summary>
        /// An unknown rule ID gives 0, or the unchanged price when returnPriceIfNotExists is set.
        /// For example, with rule 5 missing, price 100 returns 0, or 100 with the flag set.
        /// </summary>
        public decimal GetPrice(int averageRule, decimal price, bool returnPriceIfNotExists = false)
        {
            if (_avList.ContainsKey(averageRule)) 
            {
                return _avList[averageRule].Calculate(price);
            }
            else
            {
                if (returnPriceIfNotExists) { return price; }
                return 0;
            }
        }

        /// <summary>
        /// True only after a successful Initialize. A failed controller setup leaves it false with
        /// no rules loaded.
        /// </summary>
        public bool Initialized
        {
            get { return _initialized;}
        }
        #endregion
    }
}
