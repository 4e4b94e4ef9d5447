/*
 * Builds DataGridView columns from DataField and ConfigDataField descriptions, and keeps column
 * layout either in a SettingFieldsSet or in a width string. Each column is identified by a key:
 * its DataPropertyName, or its Name when that is empty. Save, restore, the order dialog and the
 * width string all match columns by this key. ColumnsLayoutSave and ColumnsLayoutOrderEdit both
 * fill a set through SaveColumn. ColumnsLayoutRestore reads that set back, applying width,
 * visibility and format first, then display order, and freezing last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;

namespace GingerWinForms
{
    /// <summary>
    /// Колонки таблиц по полям данных, сохранение и восстановление их раскладки
    /// </summary>
    public static class GridUtils
    {
        /// <summary>
        /// Shared tail of the public AddColumn overloads. Name and DataPropertyName both get the
        /// field name, so lookups by either one succeed. Label-button and entity-button columns are
        /// forced read-only whatever readOnly says.
        /// </summary>
        private static DataGridViewColumn AddColumn(DataGridView grid, DataGridViewColumn c, string dataProperty, string caption, bool readOnly, bool visible)
        {
            c.Name = dataProperty;
            c.DataPropertyName = dataProperty;
            c.HeaderText = caption;
            c.Visible = visible;
            c.ReadOnly = readOnly || c is DataGridViewLabelButtonColumn || c is DataGridViewLableEntityActionButtonsColumn;
            grid.Columns.Add(c);
            return c;
        }

        /// <summary>
        /// Колонка по полю: флажок для логических, ссылка на сущность с кнопками, текст с кнопкой
        /// для полей со своим редактором, иначе текстовая
        /// </summary>
        public static DataGridViewColumn AddColumn(DataGridView grid, DataField df)
        {
            // The first matching rule wins, so a gBool field becomes a check box even if it is an
            // entity or has a custom editor. Entity buttons are enabled only when the field is
            // editable in the list; New also needs AllowCreate, and Dismiss also needs
            // AllowDismiss.
            DataGridViewColumn c;
            if (df.ValueType == GingerValueType.gBool)
                c = new DataGridViewCheckBoxColumn();
            else if (df is DataFieldEntity)
                c = new DataGridViewLableEntityActionButtonsColumn()
                {
                    AllowSelect = df.EditableInList,
                    AllowNew = df.EditableInList && df.AllowCreate,
                    AllowDismiss = df.EditableInList && df.AllowDismiss
                };
            else if (df.EditRule == DataFieldEditRule.custom && df.EditableInList)
                c = new DataGridViewLabelButtonColumn();
            else
                c = new DataGridViewTextBoxColumn();
            c.ToolTipText = df.Description;
            if (df.Width > 0)
                c.Width = df.Width;
            // The field format goes into the column style only when the field is not IsFormatable.
            if (!df.IsFormatable && !string.IsNullOrEmpty(df.Format))
                c.DefaultCellStyle.Format = df.Format;
            if (df.IsNumeric)
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            // A field that is not EditableInList gives a read-only column.
            return AddColumn(grid, c, df.FieldName, df.Caption, !df.EditableInList, df.Visible);
        }

        public static DataGridViewColumn AddColumn(DataGridView grid, ConfigDataField cdf)
        {
            // ConfigDataField columns only distinguish check boxes from text boxes; they have no
            // button columns and no width or format.
            DataGridViewColumn c = cdf.ValueType == GingerValueType.gBool ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
            return AddColumn(grid, c, cdf.ColumnName, cdf.Caption, cdf.ReadOnly, cdf.Visible);
        }

        public static DataGridViewCheckBoxColumn AddCheckBoxColumn(DataGridView grid, string dataProperty, string header)
        {
            // The cast holds because the private AddColumn returns the same column object it was
            // given.
            return (DataGridViewCheckBoxColumn)AddColumn(grid, new DataGridViewCheckBoxColumn(), dataProperty, header, false, true);
        }

        /// <summary>
        /// Колонка по имени свойства данных или null
        /// </summary>
        public static DataGridViewColumn GetGridColumnByDataProperty(DataGridView grid, string dataProperty)
        {
            foreach (DataGridViewColumn c in grid.Columns)
            {
                // The comparison is case-insensitive under the current culture and ignores Name.
                // The first match in column order is returned. This differs from FindColumnByKey,
                // which compares exactly.
                if (string.Equals(c.DataPropertyName, dataProperty, StringComparison.CurrentCultureIgnoreCase))
                    return c;
            }
            return null;
        }

        public static DataGridViewColumn FindGridColumnByDataProperty(DataGridView grid, string dataProperty)
        {
            return GetGridColumnByDataProperty(grid, dataProperty);
        }

        /// <summary>
        /// Колонки, значения которых выводятся как есть (флажки, картинки)
        /// </summary>
        public static bool IsNotFormattedColumn(DataGridViewColumn col)
        {
            return col is DataGridViewCheckBoxColumn || col is DataGridViewImageColumn;
        }

        public static void RemoveAnyFrozenColumns(DataGridView grid)
        {
            foreach (DataGridViewColumn c in grid.Columns)
                c.Frozen = false;
        }

        /// <summary>
        /// Колонки по набору полей; append = false - прежние колонки удаляются
        /// </summary>
        public static void ResetColumnsByDataFields(DataGridView grid, DataFieldSet dfs, bool append)
        {
            // With append the new columns are placed after the existing ones.
            if (!append)
                grid.Columns.Clear();
            foreach (DataField df in dfs)
                AddColumn(grid, df);
        }

        private static string GetColumnKey(DataGridViewColumn c)
        {
            // Unbound columns fall back on Name. A column with neither has an empty key, and
            // SaveColumn, the order dialog and the width string all skip it.
            return string.IsNullOrEmpty(c.DataPropertyName) ? c.Name : c.DataPropertyName;
        }

        private static DataGridViewColumn FindColumnByKey(DataGridView grid, string key)
        {
            foreach (DataGridViewColumn c in grid.Columns)
            {
                // Exact, case-sensitive comparison, unlike GetGridColumnByDataProperty.
                if (GetColumnKey(c) == key)
                    return c;
            }
            return null;
        }

        private static void SaveColumn(SettingFieldsSet sfs, DataGridViewColumn c, bool hidden, int order)
        {
            string key = GetColumnKey(c);
            // Columns without a key are not saved. If a key is already in the set, the first entry
            // wins and this column is ignored, so a set that is already filled keeps its values.
            if (string.IsNullOrEmpty(key) || sfs.ContainsKey(key))
                return;
            SettingField sf = sfs.Add(key);
            sf.Caption = c.HeaderText;
            sf.Width = c.Width;
            sf.Hidden = hidden;
            sf.Order = order;
            sf.Frozen = c.Frozen;
            // A null format is stored as empty, and ColumnsLayoutRestore reads empty as "keep the
            // current format".
            sf.Format = c.DefaultCellStyle.Format ?? string.Empty;
        }

        /// <summary>
        /// Ширина, видимость, порядок и закрепление колонок в набор настроек
        /// </summary>
        public static void ColumnsLayoutSave(DataGridView grid, SettingFieldsSet sfs)
        {
            // Order gets DisplayIndex, so the set records the on-screen order rather than the
            // collection order.
            foreach (DataGridViewColumn c in grid.Columns)
                SaveColumn(sfs, c, !c.Visible, c.DisplayIndex);
        }

        /// <summary>
        /// Раскладка колонок из набора настроек; колонки, которых нет в наборе, не меняются
        /// </summary>
        public static void ColumnsLayoutRestore(DataGridView grid, SettingFieldsSet sfs)
        {
            // Matched pairs are collected first, so that ordering runs after every width and
            // visibility change has been applied.
            List<KeyValuePair<DataGridViewColumn, SettingField>> lst = new List<KeyValuePair<DataGridViewColumn, SettingField>>();
            foreach (SettingField sf in sfs.Values)
            {
                // Settings whose key matches no column are skipped.
                DataGridViewColumn c = FindColumnByKey(grid, sf.FieldName);
                if (c == null)
                    continue;
                // A saved width of zero or less leaves the width unchanged, while visibility is
                // always applied.
                if (sf.Width > 0)
                    c.Width = sf.Width;
                c.Visible = !sf.Hidden;
                if (!string.IsNullOrEmpty(sf.Format))
                    c.DefaultCellStyle.Format = sf.Format;
                lst.Add(new KeyValuePair<DataGridViewColumn, SettingField>(c, sf));
            }
            // по порядку каждая колонка ставится в конец: Mono принимает индекс за пределами
            // (при равных индексах упорядочивает по номеру в коллекции), .NET - только Count - 1
            foreach (var p in lst.OrderBy(p => p.Value.Order))
            {
                try
                {
                    p.Key.DisplayIndex = grid.Columns.Count;
                }
                catch (ArgumentOutOfRangeException)
                {
                    p.Key.DisplayIndex = grid.Columns.Count - 1;
                }
            }
            foreach (var p in lst)
            {
                // Freezing is applied after ordering. This step only turns Frozen on and never
                // turns it off.
                if (p.Value.Frozen)
                    p.Key.Frozen = true;
            }
        }

        /// <summary>
        /// Диалог порядка и видимости колонок. Возвращает новый набор настроек или null при отмене
        /// </summary>
        public static SettingFieldsSet ColumnsLayoutOrderEdit(DataGridView grid, int ownerID)
        {
            // Only keyed columns are listed, in their current display order, each checked when the
            // column is visible.
            List<DataGridViewColumn> columns = grid.Columns.Cast<DataGridViewColumn>()
                .Where(c => !string.IsNullOrEmpty(GetColumnKey(c))).OrderBy(c => c.DisplayIndex).ToList();
            using (Form frm = new Form())
            {
                frm.Text = "Колонки";
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.Size = new Size(360, 420);
                CheckedListBox list = new CheckedListBox() { Dock = DockStyle.Fill, CheckOnClick = true };
                foreach (DataGridViewColumn c in columns)
                    list.Items.Add(new ColumnItem(c), c.Visible);
                FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Right, Width = 100, FlowDirection = FlowDirection.TopDown };
                Button btnUp = new Button() { Text = "Выше" };
                Button btnDown = new Button() { Text = "Ниже" };
                btnUp.Click += (s, e) => MoveItem(list, -1);
                btnDown.Click += (s, e) => MoveItem(list, 1);
                buttons.Controls.Add(btnUp);
                buttons.Controls.Add(btnDown);
                frm.Controls.Add(list);
                frm.Controls.Add(buttons);
                frm.Controls.Add(new PanelDialogResult() { Dock = DockStyle.Bottom, Height = 36 });
                // The grid itself is not changed here, whether the dialog is confirmed or
                // cancelled.
                if (frm.ShowDialog() != DialogResult.OK)
                    return null;
                // Order is the position in the list, so restoring this set follows the order
                // chosen in the dialog. Unchecked items are saved as hidden.
                SettingFieldsSet sfs = new SettingFieldsSet(ownerID);
                for (int i = 0; i < list.Items.Count; i++)
                    SaveColumn(sfs, ((ColumnItem)list.Items[i]).Column, !list.GetItemChecked(i), i);
                return sfs;
            }
        }

        /// <summary>
        /// List entry for one column. It shows the header text, or the column key when the header
        /// is empty.
        /// </summary>
        private class ColumnItem
        {
            public ColumnItem(DataGridViewColumn column)
            {
                Column = column;
            }

            public DataGridViewColumn Column { get; }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Column.HeaderText) ? GetColumnKey(Column) : Column.HeaderText;
            }
        }

        private static void MoveItem(CheckedListBox list, int shift)
        {
            int i = list.SelectedIndex;
            int j = i + shift;
            // Nothing happens with no selection or when the move would leave the list, for example
            // Up on the first item.
            if (i < 0 || j < 0 || j >= list.Items.Count)
                return;
            object item = list.Items[i];
            // The check state is read before the item is removed and set again after it is
            // inserted, so the checkbox survives the move.
            bool isChecked = list.GetItemChecked(i);
            list.Items.RemoveAt(i);
            list.Items.Insert(j, item);
            list.SetItemChecked(j, isChecked);
            // Reselecting the moved item lets repeated clicks keep moving it.
            list.SelectedIndex = j;
        }

        /// <summary>
        /// Ширины колонок строкой "ключ=ширина;..."
        /// </summary>
        public static string GetColumnsWidthSerializeString(DataGridView grid)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataGridViewColumn c in grid.Columns)
            {
                if (string.IsNullOrEmpty(GetColumnKey(c)))
                    continue;
                // A column keyed Code with width 80 adds "Code=80;". Keys are not escaped; since
                // the parser splits on the last '=', a key may contain '=' but not ';'.
                sb.Append(GetColumnKey(c)).Append('=').Append(c.Width).Append(';');
            }
            return sb.ToString();
        }

        public static void SetColumnsWithSerializeString(DataGridView grid, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            foreach (string pair in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int p = pair.LastIndexOf('=');
                int width;
                // Pairs without '=', with a non-numeric width, or with a width of zero or less are
                // skipped, as are keys with no matching column. For "A=B=40" the key is "A=B" and
                // the width is 40.
                if (p < 0 || !int.TryParse(pair.Substring(p + 1), out width) || width <= 0)
                    continue;
                DataGridViewColumn c = FindColumnByKey(grid, pair.Substring(0, p));
                if (c != null)
                    c.Width = width;
            }
        }

        public static void StyleGingerGridDefault(DataGridView grid)
        {
            // Users cannot add, delete or resize rows, and header height follows the header text.
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.BackgroundColor = SystemColors.Window;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        }

        public static void StyleGridDefault(VirtualDataGridView grid)
        {
            StyleGingerGridDefault(grid);
        }
    }
}
