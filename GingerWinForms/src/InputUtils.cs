/*
 * Every dialog is built by CreateDialog around one editor control, with a PanelDialogResult at the
 * bottom, and is shown modally. Each public method creates its editor, fills it with the starting
 * value, shows the dialog, and then reads the value back from the editor. If the user does not
 * confirm with OK, the out value is the input value. ValueControllerSetDialog uses FormValues
 * instead of an editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GingerCore;

namespace GingerWinForms
{
    /// <summary>
    /// Small modal dialogs: one value to edit, one or more items to choose, the values of a
    /// ValueControllerSet. Each returns true when the user confirmed with OK.
    /// </summary>
    public static class InputUtils
    {
        /// <summary>
        /// The editor is added first, so it is docked last. A Fill editor takes the space left by
        /// the label and the button panel added after it, and a Top editor sits below the
        /// description label. The small dialog is 420x170 and the large one is 500x450.
        /// </summary>
        internal static Form CreateDialog(string caption, string description, Control editor, bool large)
        {
            Form f = new Form
            {
                Text = caption,
                StartPosition = FormStartPosition.CenterParent,
                Width = large ? 500 : 420,
                Height = large ? 450 : 170,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false
            };
            editor.Dock = large ? DockStyle.Fill : DockStyle.Top;
            f.Controls.Add(editor);
            if (!string.IsNullOrEmpty(description))
            {
                f.Controls.Add(new Label { Text = description, Dock = DockStyle.Top, Height = 40, Padding = new Padding(4) });
            }
            f.Controls.Add(new PanelDialogResult { Height = 35, Dock = DockStyle.Bottom });
            return f;
        }

        private static bool ShowDialog(string caption, string description, Control editor, bool large = false, IWin32Window owner = null)
        {
            using (Form f = CreateDialog(caption, description, editor, large))
            {
                // Setting ActiveControl puts the focus in the editor when the dialog opens.
                f.ActiveControl = editor;
                return f.ShowDialog(owner) == DialogResult.OK;
            }
        }

        /// <summary>
        /// Gets display text by reflection. A null item gives empty text, no property name gives
        /// ToString, and a missing property or a null value gives empty text.
        /// </summary>
        internal static string GetPropertyText(object item, string propertyName)
        {
            if (item == null)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                return item.ToString();
            }
            object val = item.GetType().GetProperty(propertyName)?.GetValue(item, null);
            return val == null ? string.Empty : val.ToString();
        }

        public static bool EditDecimal(decimal value, string caption, string description, out decimal result, IWin32Window owner = null)
        {
            // Minimum and Maximum are set before Value in the initializer, so any decimal value is
            // accepted without going out of range. Four decimal places are shown.
            NumericUpDown editor = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 4, Value = value };
            bool ok = ShowDialog(caption, description, editor, false, owner);
            result = ok ? editor.Value : value;
            return ok;
        }

        public static bool EditInteger(int value, string caption, string description, out int result)
        {
            // The range covers every int, so the cast back to int cannot overflow.
            NumericUpDown editor = new NumericUpDown { Minimum = int.MinValue, Maximum = int.MaxValue, Value = value };
            bool ok = ShowDialog(caption, description, editor);
            result = ok ? (int)editor.Value : value;
            return ok;
        }

        public static bool EditBool(bool value, string caption, string description, out bool result)
        {
            // The caption also serves as the check box text.
            CheckBox editor = new CheckBox { Text = caption, Checked = value };
            bool ok = ShowDialog(caption, description, editor);
            result = ok ? editor.Checked : value;
            return ok;
        }

        public static bool EditDateTime(DateTime value, string caption, string description, out DateTime result, bool onlyDate = false)
        {
            // onlyDate changes only the display format and the result; a date-only result drops
            // the time part that the picker still holds.
            DateTimePicker editor = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = onlyDate ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm:ss", Value = value };
            bool ok = ShowDialog(caption, description, editor);
            result = ok ? (onlyDate ? editor.Value.Date : editor.Value) : value;
            return ok;
        }

        public static bool EditStringShort(string value, string caption, string description, out string result, string[] suggestValues = null, IWin32Window owner = null)
        {
            Control editor;
            // A non-null suggestValues switches to a ComboBox, which still accepts free text. An
            // empty array gives a combo box with no suggestions.
            if (suggestValues == null)
            {
                editor = new TextBox();
            }
            else
            {
                ComboBox cb = new ComboBox();
                cb.Items.AddRange(suggestValues);
                editor = cb;
            }
            editor.Text = value;
            bool ok = ShowDialog(caption, description, editor, false, owner);
            result = ok ? editor.Text : value;
            return ok;
        }

        public static bool SelectItemInList(object[] items, string caption, string description, out object selectedItem, string displayPropertyName, string[] additionalProperties = null, object initialValue = null)
        {
            // Details list with single selection. The first column is 250 pixels wide and shows
            // displayPropertyName, or ToString when that is null. Each additional property adds a
            // 120-pixel column.
            ListView list = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            list.Columns.Add(displayPropertyName ?? string.Empty, 250);
            foreach (string p in additionalProperties ?? new string[0])
            {
                list.Columns.Add(p, 120);
            }
            foreach (object item in items)
            {
                ListViewItem li = list.Items.Add(GetPropertyText(item, displayPropertyName));
                foreach (string p in additionalProperties ?? new string[0])
                {
                    li.SubItems.Add(GetPropertyText(item, p));
                }
                li.Tag = item;
                // Preselection uses Equals, so a null initialValue matches only null items.
                li.Selected = Equals(item, initialValue);
            }
            using (Form f = CreateDialog(caption, description, list, true))
            {
                // Double-clicking closes the dialog as OK. OK with no row selected still returns
                // false, with selectedItem null.
                list.DoubleClick += (s, e) => f.DialogResult = DialogResult.OK;
                bool ok = f.ShowDialog() == DialogResult.OK && list.SelectedItems.Count > 0;
                selectedItem = ok ? list.SelectedItems[0].Tag : null;
                return ok;
            }
        }

        public static bool SelectItems(object[] items, string caption, string description, out List<object> selectedItems, object[] initialValues = null, string displayPropertyName = null)
        {
            // DisplayMember sets the text shown for each item; when it is null, items show
            // ToString.
            CheckedListBox list = new CheckedListBox { CheckOnClick = true, DisplayMember = displayPropertyName };
            foreach (object item in items)
            {
                // Initial check states use Contains, which compares with Equals.
                list.Items.Add(item, initialValues != null && initialValues.Contains(item));
            }
            bool ok = ShowDialog(caption, description, list, true);
            // On cancel the list is empty, not null.
            selectedItems = ok ? list.CheckedItems.Cast<object>().ToList() : new List<object>();
            return ok;
        }

        public static bool SelectString(string[] items, string caption, string description, out string result)
        {
            // Items show their own text. The result is the selected string, or null when the
            // dialog is cancelled.
            bool ok = SelectItemInList(items, caption, description, out object selected, null);
            result = selected as string;
            return ok;
        }

        /// <summary>
        /// Called by GingerCore through reflection when no visual manager is set.
        /// </summary>
        public static bool ValueControllerSetDialog(ValueControllerSet valueControllers, string caption, string description)
        {
            // The form is disposed after its result is read.
            using (FormValues f = new FormValues(valueControllers, caption, description))
            {
                return f.ShowDialog() == DialogResult.OK;
            }
        }
    }
}
