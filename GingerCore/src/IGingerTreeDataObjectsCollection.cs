/*
 * Contracts for a data collection shown as a tree. Rows are addressed by flat index, and each
 * index can be asked its level, parent index, whether it has children and whether it is expanded.
 * Display and parent field names describe the tree's shape.
 */
namespace GingerCore
{
    public interface IGingerTreeDataObjectsCollection : IGingerDataObjectsCollection, IGingerObjectList, IGingerElement, IGingerTreeList
    {
        string DisplayFieldName { get; }
        string ParentFieldName { get; }
        DataField SingleField { get; }
        /// <summary>
        /// Returns a bool and, through listIndex, a position in the list for the given key.
        /// </summary>
        bool InsureChildKey(object key, out int listIndex);
    }

    public interface IGingerTreeList
    {
        bool HasChilds(int rowIndex);
        bool SetExpanded(int rowIndex);
        bool SetCollapsed(int rowIndex);
        bool IsExpanded(int rowIndex);
        void CollapseAll();
        void ExpandAll();
        int GetLevel(int rowIndex);
        int GetParentIndex(int rowIndex);
    }
}
