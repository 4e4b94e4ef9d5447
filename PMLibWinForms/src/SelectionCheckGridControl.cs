/*
 * Virtual-mode grid that lists the lexemes of one offer row, each paired with a matching entry
 * from a word collection. The user can toggle an entry's state or ask to edit it. SetCompared
 * rebuilds the columns and fills lst. The grid then pulls cell values through CellValueNeeded and
 * button text through CellFormatting, both indexing lst by row. Clicks on the state or edit column
 * become SaveWordInfo or EditWordInfo events carrying the row's own WordInfo; subscribers do the
 * saving and editing.
 */
using RaltaTec;
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace PMLibWinForms
{
    /// <summary>
    /// Компонент формы выбора номенклатуры
    /// </summary>
    public class SelectionCheckGridControl : DataGridView
    {
        private IOfferService _service;

        private DataGridViewImageColumn _columnState;
        private DataGridViewTextBoxColumn _columnInputWordInfo;
        private DataGridViewTextBoxColumn _columnExistWordInfo;
        private DataGridViewButtonColumn _columnEditRule;

        /// <summary>
        /// Сброс вывода всех колонок для обновления
        /// </summary>
        private void ResetColumns()
        {
            // Columns are recreated on every SetCompared and the fields re-pointed, so the
            // handlers compare against the current instances: state image, two read-only text
            // columns, edit button.
            this.Columns.Clear();

            //состояние
            _columnState = new DataGridViewImageColumn();
            _columnState.Width = 25;
            _columnState.Resizable = DataGridViewTriState.False;
            _columnState.ReadOnly = true;
            this.Columns.Add(_columnState);

            //входящее слово
            _columnInputWordInfo = new DataGridViewTextBoxColumn();
            _columnInputWordInfo.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            _columnInputWordInfo.ReadOnly = true;

            this.Columns.Add(_columnInputWordInfo);

            //слово в наименовании
            _columnExistWordInfo = new DataGridViewTextBoxColumn();
            _columnExistWordInfo.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _columnExistWordInfo.ReadOnly = true;

            this.Columns.Add(_columnExistWordInfo);

            //кнопка редактирования
            _columnEditRule = new DataGridViewButtonColumn();
            _columnEditRule.Width = 25;
            _columnEditRule.Resizable = DataGridViewTriState.False;
            this.Columns.Add(_columnEditRule);
        }

        /// <summary>
        /// События редактирования правила
        /// </summary>
        public event EventHandler<WordInfoEventArgs> EditWordInfo;
        /// <summary>
        /// События сохранения правила правила
        /// </summary>
        public event EventHandler<WordInfoEventArgs> SaveWordInfo;

        /// <summary>
        /// Конструктор
        /// </summary>
        public SelectionCheckGridControl()
        {
            // In virtual mode the grid stores no values; each cell is requested through
            // CellValueNeeded and the row count comes from RowCount.
            this.VirtualMode = true;

            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.AllowUserToResizeRows = false;
            this.AllowUserToOrderColumns = false;
            this.AllowUserToOrderColumns = false;

            this.RowHeadersVisible = false;
            this.ColumnHeadersVisible = false;
            this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.BackgroundColor = System.Drawing.SystemColors.Window;

            this.CellValueNeeded += new DataGridViewCellValueEventHandler(SelectionCheckGridControl_CellValueNeeded);
            this.CellContentClick += new DataGridViewCellEventHandler(SelectionCheckGridControl_CellContentClick);
            this.CellFormatting += new DataGridViewCellFormattingEventHandler(SelectionCheckGridControl_CellFormatting);
        }

        /// <summary>
        /// Формартирование получения кода из словаря
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SelectionCheckGridControl_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The edit button reads "+" when the row's lexeme has SynonimID 0 and "..." otherwise.
            if (this._columnEditRule.Equals(GetColumn(e.ColumnIndex)))
            {
                if (lst[e.RowIndex].Key.SynonimID == 0)
                {
                    e.Value = "+";
                }
                else
                {
                    e.Value = "...";
                }
            }
        }

        /// <summary>
        /// One pair per lexeme, in lexeme order. Key is the WordInfo produced for the lexeme; Value
        /// is the matching collection entry, or null when the collection has none.
        /// </summary>
        List<KeyValuePair<WordInfo, WordInfo>> lst = new List<KeyValuePair<WordInfo, WordInfo>>();
        void SelectionCheckGridControl_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks arrive with RowIndex -1 and are ignored, as are rows past the end of
            // lst.
            if (e.RowIndex < 0 || e.RowIndex >= lst.Count) return;
            if (this._columnEditRule.Equals(GetColumn(e.ColumnIndex)))
            {
                if (this.EditWordInfo != null) this.EditWordInfo(this, new WordInfoEventArgs(lst[e.RowIndex].Key));
            }

            if (this._columnState.Equals(GetColumn(e.ColumnIndex)))
            {
                ChangeState(lst[e.RowIndex].Key);
            }
        }

        /// <summary>
        /// Возвращает колонку по ее индексу
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private DataGridViewColumn GetColumn(int index)
        {
            // Returns null for indexes outside the columns, such as -1 for the row header, so the
            // Equals checks in the handlers are false.
            if (index < 0 || index >= Columns.Count) return null;
            return Columns[index];
        }

        /// <summary>
        /// Изменяет состояние словарной записи
        /// </summary>
        /// <param name="info"></param>
        private void ChangeState(WordInfo info)
        {
            // Active and Excepted swap. Any other state is left unchanged, yet SaveWordInfo is
            // still raised with the entry.
            if (info.State == WordInfoState.Excepted)
            {
                info.State = WordInfoState.Active;
            }
            else
                if (info.State == WordInfoState.Active)
            {
                info.State = WordInfoState.Excepted;
            }

            if (this.SaveWordInfo != null) this.SaveWordInfo(this, new WordInfoEventArgs(info));
        }


        /// <summary>
        /// The second column (_columnInputWordInfo) shows the matched collection entry's word, or
        /// nothing when there is none. The fill column (_columnExistWordInfo) shows the lexeme's
        /// own word.
        /// </summary>
        void SelectionCheckGridControl_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= lst.Count) return;
            if (this._columnState.Equals(GetColumn(e.ColumnIndex)))
            {
                // A yellow star marks Active, a grey star Excepted, and any other state shows no
                // image.
                if (lst[e.RowIndex].Key.State == WordInfoState.Active)
                {
                    e.Value = Properties.Resources.star_yellow;
                }
                else if (lst[e.RowIndex].Key.State == WordInfoState.Excepted)
                {
                    e.Value = Properties.Resources.star_grey;
                }
                else
                {
                    e.Value = null;
                }
            }

            if (this._columnExistWordInfo.Equals(GetColumn(e.ColumnIndex)))
            {
                e.Value = lst[e.RowIndex].Key.InputWord;
            }

            if (this._columnInputWordInfo.Equals(GetColumn(e.ColumnIndex)))
            {
                if (lst[e.RowIndex].Value == null)
                {
                    e.Value = string.Empty;
                }
                else
                {
                    e.Value = lst[e.RowIndex].Value.InputWord;

                }
            }
        }

        /// <summary>
        /// Устанавливает данные по сравнению
        /// </summary>
        /// <param name="selectCollection"></param>
        /// <param name="row"></param>
        public void SetCompared(WordInfoCollection selectCollection, IOfferRow row)
        {
            // Columns are rebuilt and RowCount set to 0 before lst is cleared, so the grid drops
            // its old rows before the list they index is emptied.
            ResetColumns();

            //Сброс количества последних
            this.RowCount = 0;
            lst.Clear();

            // For example, lexemes "red" and "apple" with only "apple" in selectCollection give
            // two rows, the first with an empty match column.
            string[] lexems = row.GetLexems(true);
            // The service comes from the row's document, and so does its Engine, which turns each
            // lexeme into a WordInfo.
            _service = row.Document.Service;

            for (int i = 0; i < lexems.Length; i++)
            {
                WordInfo winfo = _service.Engine.ProduceWordInfo(lexems[i]);
                if (selectCollection.Exists(winfo.InputWord))
                {
                    lst.Add(new KeyValuePair<WordInfo, WordInfo>(winfo, selectCollection.GetInfo(winfo.InputWord)));
                }
                else
                {
                    lst.Add(new KeyValuePair<WordInfo, WordInfo>(winfo, null));
                }

            }

            // Setting RowCount last makes the grid request values for the new rows.
            this.RowCount = lst.Count;
        }
    }
}
