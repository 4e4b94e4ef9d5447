/*
 * Holds tree nodes that can be expanded and collapsed, and maps a flat row index, as in a list
 * showing only visible nodes, to the node at that row. RowCount counts a node plus the rows of its
 * children while it is expanded, and NodeAt walks the children subtracting their row counts.
 * TreeDataList applies the same scheme over several roots and adds children by looking up a parent
 * value.
 */
using System;
using System.Collections.Generic;

namespace GingerCore
{
    public class TreeData<T>
    {
        public readonly List<TreeData<T>> Childs = new List<TreeData<T>>();
        public TreeData<T> Parent { get; }

        public TreeData(T value)
        {
            _value = value;
            _level = 0;
        }
        /// <summary>
        /// Level is one more than the parent's. The constructor does not add the node to
        /// parent.Childs; AddChild does that.
        /// </summary>
        public TreeData(T value, TreeData<T> parent)
        {
            _value = value;
            Parent = parent;
            _level = parent.Level + 1;
        }

        /// <summary>
        /// Depth-first search by Equals; with duplicate values, the first match in that order wins.
        /// </summary>
        public TreeData<T> Find(T value)
        {
            if (value.Equals(_value))
            {
                return this;
            }
            for (int i = 0; i < Childs.Count; i++)
            {
                TreeData<T> found = Childs[i].Find(value);
                if (found != null) return found;
            }
            return null;
        }


        private T _value;
        private int _level;
        private bool _expanded;

        public bool Expanded { get { return _expanded; } set { SetExpanded(value); } }
        public bool IsRoot { get { return _level == 0; } }
        public int Level { get { return _level; } }
        public int RowCount { get { return GetRowCount(); } }
        public int Deep { get { return GetDeep(); } }

        /// <summary>
        /// A collapsed node counts as one row; for example, an expanded node with a collapsed child
        /// and a leaf child gives 3.
        /// </summary>
        private int GetRowCount()
        {
            int result = 1;
            if (!Expanded) return result;
            foreach (TreeData<T> item in Childs)
            {
                result = result + item.RowCount;
            }
            return result;
        }
        /// <summary>
        /// Largest level in the subtree, counting collapsed children too.
        /// </summary>
        private int GetDeep()
        {
            int result = Level;
            foreach (TreeData<T> item in Childs)
            {
                if (result < item.Deep) result = item.Deep;
            }
            return result;
        }
        /// <summary>
        /// Collapsing also collapses all descendants, while expanding opens only this node.
        /// </summary>
        private void SetExpanded(bool value)
        {
            _expanded = value;
            if (!_expanded)
            {
                foreach (TreeData<T> item in Childs)
                {
                    item.Expanded = false;
                }
            }
        }
        /// <summary>
        /// Index 0 is this node. In the example above, NodeAt(2) first tries the first child with
        /// index 1, which is past its single row, then gives the second child index 0.
        /// </summary>
        public bool NodeAt(int localIndex, out TreeData<T> node)
        {
            if (localIndex < 0) throw new Exception("Index cannot be less than 0");
            if (localIndex == 0)
            {
                node = this;
                return true;
            }
            // Indexes past this node's visible rows return false with a null node.
            if (localIndex >= RowCount)
            {
                node = null;
                return false;
            }
            int loopStart = 1;
            for (int i = 0; i < Childs.Count; i++)
            {
                if (Childs[i].NodeAt(localIndex - loopStart, out TreeData<T> child))
                {
                    node = child;
                    return true;
                }
                loopStart = loopStart + Childs[i].RowCount;
            }
            node = null;
            return false;
        }
    }

    public class TreeDataList<T>
    {
        private readonly List<TreeData<T>> _rootList = new List<TreeData<T>>();
        public int RowCount { get { return GetRowCount(); } }
        public int Deep { get { return GetDeep(); } }

        private int GetRowCount()
        {
            int result = 0;
            foreach (TreeData<T> item in _rootList)
            {
                result = result + item.RowCount;
            }
            return result;
        }
        private int GetDeep()
        {
            int result = 0;
            foreach (TreeData<T> item in _rootList)
            {
                if (item.Deep > result) result = item.Deep;
            }
            return result;
        }
        /// <summary>
        /// Skips roots whose row range ends before the index, then asks the root that contains it.
        /// Returns null when the index is past the last row; a negative index throws from NodeAt.
        /// </summary>
        private TreeData<T> GetNodeWithIndex(int index)
        {
            int loopStart = 0;
            for (int i = 0; i < _rootList.Count; i++)
            {
                if (index >= loopStart + _rootList[i].RowCount)
                {
                    loopStart = loopStart + _rootList[i].RowCount;
                    continue;
                }
                if (_rootList[i].NodeAt(index - loopStart, out TreeData<T> result)) return result;
            }
            return null;
        }

        public void AddRoot(T value)
        {
            TreeData<T> item = new TreeData<T>(value);
            _rootList.Add(item);
        }
        public TreeData<T> Find(T value)
        {
            for (int i = 0; i < _rootList.Count; i++)
            {
                TreeData<T> result = _rootList[i].Find(value);
                if (result != null) return result;
            }
            return null;
        }
        public TreeData<T> NodeAt(int position)
        {
            return GetNodeWithIndex(position);
        }
        /// <summary>
        /// The parent is the first node holding an equal value across all roots; a missing parent
        /// throws.
        /// </summary>
        public void AddChild(T parent, T value)
        {
            TreeData<T> parentRow = Find(parent);
            if (parentRow == null) throw new Exception("Parent value not found");
            TreeData<T> child = new TreeData<T>(value, parentRow);
            parentRow.Childs.Add(child);
        }
    }
}
