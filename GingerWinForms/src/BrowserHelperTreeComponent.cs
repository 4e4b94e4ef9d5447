/*
 * Shows parent items as a tree with a filter box, loading children on demand. A
 * ParentItemCollection keeps the full source and refills itself with the items whose name contains
 * the filter. Each filter edit first refills the collection and then rebuilds the top-level nodes
 * from it. A node that can expand gets an untagged placeholder child, which is replaced by the
 * real children the first time it expands. Node images come from _imageDict, keyed by a long read
 * from a configurable item property.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// Помощник браузера данных: дерево "родитель - дочерние элементы" со строкой фильтра
    /// </summary>
    public class BrowserHelperTreeComponent : UserControl
    {
        private readonly TreeView _tree = new TreeView() { Dock = DockStyle.Fill, HideSelection = false };
        private readonly TextBox _tbFilter = new TextBox() { Dock = DockStyle.Top };
        private IEnumerable<IGingerItem> _items;
        private Action<string> _resetOutput;

        /// <summary>
        /// Nothing here fills this dictionary; while it is empty, getImage returns null and nodes
        /// show no image.
        /// </summary>
        protected Dictionary<long, Image> _imageDict = new Dictionary<long, Image>();

        public BrowserHelperTreeComponent()
        {
            _tree.ImageList = new ImageList();
            _tree.BeforeExpand += Tree_BeforeExpand;
            // Order matters: the collection is refiltered before Fill reads it. Otherwise the tree
            // would show the items of the previous filter.
            _tbFilter.TextChanged += (s, e) => { _resetOutput?.Invoke(_tbFilter.Text); Fill(); };
            Controls.Add(_tree);
            Controls.Add(_tbFilter);
        }

        public GingerAppManager AppManager { get; set; }

        /// <summary>
        /// Свойство элемента со значением ключа картинки в _imageDict
        /// </summary>
        public string ImageKeyDataPropertyName { get; set; }

        protected void setCollection<T>(ParentItemCollection<T> collection) where T : class, IGingerItem
        {
            _items = collection;
            // The collection's own ResetOutput becomes the filter callback, so typed text filters
            // against the source the collection kept.
            _resetOutput = collection.ResetOutput;
            // The tree shows whatever the collection holds at this point, and it holds items only
            // after ResetOutput has run.
            Fill();
        }

        public void SetFocusToFirst()
        {
            _tree.Focus();
            if (_tree.Nodes.Count > 0)
                _tree.SelectedNode = _tree.Nodes[0];
        }

        protected virtual Image getImage(IGingerItem item)
        {
            Image img;
            // The property value is converted to a long before the lookup. Returns null when no
            // property name is set or the key is missing.
            if (!string.IsNullOrEmpty(ImageKeyDataPropertyName) && _imageDict.TryGetValue(ValueUtils.ValueAsLong(item.GetValue(ImageKeyDataPropertyName)), out img))
                return img;
            return null;
        }

        private TreeNode CreateNode(IGingerItem item)
        {
            TreeNode node = new TreeNode(item.ItemName) { Tag = item };
            Image img = getImage(item);
            if (img != null)
            {
                // Keyed by the image object's hash code, so an image is added to the ImageList
                // once and its key is shared by every node that uses it.
                string key = img.GetHashCode().ToString();
                if (!_tree.ImageList.Images.ContainsKey(key))
                    _tree.ImageList.Images.Add(key, img);
                node.ImageKey = key;
                node.SelectedImageKey = key;
            }
            // дочерние элементы читаются при раскрытии
            if (item is IGingerItemParent)
                node.Nodes.Add(new TreeNode());
            return node;
        }

        private void Fill()
        {
            _tree.BeginUpdate();
            // The whole tree is rebuilt on each filter change, so expanded nodes and loaded
            // children are discarded.
            _tree.Nodes.Clear();
            if (_items != null)
                _tree.Nodes.AddRange(_items.Select(CreateNode).ToArray());
            _tree.EndUpdate();
        }

        private void Tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            IGingerItemParent parent = e.Node.Tag as IGingerItemParent;
            // Only a node that still holds the single untagged placeholder is loaded, so children
            // are read once per node. A parent with exactly one real child is told apart because
            // that child's Tag is set.
            if (parent == null || e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null)
                return;
            e.Node.Nodes.Clear();
            // A child that is itself a parent gets its own placeholder, so depth loads one level
            // at a time. A parent without children ends up with no nodes and loses its expand
            // sign.
            e.Node.Nodes.AddRange(parent.Childs.Select(c => CreateNode(c)).ToArray());
        }
    }

    /// <summary>
    /// Выводимые элементы-родители: исходный набор, отобранный по вхождению строки в имя
    /// </summary>
    public class ParentItemCollection<T> : List<T> where T : class, IGingerItem
    {
        private readonly List<T> _source;

        public ParentItemCollection(IEnumerable<T> source)
        {
            // The source is copied once; the list itself stays empty until ResetOutput runs.
            _source = source.ToList();
        }

        public void ResetOutput(string filter)
        {
            Clear();
            // Case-insensitive substring match on ItemName, with a null name treated as empty. For
            // example, the filter "ord" keeps "Orders" and "Records". An empty filter restores
            // every source item.
            AddRange(_source.Where(i => string.IsNullOrEmpty(filter) || (i.ItemName ?? string.Empty).IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0));
        }
    }
}
