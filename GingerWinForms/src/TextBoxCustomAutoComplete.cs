using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("GingerWinForms.Tests")]

namespace GingerWinForms
{
    /// <summary>
    /// Поле ввода с подсказками из набора значений. В режиме CustomAutoComplete подсказки
    /// показывает свой список (с AnyPart - по вхождению в любом месте слова), выбор значения
    /// из списка вызывает OnTextValueSelect.
    /// </summary>
    public class TextBoxCustomAutoComplete : TextBox
    {
        private readonly SortedSet<string> _values = new SortedSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private readonly ListBox _listBox = new ListBox();
        private bool _customAutoComplete;

        public event EventHandler OnTextValueSelect;

        public TextBoxCustomAutoComplete()
        {
            _listBox.Visible = false;
            _listBox.IntegralHeight = true;
            _listBox.MouseClick += (s, e) => SelectListValue();
            _listBox.Leave += (s, e) => HideList();
        }

        /// <summary>
        /// Искать подсказки по вхождению, а не по началу строки
        /// </summary>
        public bool AnyPart { get; set; }

        public bool CustomAutoComplete
        {
            get { return _customAutoComplete; }
            set
            {
                _customAutoComplete = value;
                AutoCompleteMode = value ? AutoCompleteMode.None : AutoCompleteMode.SuggestAppend;
            }
        }

        public void AddValues(string[] values)
        {
            foreach (string s in values)
            {
                if (!string.IsNullOrEmpty(s) && _values.Add(s))
                    AutoCompleteCustomSource.Add(s);
            }
        }

        public void ClearValues()
        {
            _values.Clear();
            AutoCompleteCustomSource.Clear();
            HideList();
        }

        internal List<string> FindValues(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new List<string>();
            if (AnyPart)
                return _values.Where(v => v.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
            return _values.Where(v => v.StartsWith(text, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }

        private void HideList()
        {
            _listBox.Visible = false;
        }

        private void ShowList(List<string> values)
        {
            Control host = FindForm() ?? Parent;
            if (host == null)
                return;
            if (_listBox.Parent != host)
                host.Controls.Add(_listBox);
            _listBox.BeginUpdate();
            _listBox.Items.Clear();
            _listBox.Items.AddRange(values.ToArray());
            _listBox.EndUpdate();
            _listBox.Bounds = host.RectangleToClient(RectangleToScreen(new System.Drawing.Rectangle(0, Height, Width, _listBox.ItemHeight * Math.Min(values.Count, 10) + 4)));
            _listBox.Visible = true;
            _listBox.BringToFront();
        }

        private void SelectListValue()
        {
            if (_listBox.SelectedItem == null)
                return;
            Text = _listBox.SelectedItem.ToString();
            HideList();
            SelectionStart = Text.Length;
            Focus();
            OnTextValueSelect?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!_customAutoComplete)
                return;
            List<string> values = FindValues(Text);
            if (values.Count == 0 || !Focused)
                HideList();
            else
                ShowList(values);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_listBox.Visible)
            {
                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
                {
                    int i = _listBox.SelectedIndex + (e.KeyCode == Keys.Down ? 1 : -1);
                    _listBox.SelectedIndex = Math.Max(-1, Math.Min(i, _listBox.Items.Count - 1));
                    e.Handled = true;
                    return;
                }
                if (e.KeyCode == Keys.Escape)
                {
                    HideList();
                    e.Handled = true;
                    return;
                }
                if (e.KeyCode == Keys.Return && _listBox.SelectedItem != null)
                {
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    SelectListValue();
                    return;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            if (!_listBox.RectangleToScreen(_listBox.ClientRectangle).Contains(MousePosition))
                HideList();
            base.OnLeave(e);
        }
    }
}
