/*
 * Holds one value per entity config ID, filled from a data row, from value controllers, or from
 * one row of a data object collection, and read back either by numeric ID or by an entity's key
 * data property name. Only fields that point to a context entity known to the app manager are
 * taken; all other fields are skipped. String lookups go through the app manager's
 * FindEntityByKey, so without a manager they return an empty array, null or false. Replace clears
 * the context and refills it, while Join merges into it. Both context-to-context operations demand
 * the same app manager instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerCore
{
    public class GingerEntityContext : IGingerValuesContext
    {
        /// <summary>
        /// Internal so that Join and Replace can compare managers of two contexts by reference.
        /// </summary>
        internal GingerAppManager _appManager;

        /// <summary>
        /// Keyed by entity config ID; Add overwrites, so the last value for an ID wins.
        /// </summary>
        private Dictionary<int, object> _dictIdToValue = new Dictionary<int, object>();

        //------------------------------------------------Конструкторы------------------------------------------------

        public GingerEntityContext(GingerAppManager appManager)
        {
            _appManager = appManager;
        }

        /// <summary>
        /// Each field goes through Add(DataField, DataRow), which applies its own skipping rules.
        /// </summary>
        public GingerEntityContext(DataFieldSet dfs, DataRow row)
        {
            _appManager = dfs.AppManager;

            foreach (DataField df in dfs)
            {
                Add(df, row);
            }
        }

        public GingerEntityContext(ValueControllerSet vcs)
        {
            _appManager = vcs.AppManager;

            foreach (ValueController vc in vcs)
            {
                Add(vc);
            }
        }        

        /// <summary>
        /// An out-of-range index leaves an empty context with the manager still set. For example,
        /// with Count 3, an index of 3 or -1 adds nothing. Otherwise only fields whose context
        /// entity ID is non-zero and resolves to a manager are added.
        /// </summary>
        public GingerEntityContext(IGingerDataObjectsCollection collection, int rowIndex)
        {
            _appManager = collection.DataFields.AppManager;

            if (rowIndex < 0 || rowIndex >= collection.Count)
            {
                return;
            }

            foreach (DataField df in collection.DataFields)
            {
                if (df.GetContextEntityID() != 0)
                {
                    IEntityManager entity = _appManager.GetEntityManager(df.GetContextEntityID());

                    if (entity != null)
                    {
                        Add(entity, collection.GetValue(df, rowIndex));
                    }
                }
            }
        }        
        //------------------------------------------------Конструкторы------------------------------------------------

        //------------------------------------------------Функции интерфейса------------------------------------------------
        private string[] GetKeys()
        {
            // Maps each stored ID to its entity's KeyDataPropertyName. IDs whose manager is not
            // found are dropped, so Keys can be shorter than KeysID.
            if (_appManager == null)
            {
                return new string[0];
            }

            List<string> list = new List<string>();

            foreach (int id in KeysID)
            {
                IEntityManager entMan = _appManager.GetEntityManager(id);

                if (entMan != null)
                {
                    list.Add(entMan.Config.KeyDataPropertyName);
                }
            }

            return list.ToArray();
        }

        private object GetValue(int id)
        {
            // Returns null for an absent ID, which looks the same as a stored null; use Contains
            // to tell them apart.
            return _dictIdToValue.ContainsKey(id) ? _dictIdToValue[id] : null;
        }

        private object GetValue(string strKey)
        {
            if (_appManager == null)
            {
                return null;
            }

            // Resolves the key to an entity, then looks up by that entity's ConfigID; an unknown
            // key yields null.
            var entMan = _appManager.FindEntityByKey(strKey);

            if (entMan == null)
            {
                return null;
            }

            return GetValue(entMan.ConfigID);
        }

        public void Replace(DataFieldSet dfs, DataRow row)
        {
            // Clear runs first, so fields that are skipped leave no stale values behind.
            Clear();

            foreach (DataField df in dfs)
            {
                Add(df, row);
            }
        }

        public void Replace(IGingerDataObjectsCollection collection, int rowIndex)
        {
            // Clears before the range check, so an out-of-range index empties the context.
            Clear();

            if (rowIndex < 0 || rowIndex >= collection.Count)
            {
                return;
            }

            foreach (DataField df in collection.DataFields)
            {
                if (df.GetContextEntityID() != 0)
                {
                    IEntityManager entity = _appManager.GetEntityManager(df.GetContextEntityID());

                    if (entity != null)
                    {
                        Add(entity, collection.GetValue(df, rowIndex));
                    }
                }
            }
        }

        public void Replace(GingerEntityContext context)
        {
            // Throws before Clear, so a mismatched manager leaves this context untouched.
            if (_appManager != context._appManager)
            {
                throw new Exception("Объединение контекста с разными менеджерами приложений не допускается");
            }

            Clear();

            foreach (int id in context.KeysID)
            {
                _dictIdToValue.Add(id, context[id]);
            }
        }

        /// <summary>
        /// Adds IDs this context lacks, and replaces existing ones only when overWrite is true.
        /// Example: this {1:a} joined with {1:b, 2:c} gives {1:a, 2:c}, or {1:b, 2:c} with
        /// overWrite.
        /// </summary>
        public void Join(GingerEntityContext context, bool overWrite = false)
        {
            if (_appManager != context._appManager)
            {
                throw new Exception("Объединение контекста с разными менеджерами приложений не допускается");
            }

            foreach (int id in context.KeysID)
            {
                if (Contains(id))
                {
                    if (overWrite)
                    {
                        _dictIdToValue[id] = context[id];
                    }
                }
                else
                {
                    _dictIdToValue.Add(id, context[id]);
                }
            }
        }
        //------------------------------------------------Функции интерфейса------------------------------------------------

        //------------------------------------------------Свойства интерфейса------------------------------------------------
        public object this[int id]
        {
            get
            {
                return GetValue(id);
            }
        }

        public int[] KeysID
        {
            get
            {
                // Returns a new array on each read, so callers may change the dictionary while
                // iterating it.
                return _dictIdToValue.Keys.ToArray();
            }
        }

        public bool IsEmpty
        {
            get
            {
                return _dictIdToValue.Count == 0;
            }
        }

        /// <summary>
        /// Recomputed through GetKeys on every read.
        /// </summary>
        public string[] Keys
        {
            get
            {
                return GetKeys();
            }
        }

        public object this[string key]
        {
            get
            {
                return GetValue(key);
            }
        }

        //------------------------------------------------Свойства интерфейса------------------------------------------------

        //------------------------------------------------Функции------------------------------------------------
        public bool Contains(int id)
        {
            return _dictIdToValue.ContainsKey(id);
        }

        public bool Contains(IEntityManager entity)
        {
            if (entity == null)
            {
                return false;
            }

            return Contains(entity.Config.ID);
        }

        public bool Contains(string dataPropertyName)
        {
            if (_appManager == null)
            {
                return false;
            }

            IEntityManager entity = _appManager.FindEntityByKey(dataPropertyName);

            if (entity == null)
            {
                return false;
            }

            return Contains(entity.ConfigID);
        }
        //------------------------------------------------Функции------------------------------------------------

        //------------------------------------------------Операции------------------------------------------------
        public void Add(IEntityManager entity, object value)
        {
            // Works as an upsert: a repeated entity replaces the earlier value instead of
            // throwing.
            if (_dictIdToValue.ContainsKey(entity.Config.ID))
            {
                _dictIdToValue[entity.Config.ID] = value;
            }
            else
            {
                _dictIdToValue.Add(entity.Config.ID, value);
            }
        }

        /// <summary>
        /// Skips fields with no context entity, fields whose column is missing from the row's
        /// table, and entities unknown to the manager.
        /// </summary>
        public void Add(DataField field, DataRow row)
        {
            if (field.GetContextEntityID() == 0)
            {
                return;
            }

            if (row.Table.Columns.IndexOf(field.FieldName) < 0)
            {
                return;
            }

            var entity = _appManager.GetEntityManager(field.GetContextEntityID());

            if (entity == null)
            {
                return;
            }

            Add(entity, row[field.FieldName]);
        }

        /// <summary>
        /// Fields are skipped when null or when their entity cannot be resolved; otherwise the
        /// controller's current value is stored.
        /// </summary>
        public void Add(ValueController vc)
        {
            if (vc.Field == null)
            {
                return;
            }

            var entity = _appManager.GetEntityManager(vc.Field.GetContextEntityID());

            if (entity == null)
            {
                return;
            }

            Add(entity, vc.Value);
        }

        /// <summary>
        /// Only values are removed; the app manager reference is kept.
        /// </summary>
        public void Clear()
        {
            _dictIdToValue.Clear();
        }

        //------------------------------------------------Операции------------------------------------------------
    }
}
