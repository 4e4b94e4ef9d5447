/*
 * Maps DataTable rows to objects of type T, and back, through ReflectionUtils property loading and
 * saving. TableControllerTyped checks its table against T's properties and works with objects
 * instead of rows. Adding, updating and deleting report problems as app-manager messages rather
 * than exceptions. TypedDataTable is a standalone DataTable that builds its columns and primary
 * key from T when it is constructed. Both find a row by reading, from the object, the property
 * named after the first primary-key column and passing its value to Rows.Find.
 */
using System;
using System.Reflection;

namespace GingerCore.Data
{
    public class TableControllerTyped<T> : TableControllerBase where T : new()
    {
        /// <summary>
        /// Reports the exception message at critical level, under the controller's display name.
        /// </summary>
        private void SendError(Exception excpt)
        {
            _appManager.SendMessage(excpt.Message, this.Config.DisplayName, MessageLevel.critical);
        }

        /// <summary>
        /// A primary key is built from T's properties only when the table has none, so an existing
        /// key is kept.
        /// </summary>
        public override void CheckTable()
        {
            ReflectionUtils.CheckTableForTypeProperties(typeof(T), Table);
            if (Table.PrimaryKey.Length == 0)
                ReflectionUtils.CreatePrimaryKeyByProperties(typeof(T), Table);
            base.CheckTable();            
        }

        /// <summary>
        /// A missing ID yields a newly constructed T with default values, not null.
        /// </summary>
        public T GetObject(object id)
        {
            T result = new T();
            System.Data.DataRow row = Table.Rows.Find(id);
            if (row == null) return result;
            ReflectionUtils.LoadProperties(result, row);
            return result;
        }

        /// <summary>
        /// Only the first primary-key column is used. A missing key or a missing matching property
        /// produces a warning message and null.
        /// </summary>
        public System.Data.DataRow FindRow(T value)
        {
            if (Table.PrimaryKey.Length == 0)
            {
                _appManager.SendMessage("Table " + Table.TableName + " have no primary key", this.Config.DisplayName, MessageLevel.warning);
                return null;
            }
            string primaryKey = Table.PrimaryKey[0].ColumnName;
            PropertyInfo info = ReflectionUtils.FindProperty(value, primaryKey);
            if (info == null)
            {
                _appManager.SendMessage(value.GetType().Name + " have no property with name " + primaryKey, this.Config.DisplayName, MessageLevel.warning);
                return null;
            }
            return Table.Rows.Find(info.GetValue(value, null));
        }

        public T Produce(System.Data.DataRow row)
        {
            T result = new T();
            ReflectionUtils.LoadProperties(result, row);            
            return result;
        }

        public T Produce(int rowIndex)
        {
            return Produce(Table.Rows[rowIndex]);
        }

        /// <summary>
        /// The object's values are copied into a detached row first. Any error raised by Rows.Add,
        /// such as a duplicate key, is reported and the method returns false.
        /// </summary>
        public bool AddRow(T value)
        {
            System.Data.DataRow row = Table.NewRow();
            ReflectionUtils.SaveProperties(value, row, false);            
            try
            {
                Table.Rows.Add(row);
            }
            catch(Exception excpt)
            {
                SendError(excpt);
                return false;
            }
            return true;
        }

        /// <summary>
        /// If writing the properties fails, RejectChanges restores the row's previous values before
        /// false is returned.
        /// </summary>
        public bool UpdateRow(T value)
        {
            System.Data.DataRow row = FindRow(value);
            if (row != null)
            {
                try
                {
                    ReflectionUtils.SaveProperties(value, row, false);
                }
                catch(Exception excpt)
                {
                    SendError(excpt);
                    row.RejectChanges();
                    return false;
                }
            }
            else
            {
                _appManager.SendMessage("Row not found", this.Config.DisplayName, MessageLevel.warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletion itself is left to the base class once the row is found.
        /// </summary>
        public virtual bool DeleteRow(T value)
        {
            System.Data.DataRow row = FindRow(value);
            if (row == null)
            {
                _appManager.SendMessage("Row not found", this.Config.DisplayName, MessageLevel.warning);
                return false;
            }
            return base.DeleteRow(row);
        }
    }

    /// <summary>
    /// The columns and primary key are built from T's properties in the constructor, before any
    /// rows are added.
    /// </summary>
    public class TypedDataTable<T> : System.Data.DataTable where T : new()
    {
        public TypedDataTable() : base() 
        {
            ReflectionUtils.CheckTableForTypeProperties(typeof(T), this);
            ReflectionUtils.CreatePrimaryKeyByProperties(typeof(T), this);
        }

        public void Add(T value)
        {
            System.Data.DataRow row = NewRow();
            ReflectionUtils.SaveProperties(value, row, false);
            Rows.Add(row);
        }

        public T GetObject(System.Data.DataRow row)
        {
            T result = new T();            
            ReflectionUtils.LoadProperties(result, row);
            return result;
        }

        public T GetObject(int index)
        {
            return GetObject(Rows[index]);
        }

        /// <summary>
        /// Returns null, without any message, when there is no primary key, no matching property,
        /// or no row.
        /// </summary>
        public System.Data.DataRow FindRow(T value)
        {
            if (PrimaryKey.Length == 0) return null;
            PropertyInfo propInfo = ReflectionUtils.FindProperty(value, PrimaryKey[0].ColumnName);
            if (propInfo == null) return null;
            return  Rows.Find(propInfo.GetValue(value, null));                        
        }

        /// <summary>
        /// Returns false when no row matches the object's key value.
        /// </summary>
        public bool UpdateFromObject(T value)
        {
            System.Data.DataRow row = FindRow(value);
            if (row == null) return false;
            ReflectionUtils.SaveProperties(value, row, true);
            return true;
        }
    }
}
