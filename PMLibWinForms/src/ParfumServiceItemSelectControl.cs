/*
 * Picks a brand or a line by name. SetBrands or SetLines loads the items sorted by name, and
 * typing in the template box filters the list to names that contain the trimmed text, ignoring
 * case. Select raises OnSelect only when an item is selected, Cancel raises OnCancel, and the
 * owner reads SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using RaltaTec;
using RaltaTec.Models;

namespace PMLibWinForms
{
    /// <summary>
    /// Выбор бренда или линии (аромата) ZenlaTo по шаблону названия
    /// </summary>
    public class ParfumServiceItemSelectControl : UserControl
    {
        private List<object> _items = new List<object>();
        private Func<object, string> _getName;
        private TextBox tbTemplate = new TextBox { Dock = DockStyle.Top };
        private ListBox listBox1 = new ListBox { Dock = DockStyle.Fill };

        public event EventHandler OnSelect;
        public event EventHandler OnCancel;

        public ParfumServiceItemSelectControl()
        {
            Width = 350;
            Height = 450;
            Panel pnlButtons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            Button btnSelect = new Button { Text = "Выбрать", Dock = DockStyle.Right, Width = 90 };
            Button btnCancel = new Button { Text = "Отмена", Dock = DockStyle.Right, Width = 90 };
            pnlButtons.Controls.Add(btnSelect);
            pnlButtons.Controls.Add(btnCancel);
            Controls.Add(listBox1);
            Controls.Add(tbTemplate);
            Controls.Add(pnlButtons);
            tbTemplate.TextChanged += (s, e) => ApplyTemplate();
            listBox1.DoubleClick += (s, e) => Select();
            btnSelect.Click += (s, e) => Select();
            btnCancel.Click += (s, e) => OnCancel?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The new modifier hides Control.Select, so calls made through a Control reference still
        /// reach the base method.
        /// </summary>
        private new void Select()
        {
            if (SelectedItem != null)
                OnSelect?.Invoke(this, EventArgs.Empty);
        }

        // в списке - элементы, название которых содержит шаблон
        private void ApplyTemplate()
        {
            listBox1.BeginUpdate();
            listBox1.Items.Clear();
            foreach (object item in _items)
            {
                // An empty template matches every name. For example, "" shows all items, while
                // "ch" keeps any name containing "Ch" or "ch".
                if (_getName(item).Contains(tbTemplate.Text.Trim(), StringComparison.CurrentCultureIgnoreCase))
                    listBox1.Items.Add(item);
            }
            listBox1.EndUpdate();
            // The first match is preselected so the Select button works without a click in the
            // list. With no matches, nothing is selected and Select does nothing.
            if (listBox1.Items.Count > 0)
                listBox1.SelectedIndex = 0;
        }

        private void SetItems(IEnumerable<object> items, Func<object, string> getName, string template)
        {
            // Items are sorted once here by the given name function, so the filtered list keeps
            // that order.
            _items = items.OrderBy(getName).ToList();
            _getName = getName;
            // DisplayMember "name" makes the list show each item's name member.
            listBox1.DisplayMember = "name";
            tbTemplate.Text = template ?? string.Empty;
            ApplyTemplate();
        }

        public void SetBrands(ParfumService ps, string template)
        {
            // The name function casts each item, so the brand list must hold only BrandPM and the
            // line list only LinePM.
            SetItems(ps.GetZenlaToBrands(), b => ((BrandPM)b).name, template);
        }

        public void SetLines(ParfumService ps, BrandPM brand, string template)
        {
            SetItems(ps.GetZenlaToLines(brand.id), l => ((LinePM)l).name, template);
        }

        public object SelectedItem { get { return listBox1.SelectedItem; } }
    }
}
