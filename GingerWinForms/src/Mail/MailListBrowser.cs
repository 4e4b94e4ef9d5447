/*
 * Lists, newest first, the message headers that a mail service returns for one account and folder
 * since DateAfter, in a read-only virtual-mode grid. LoadData fetches the headers, resolves each
 * sender to a partner through the service's address book and sets the row count; CellValueNeeded
 * then reads each cell from the loaded collection by column identity. Clicks in the attachments
 * and partner columns are not handled here but raised as events that carry the message. SetSeen
 * marks a message as processed so that formatting greys it out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Mail;

namespace GingerWinForms.Mail
{
    /// <summary>
    /// Сообщения аккаунта после даты DateAfter: отправитель, контрагент отправителя, тема, вложения.
    /// Кнопки колонки контрагента и вложений вызывают события для обработки владельцем.
    /// </summary>
    public class MailListBrowser : UserControl, IVisualGingerElement
    {
        /// <summary>
        /// Starts empty so the grid handlers can index it before the first LoadData; LoadData
        /// replaces the instance.
        /// </summary>
        private MailMessageInfoCollection _list = new MailMessageInfoCollection();
        private readonly ToolStrip _toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
        private readonly DataGridViewTextBoxColumn _colDate = new DataGridViewTextBoxColumn() { HeaderText = "Дата", Width = 110 };
        private readonly DataGridViewTextBoxColumn _colFrom = new DataGridViewTextBoxColumn() { HeaderText = "Отправитель", Width = 200 };
        private readonly DataGridViewTextBoxColumn _colSubject = new DataGridViewTextBoxColumn() { HeaderText = "Тема", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
        private readonly DataGridViewButtonColumn _colAttachments = new DataGridViewButtonColumn() { HeaderText = "Вложения", Width = 70 };

        protected DataGridView dataGridView1 = new DataGridView() { Dock = DockStyle.Fill, VirtualMode = true, ReadOnly = true, RowHeadersVisible = false };
        protected DataGridViewLableEntityActionButtonsColumn PartnerColumn = new DataGridViewLableEntityActionButtonsColumn() { HeaderText = "Контрагент", Width = 200, AllowDismiss = true };

        public event EventHandler<MailMessageInfoEventArgs> AttachmentDownload;
        public event EventHandler<MailMessageInfoEventArgs> PartnerRequied;
        public event EventHandler<MailMessageInfoEventArgs> PartnerNewRequied;
        public event EventHandler<MailMessageInfoEventArgs> PartnerDismissRequied;

        public MailListBrowser()
        {
            dataGridView1.Columns.AddRange(new DataGridViewColumn[] { _colDate, _colFrom, PartnerColumn, _colSubject, _colAttachments });
            GridUtils.StyleGingerGridDefault(dataGridView1);
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.CellValueNeeded += DataGridView1_CellValueNeeded;
            dataGridView1.CellContentClick += DataGridView1_CellContentClick;
            // Rows of downloaded messages are drawn in grey text; the range check skips header
            // cells and any row beyond the loaded list.
            dataGridView1.CellFormatting += (s, e) => { if (e.RowIndex >= 0 && e.RowIndex < _list.Count && _list[e.RowIndex].Downloaded) e.CellStyle.ForeColor = SystemColors.GrayText; };
            _toolStrip.Items.Add("Обновить", null, (s, e) => LoadData());
            Controls.Add(dataGridView1);
            Controls.Add(_toolStrip);
        }

        public MailAccount Account { get; set; }

        public MailService Service { get; set; }

        public DateTime DateAfter { get; set; }

        public string Folder { get; set; }

        public bool Closeable
        {
            get { return true; }
        }

        public string Caption
        {
            // Gives the account name, plus " - folder" when a folder is set.
            get { return Account == null ? "Почта" : Account.ToString() + (string.IsNullOrEmpty(Folder) ? string.Empty : " - " + Folder); }
        }

        /// <summary>
        /// Читает заголовки сообщений и находит контрагентов по адресам отправителей
        /// </summary>
        public void LoadData()
        {
            // Account and Service must be set before loading; the refresh button calls this again
            // with the same settings.
            _list = Service.LoadMessageHeadersCollectionSince(Account, DateAfter, Folder);
            // The address book is resolved once through PartnerServiceID and kept on the service,
            // so later loads reuse it.
            if (Service.AdressBook == null)
                Service.AdressBook = Service.AppManager.GetService(Service.PartnerServiceID) as IAdressBook;
            if (Service.AdressBook != null)
            {
                foreach (MailMessageInfo info in _list)
                {
                    // Messages without a sender address are skipped; the address is trimmed before
                    // lookup, and a null or DBNull result leaves PartnerID unchanged.
                    object partnerID = string.IsNullOrEmpty(info.FromAdress) ? null : Service.AdressBook.GetPartnerIDByEMail(info.FromAdress.Trim());
                    if (!ValueUtils.IsNullOrDBNull(partnerID))
                        info.PartnerID = Convert.ToInt32(partnerID);
                }
            }
            _list.SortByDateDesc();
            // The row count follows the sorted list, so row index i reads the i-th newest message.
            dataGridView1.RowCount = _list.Count;
            dataGridView1.Invalidate();
        }

        public void AddToolStripButton(ToolStripButton button)
        {
            _toolStrip.Items.Add(button);
        }

        public bool IsSubjectColumn(int columnIndex)
        {
            // Negative indices, such as -1 for the row-header column, return false instead of
            // indexing Columns.
            return columnIndex >= 0 && dataGridView1.Columns[columnIndex].Equals(_colSubject);
        }

        /// <summary>
        /// Отмечает сообщение обработанным (в хранилище сервиса и в списке)
        /// </summary>
        public void SetSeen(MailMessageInfo info)
        {
            // Updates both the service's store by UID and the in-memory flag, so the grey
            // formatting applies without reloading.
            Service.SetMessageSeen(Account, info.UID);
            info.Downloaded = true;
            dataGridView1.Invalidate();
        }

        public void Release()
        {
        }

        private void DataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _list.Count)
                return;
            MailMessageInfo info = _list[e.RowIndex];
            DataGridViewColumn c = dataGridView1.Columns[e.ColumnIndex];
            // Columns are matched by instance rather than by index, so their order in the grid can
            // change without breaking the mapping; a PartnerID of 0 means no partner and gives an
            // empty cell.
            if (c.Equals(_colDate))
                e.Value = info.Date;
            else if (c.Equals(_colFrom))
                e.Value = info.FromFormatted;
            else if (c.Equals(PartnerColumn))
                e.Value = info.PartnerID == 0 || Service.AdressBook == null ? null : Service.AdressBook.GetPartnerNameByID(info.PartnerID);
            else if (c.Equals(_colSubject))
                e.Value = info.Subject;
            else if (c.Equals(_colAttachments))
                e.Value = info.AttachmentsCount;
        }

        private void DataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _list.Count)
                return;
            MailMessageInfoEventArgs args = new MailMessageInfoEventArgs(_list[e.RowIndex]);
            DataGridViewColumn c = dataGridView1.Columns[e.ColumnIndex];
            // The attachments button raises AttachmentDownload; the partner column is handled
            // separately below.
            if (c.Equals(_colAttachments))
                AttachmentDownload?.Invoke(this, args);
            else if (c.Equals(PartnerColumn))
            {
                DataGridViewLableEntityActionButtonCell cell = (DataGridViewLableEntityActionButtonCell)dataGridView1[e.ColumnIndex, e.RowIndex];
                // The clicked cell's Action picks the event to raise (select, create or dismiss);
                // any other value raises nothing.
                if (cell.Action == EntityAction.select)
                    PartnerRequied?.Invoke(this, args);
                else if (cell.Action == EntityAction.create)
                    PartnerNewRequied?.Invoke(this, args);
                else if (cell.Action == EntityAction.dismiss)
                    PartnerDismissRequied?.Invoke(this, args);
            }
            // Redraws the row so that changes a handler made to the message, such as a new
            // PartnerID, appear at once.
            dataGridView1.InvalidateRow(e.RowIndex);
        }
    }
}
