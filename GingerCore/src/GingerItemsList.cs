using System;
using System.Collections.Generic;

using GingerCore.Utils;

namespace GingerCore
{

    /// <summary>
    /// Represents a strongly typed list of Ginger appcomponents that can be accessed by index and searched. Provides methods to search, sort, and manipulate lists. 
    /// Provide dataset for any other Ginger components and support DataSourceChanged event for recieving notify to reload source resources
    /// </summary>
    /// <typeparam name="T">Type of elements in list based on IGingerItem (Ginger AppComponent)</typeparam>
    public class GingerItemsList<T> : List<T> where T : IGingerItem
    {
        private List<IGingerDataObjectsCollection> _listeners = new List<IGingerDataObjectsCollection>();

        /// <summary>
        /// Event for notify client when to reload objects
        /// </summary>
        public event EventHandler DataSourceChanged;

        private Dictionary<long, T> _keyIndex = new Dictionary<long, T>();

        private DataFieldSet _dataFields;

        private PropertiesAccessorSet<T> _accessor;

        public GingerItemsList(GingerAppManager appManager)
        {
            AppManager = appManager;
        }

        public GingerAppManager AppManager { get; }

        public DataFieldSet DataFields
        {
            get { return getDataFields(); }
        }

        private void resetIndex()
        {
            _keyIndex.Clear();
            foreach (T item in this)
            {
                _keyIndex.Add(item.ItemID, item);
            }
        }

        /// <summary>
        /// Returns DataFieldSet by the model T of the element in the collection
        /// </summary>
        /// <returns>T DataFieldSet for this collection</returns>
        protected DataFieldSet getDataFields()
        {
            if (_dataFields == null)
            {
                _dataFields = new DataFieldSet(AppManager);
                _dataFields.RetrieveType(typeof(T));
                _accessor = new PropertiesAccessorSet<T>(_dataFields.GetFieldNames());
                resetIndex();
            }
            return _dataFields;
        }

        public virtual void Load(IEnumerable<T> source)
        {
            _keyIndex.Clear();
            Clear();
            AddRange(source);
            resetIndex();
            RaiseDataSourceChanged();
        }

        /// <summary>
        /// Add for notify IGingerDataObjectsCollection collection pass notify
        /// </summary>
        /// <param name="collection">add listener</param>
        public void AddListenCollection(IGingerDataObjectsCollection collection)
        {
            if (!_listeners.Contains(collection))
            {
                _listeners.Add(collection);
            }
        }

        /// <summary>
        /// Remove for notify IGingerDataObjectsCollection collection pass notify
        /// </summary>
        /// <param name="collection">remove listener</param>
        public void RemoveListenCollection(IGingerDataObjectsCollection collection)
        {
            if (_listeners.Contains(collection))
            {
                _listeners.Remove(collection);
            }
        }

        /// <summary>
        /// Notify listeners pass IGingerDataObjectsCollection.RaiseListChanged() to all listeners
        /// </summary>
        protected void noticeListenersCollectionChanged()
        {
            foreach (IGingerDataObjectsCollection collection in _listeners)
            {
                collection.RaiseListChanged();
            }
        }

        public object GetValue(int index, string dataProperty)
        {
            if (_accessor == null)
                return null;

            return _accessor.Get(this[index], dataProperty);
        }

        public virtual bool SetValue(object value, int index, string dataProperty)
        {
            if (_accessor != null && _accessor.Contains(dataProperty))
            {
                _accessor.Set(this[index], dataProperty, value);
                return true;
            }

            return false;
        }

        protected void RaiseDataSourceChanged()
        {
            if (DataSourceChanged != null)
                DataSourceChanged(this, new EventArgs());

            noticeListenersCollectionChanged();
        }

    }
}
