/*
 * Frames a document with a title control on top and a tab control below, each in one half of a
 * horizontal SplitContainer. AddChildControl forwards to VirtualTabsContainer, which wraps each
 * added control in its own fill-docked tab page and can later select the page that holds a given
 * control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GingerWinForms
{
    /// <summary>
    /// Рамка документа: сверху заголовок (TitleControl), снизу вкладки дочерних элементов
    /// </summary>
    public class ParentChildsContainer : UserControl
    {
        private Control _titleControl;

        protected SplitContainer splitContainer1;
        protected VirtualTabsContainer virtualTabsContainer1;

        public ParentChildsContainer()
        {
            // Panel1 is fixed, so resizing the frame changes only the height of the tab area.
            splitContainer1 = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel1 };
            virtualTabsContainer1 = new VirtualTabsContainer() { Dock = DockStyle.Fill };
            splitContainer1.Panel2.Controls.Add(virtualTabsContainer1);
            Controls.Add(splitContainer1);
        }

        /// <summary>
        /// Элемент заголовка в верхней части рамки
        /// </summary>
        public Control TitleControl
        {
            get { return _titleControl; }
            set
            {
                _titleControl = value;
                // The control is docked and added only when it is not already in the title panel,
                // so assigning the same control again adds nothing.
                if (value != null && value.Parent != splitContainer1.Panel1)
                {
                    value.Dock = DockStyle.Fill;
                    splitContainer1.Panel1.Controls.Add(value);
                }
            }
        }

        public void AddChildControl(Control control, string caption, Image image, bool activate)
        {
            virtualTabsContainer1.AddControl(control, caption, image, activate);
        }
    }

    /// <summary>
    /// Вкладки, каждая из которых содержит один элемент
    /// </summary>
    public class VirtualTabsContainer : TabControl
    {
        public void AddControl(Control control, string caption, Image image, bool activate)
        {
            TabPage page = new TabPage(caption);
            if (image != null)
            {
                if (ImageList == null)
                    ImageList = new ImageList();
                ImageList.Images.Add(image);
                // Images are appended one per page, so the page points at the last index: the
                // third image added gets index 2.
                page.ImageIndex = ImageList.Images.Count - 1;
            }
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            TabPages.Add(page);
            if (activate)
                SelectedTab = page;
        }

        public void SelectOwnedControl(Control control)
        {
            foreach (TabPage page in TabPages)
            {
                // Contains checks direct children only, so a control nested deeper inside a page
                // is not found.
                if (page.Controls.Contains(control))
                    SelectedTab = page;
            }
        }
    }
}
