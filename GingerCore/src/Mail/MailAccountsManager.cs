/*
 * Keeps mail accounts as rows of a data table controller, turning accounts into property contexts
 * for writes and rows back into accounts for reads. When the controller does not save
 * automatically, each successful add, update or delete is saved at once. OnChanged fires after add
 * and delete and whenever the controller's data source changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore.Mail
{
    public class MailAccountsManager
    {
        public IDataTableController TableController { get; private set; }
        public MailAccountsManager(IDataTableController controller)
        {
            TableController = controller;
            TableController.DataSourceChanged += TableController_DataSourceChanged;
        }

        private void TableController_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            OnChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// OnChanged is raised whether or not the add succeeded.
        /// </summary>
        public bool Add(MailAccount account)
        {
            GingerContext context = account.GetPropertiesContext();
            bool result = TableController.Add(context);
            if (result)
            {
                if (!TableController.AutoSave)
                {
                    TableController.SaveData();
                }
            }
            OnChanged?.Invoke(this, new EventArgs());
            return result;
        }
        /// <summary>
        /// Searches by the table's primary key and returns null when no row matches.
        /// </summary>
        public MailAccount Find(object id)
        {
            DataRow row = TableController.Table.Rows.Find(id);
            return row == null ? null : Produce(row);
        }

        /// <summary>
        /// Builds a new account from the row on each call; changes to it reach the table only
        /// through Update.
        /// </summary>
        public MailAccount Produce(DataRow row)
        {
            MailAccount account = new MailAccount();
            account.LoadProperties(row);
            return account;
        }

        /// <summary>
        /// Reports zero while no controller is present.
        /// </summary>
        private int GetCount()
        {
            if (TableController == null)
            {
                return 0;
            }
            return TableController.Table.Rows.Count;
        }

        /// <summary>
        /// Indexes outside the row range give null.
        /// </summary>
        public MailAccount Get(int index)
        {
            if (index < 0 || index >= TableController.Table.Rows.Count) return null;
            return Produce(TableController.Table.Rows[index]);
        }

        /// <summary>
        /// Unlike Add and Delete, it raises no OnChanged itself.
        /// </summary>
        public bool Update(MailAccount account)
        {
            GingerContext context = account.GetPropertiesContext();
            bool result = TableController.Update(context);
            if (result)
            {
                if (!TableController.AutoSave)
                {
                    TableController.SaveData();
                }
            }
            return result;
        }
        public bool Delete(MailAccount account)
        {
            GingerContext context = account.GetPropertiesContext();
            bool result = TableController.Delete(context);
            if (result)
            {
                if (!TableController.AutoSave)
                {
                    TableController.SaveData();
                }
            }
            OnChanged?.Invoke(this, new EventArgs());
            return result;
        }

        public event EventHandler OnChanged;

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        /// <summary>
        /// The HashSet drops duplicate keys, keys that are not integers count as 0, and the order
        /// of the array is not guaranteed.
        /// </summary>
        public int[] GetAccountsID()
        {
            HashSet<int> list = new HashSet<int>();
            foreach (DataRow row in TableController.Table.Rows)
            {
                list.Add(ValueUtils.ValueAsInteger(row[TableController.KeyFieldName],0));
            }
            return list.ToArray();
        }
    }

}
