/*
 * Contracts for reference books: lookup collections of items identified by a key member and shown
 * through a display member. A book maps key values to display names, finds an index by text
 * pattern, refreshes with an optional context, applies a context, and exposes its fields, comparer
 * and entity manager. Child books reach a parent book and parent item, parent books keep a set of
 * children, and tree books expose root items and per-item children through a parent field. Items
 * expose their key, display value, property values and owning book, and acceptors take a chosen
 * item.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GingerCore
{
    public interface IReferenceBook : IGingerComponent, IDisposable, IGingerElement, IGingerDataObjectsCollection, IGingerObjectList
    {
        IEntityManager GetEntityManager();
        string DisplayMember { get; }
        string KeyMember { get; }
        /// <summary>
        /// The display name comes back through the out parameter together with a bool outcome, so
        /// callers check the bool before using the name.
        /// </summary>
        bool KeyValueToDisplayName(object keyValue, out string displayName);
        IReferenceItem this[int index] { get; }
        bool ContextRequied { get; }
        bool KeepActual { get; }
        bool IsTree { get; }
        bool IsChild { get; }
        bool FilterAllowed { get; }
        DataField GetDataField(string dataProperty);
        string[] GetAddedPropertyNames();
        bool UseEnityManagerForSelectedItem { get; }
        bool ExecuteRefresh(GingerContext context = null);
        /// <summary>
        /// Both flags default to false when omitted, and the result is an index into the book.
        /// </summary>
        int FindIndex(string pattern, bool contains = false, bool allFields = false);
        bool ContainsString(int index, string pattern, bool allFields = false);
        object GetDataSourceController();
        int GetReferenceItemImageIndex(IReferenceItem item);
        void ApplyContext(GingerContext selectContext);
        IComparer<IReferenceItem> GetComparer();
    }

    /// <summary>
    /// A child book also carries the full table-controller and data-row contracts of
    /// IReferenceBookDataTableController, besides its parent links.
    /// </summary>
    public interface IReferenceBookChild : IReferenceBookDataTableController, IReferenceBook, IGingerComponent, IDisposable, IGingerElement, IGingerDataObjectsCollection, IGingerObjectList, IGingerTableControllerDataRowsCollection, IGingerDataRowsCollection, ITableControllerBased, IGingerDataRowsArraySelector, IGingerDataArraySelector, IDataListErrorProducer, IGingerChildDataObjectsCollection
    {
        IReferenceBook GetParent();
        IReferenceItem GetParentItem(object keyValue);
        IReferenceItem[] GetChildItems(IReferenceItem parentItem);
        void Select(IReferenceItem parentReferenceItem);
        /// <summary>
        /// Takes a configuration ID rather than a book object, unlike the removal methods on the
        /// parent side.
        /// </summary>
        void RemoveParentReferenceBook(int configID);
    }

    /// <summary>
    /// Groups the table-controller and data-row contracts under one name and adds no members of its
    /// own.
    /// </summary>
    public interface IGingerTableControllerDataRowsCollection : IGingerDataRowsCollection, ITableControllerBased, IGingerDataRowsArraySelector, IDataListErrorProducer
    {
    }

    public interface IReferenceBookDataTableController : IReferenceBook, IGingerComponent, IDisposable, IGingerElement, IGingerDataObjectsCollection, IGingerObjectList, IGingerTableControllerDataRowsCollection, IGingerDataRowsCollection, ITableControllerBased, IGingerDataRowsArraySelector, IGingerDataArraySelector, IDataListErrorProducer
    {
        string GetDisplayValueFromRow(DataRow row);
    }

    public interface IReferenceBookParent
    {
        void AddChildReferenceBook(IReferenceBookChild book);
        void RemoveChildReferenceBook(IReferenceBookChild book);
        void RemoveFromChildReferenceBooks(IReferenceBookChild book);
    }

    public interface IReferenceBookTree : IReferenceBook, IGingerComponent, IDisposable, IGingerElement, IGingerDataObjectsCollection, IGingerObjectList
    {
        string RootValue { get; }
        string ParentFieldName { get; }
        IReferenceItem[] GetRootItems();
        IReferenceItem[] GetChildItems(IReferenceItem parent);
    }

    public interface IReferenceItem
    {
        object KeyValue { get; }
        string DisplayValue { get; }
        object GetPropertyValue(string propertyName);
        /// <summary>
        /// Two overloads let a property be read either by name or by its DataField descriptor.
        /// </summary>
        object GetPropertyValue(DataField df);
        string GetKeyPropertyName();
        IReferenceBook ReferenceBook { get; }
    }

    public interface IReferenceItemAcceptor
    {
        bool SetReferenceItem(IReferenceItem item);
    }
}
