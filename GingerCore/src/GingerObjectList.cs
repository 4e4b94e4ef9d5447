/*
 * Keeps a list of GingerObject items that can also be looked up by ObjectID and by ObjectName, and
 * that can be filled from a DataTable. Add, AddRange, Remove, RemoveAt and Clear hide the List<T>
 * members so that the two dictionaries stay in step with the list. Fill and Load read the ID
 * column named by ObjectIDDataProperty and copy row values into objects through ReflectionUtils.
 * Both then call RebuildIndexes, which rebuilds the dictionaries from the list. Duplicates are not
 * thrown as exceptions; they are reported through the Error event.
 */
using System.Collections.Generic;
using System.Data;

namespace GingerCore
{
    //Список обобщенных объектов с ID как key, и Name для доступа
    public class GingerObjectList<T> : List<T> where T : GingerObject, new()
    {
        /// <summary>
        /// ID index. It uses a case-sensitive current-culture comparer, so the IDs "a1" and "A1"
        /// are two different keys.
        /// </summary>
        private readonly Dictionary<string, T> _keys = new Dictionary<string, T>(System.StringComparer.CurrentCulture);
        /// <summary>
        /// Name index. It is case-insensitive, so the names "Alpha" and "ALPHA" collide and the
        /// second one is rejected as a duplicate.
        /// </summary>
        private readonly Dictionary<string, T> _names = new Dictionary<string, T>(System.StringComparer.CurrentCultureIgnoreCase);

        public GingerObjectList()
        {
        }

        //Чтобы этот оббк мог сформировать свой список, в его конфигурации должно быть имя data property где хранится его ID,
        //например [TestSuite_GUID]
        public string ObjectIDDataProperty { get; set; }

        //External update flag
        public bool UpdateExists { get; set; }

        private void RaiseErrorMessage(string msg)
        {
            this.Error?.Invoke(this, new StringEventArgs(msg));
        }

        /// <summary>
        /// This hides List&lt;T&gt;.Add, so a call made through a List&lt;T&gt; or IList&lt;T&gt;
        /// reference goes to the base method and skips both indexes. Duplicates are checked by key
        /// first and then by name. On either duplicate nothing is added and false is returned, so
        /// the list and the indexes never disagree after a rejected add.
        /// </summary>
        public new bool Add(T value) //Специализированное добавление
        {
            string key = value.ObjectID;
            if (this._keys.ContainsKey(key))
            {
                RaiseErrorMessage("Duplicate key " + key);
                return false;
            }

            string n = value.ObjectName;
            if (this._names.ContainsKey(n))
            {
                RaiseErrorMessage("Duplicate name " + n);
                return false;
            }

            base.Add(value);
            this._keys.Add(key, value);
            this._names.Add(n, value);

            return true;
        }

        /// <summary>
        /// Each item goes through the checked Add. Duplicates are skipped one by one and reported
        /// through Error, and the remaining items are still added.
        /// </summary>
        public new void AddRange(IEnumerable<T> values) //Специализированное добавление
        {
            foreach (T obj in values)
            {
                Add(obj);
            }

            return;
        }

        /// <summary>
        /// Lookup uses the object's current ObjectID and ObjectName. If either value changed after
        /// the object was added, the old index entry stays until RebuildIndexes runs.
        /// </summary>
        public new void Remove(T value) //Специализированное удаление
        {
            string key = value.ObjectID;
            if (this._keys.ContainsKey(key))
            {
                this._keys.Remove(key);
            }

            string n = value.ObjectName;
            if (this._names.ContainsKey(n))
            {
                this._names.Remove(n);
            }

            if (Contains(value))
            {
                base.Remove(value);
            }

            return;
        }

        /// <summary>
        /// An out-of-range index returns without doing anything, unlike List&lt;T&gt;.RemoveAt,
        /// which throws.
        /// </summary>
        public new void RemoveAt(int index)
        {
            if (index < 0 || index >= this.Count)
            {
                return;
            }

            T obj = this[index];
            Remove(obj);

        }

        //Специализированное очищение
        public new void Clear()
        {
            this._keys.Clear();
            this._names.Clear();
            base.Clear();
        }

        //Восстановление состояния
        public void RebuildIndexes()
        {
            this._keys.Clear();
            this._names.Clear();
            for (int i = 0; i < this.Count; i++)
            {
                if (this._keys.ContainsKey(this[i].ObjectID))
                {
                    RaiseErrorMessage("Duplicate key " + this[i].ObjectID);
                }
                else
                {
                    this._keys.Add(this[i].ObjectID, this[i]);
                }

                if (this._names.ContainsKey(this[i].ObjectName))
                {
                    RaiseErrorMessage("Duplicate name " + this[i].ObjectName);
                }
                else
                {
                    this._names.Add(this[i].ObjectName, this[i]);
                }

            }
        }

        /// <summary>
        /// Raised once for each duplicate key or name found by Add or RebuildIndexes.
        /// </summary>
        public event System.EventHandler<StringEventArgs> Error;
        //восстановление состояния с учетом удаления уже неиспользуемых 
        //или добавлением вновь появившихся

        private int GetIDColumnIndex(DataTable table)
        {
            // Fill and Load both need ObjectIDDataProperty to name an existing column; without it
            // they throw before the list is touched.
            if (string.IsNullOrEmpty(this.ObjectIDDataProperty))
            {
                throw new System.Exception("ID data property requied");
            }

            int i = table.Columns.IndexOf(this.ObjectIDDataProperty);
            if (i < 0)
            {
                throw new System.Exception("Column '" + this.ObjectIDDataProperty + "' reequied for ID property not found");
            }

            return i;
        }

        /// <summary>
        /// Merges rows by ID. For example, with the list {1,2}, table rows {2,3} and removeMisssing
        /// set to true, object 2 is reloaded from its row, 3 is added, and 1 is removed, giving
        /// {2,3}.
        /// </summary>
        public void Fill(DataTable table, bool removeMisssing)
        {
            int idColumnIndex = GetIDColumnIndex(table);

            List<T> removeList = new List<T>();
            // Snapshot of every current item. Each item matched by a row is taken out of it, so
            // what remains are the items with no row.
            removeList.AddRange(ToArray());

            // The index is rebuilt first so that lookups by ID reflect the list as it is now,
            // including items added through the base methods.
            this.RebuildIndexes();

            for (int i = 0; i < table.Rows.Count; i++)
            {
                T obj = new T();

                // SetID throws when the ID cell holds DBNull.
                obj.SetID(table.Rows[i][idColumnIndex]);

                T existing;
                if (this._keys.TryGetValue(obj.ObjectID, out existing))
                {
                    ReflectionUtils.LoadProperties(existing, table.Rows[i]);
                    removeList.Remove(existing);
                    continue;
                }

                ReflectionUtils.LoadProperties(obj, table.Rows[i]);
                // New objects enter the indexes only at the final RebuildIndexes call, which
                // reports any duplicate key or name through Error.
                base.Add(obj);
            }

            if (removeMisssing)
            {
                for (int i = 0; i < removeList.Count; i++)
                {
                    base.Remove(removeList[i]);
                }
            }

            removeList.Clear();

            this.RebuildIndexes();
        }

        //загрузка данных из таблицы с очисткой текущего содержимого. Например для справочника классов SRO.
        public void Load(DataTable table)
        {
            // The ID column is checked before Clear, so a bad configuration throws and leaves the
            // existing contents in place.
            int idColumnIndex = GetIDColumnIndex(table);
            this.Clear();

            for (int i = 0; i < table.Rows.Count; i++)
            {
                T obj = new T();

                obj.SetID(table.Rows[i][idColumnIndex]);

                ReflectionUtils.LoadProperties(obj, table.Rows[i]);
                base.Add(obj);
            }

            this.RebuildIndexes();

            return;
        }
    }
}
