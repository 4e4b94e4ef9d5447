/*
 * Shows offers from an OfferMailDetectList in a virtual-mode grid, one row per list entry, and
 * lets the user act on the mail matched to each offer. SetService must run first: it reads the
 * saved look-back period, loads the offers, adds the date picker and two extra buttons to the
 * toolbar, and sets the row count. The grid stores no data. CellValueNeeded, CellFormatting and
 * CellPainting read the list by row index on every redraw. CellContentClick sends button clicks to
 * dialogs that change one entry, then re-runs detection for that row and redraws it. Toolbar
 * actions reload the whole list, run updates for checked rows, or mail a request to partners whose
 * price lists are old.
 */
using System;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Mail;
using GingerWinForms;
using GingerWinForms.Mail;
using RaltaTec;
using System.Drawing;

namespace PMLibWinForms
{
    /// <summary>
    /// Объект - обработчик списка сообщений с прайс-листами.
    /// </summary>
    public class OfferMailDetectControl : UserControl, IVisualGingerElement
    {
        /// <summary>
        /// Name given to the ToolStripControlHost that wraps the start-date picker.
        /// FindDateTimePicker and GetSelectedBegin find the picker among the toolbar items by this
        /// name, so it has to stay unique on the toolbar.
        /// </summary>
        private static readonly string dateTimePickerName = "startDatePicker";
        /// <summary>
        /// Settings key for the look-back period in days, stored per OwnerID. SetService reads it,
        /// and the reload handler writes it back when the user reloads from an earlier date.
        /// </summary>
        private static readonly string defaultPeriodSetKey = "CheckMailPeriod";

        /// <summary>
        /// The columns are kept as fields so the handlers can identify a cell's column by comparing
        /// references, whatever order InitColumnGrid adds them in.
        /// </summary>
        private DataGridViewCheckBoxColumn _colSelect;
        private DataGridViewTextBoxColumn _colOfferPartner;
        private DataGridViewTextBoxColumn _colOfferDate;
        private DataGridViewButtonColumn _colMailCount;
        private DataGridViewTextBoxColumn _colMailSelectedDate;
        private DataGridViewTextBoxColumn _colMailSelectedFrom;
        private DataGridViewTextBoxColumn _colMailSelectedSubject;
        private DataGridViewTextBoxColumn _colMailSelectedFileName;
        private DataGridViewButtonColumn _colMailAttachmentCount;
        private DataGridViewTextBoxColumn _colMailAccountName;
        private DataGridViewButtonColumn _colMailPreview;
        private DataGridViewButtonColumn _colSetDetectRule;
        private DataGridViewButtonColumn _colLoadManual;
        private DataGridViewTextBoxColumn _colStatus;
        private DataGridViewButtonColumn _colOfferView;        

        /// <summary>
        /// Taken from the service in SetService. It is used to read and save the period setting and
        /// to send the price-list request, so it stays null until SetService has run with a
        /// non-null service.
        /// </summary>
        private GingerAppManager _appManagerSenderMail;
        /// <summary>
        /// The only source of row data. In virtual mode the grid row index is the index into this
        /// list, so RowCount has to be reset after anything changes the list's length.
        /// </summary>
        OfferMailDetectList _detectList = new OfferMailDetectList();
        /// <summary>
        /// Bold copy of the grid font, created once in the constructor. CellFormatting assigns it
        /// to checked rows.
        /// </summary>
        Font _selectedFont;

        private System.ComponentModel.IContainer components = null;
        private ToolStrip toolStrip1;
        private Panel pnlBottom;
        private Panel pnlBody;
        private VirtualDataGridView virtualDataGridView1;
        private ToolStripButton tsbRunUpdate;
        private ToolStripButton tsbSelectionTuning;

        /// <summary>
        /// Always true, so the host may close this control.
        /// </summary>
        public bool Closeable { get { return true; } }
        public string Caption { get { return PMLibWinForms.Properties.Resources.strCheckMailForUpdates; } }

        /// <summary>
        /// Adds the columns in this display order: checkbox, offer view button, partner, rule
        /// button, offer date, mail count button, mail date, sender, receiving account, subject,
        /// attachment name, attachment count button, preview button, manual load button and status.
        /// Only partner and offer date use programmatic sorting, and these are the two columns
        /// ColumnHeaderMouseClick handles.
        /// </summary>
        private void InitColumnGrid()
        {
            _colSelect = new DataGridViewCheckBoxColumn();
            _colSelect.Width = 25;
            _colSelect.HeaderText = string.Empty;
            _colSelect.Resizable = DataGridViewTriState.False;
            // Read-only, so the grid never edits the value itself. CellContentClick turns clicks
            // into ChangeSelected calls, and the displayed value always comes from the list.
            _colSelect.ReadOnly = true;
            _colSelect.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colSelect);

            _colOfferView = new DataGridViewButtonColumn();
            _colOfferView.Width = 25;
            _colOfferView.HeaderText = string.Empty;
            _colOfferView.Resizable = DataGridViewTriState.False;
            _colOfferView.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colOfferView);

            _colOfferPartner = new DataGridViewTextBoxColumn();
            _colOfferPartner.Width = 200;
            _colOfferPartner.HeaderText = PMLibWinForms.Properties.Resources.strPartner;
            _colOfferPartner.Resizable = DataGridViewTriState.True;
            _colOfferPartner.ReadOnly = true;
            _colOfferPartner.SortMode = DataGridViewColumnSortMode.Programmatic;
            virtualDataGridView1.Columns.Add(_colOfferPartner);                     

            _colSetDetectRule = new DataGridViewButtonColumn();
            _colSetDetectRule.Width = 25;
            _colSetDetectRule.HeaderText = string.Empty;
            _colSetDetectRule.Resizable = DataGridViewTriState.False;
            _colSetDetectRule.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colSetDetectRule);        
            

            _colOfferDate = new DataGridViewTextBoxColumn();
            _colOfferDate.Width = 175;
            // Both date columns use the current culture's full date-time pattern, so the text
            // follows the user's regional settings.
            _colOfferDate.DefaultCellStyle.Format = System.Globalization.DateTimeFormatInfo.CurrentInfo.FullDateTimePattern;
            _colOfferDate.HeaderText = PMLibWinForms.Properties.Resources.strOfferDate;
            _colOfferDate.Resizable = DataGridViewTriState.True;
            _colOfferDate.ReadOnly = true;
            _colOfferDate.SortMode = DataGridViewColumnSortMode.Programmatic;
            virtualDataGridView1.Columns.Add(_colOfferDate);            

            _colMailCount = new DataGridViewButtonColumn();
            _colMailCount.Width = 75;
            _colMailCount.Resizable = DataGridViewTriState.False;
            _colMailCount.HeaderText = PMLibWinForms.Properties.Resources.strMails;
            _colMailCount.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailCount);

            _colMailSelectedDate = new DataGridViewTextBoxColumn();
            _colMailSelectedDate.Width = 175;
            _colMailSelectedDate.DefaultCellStyle.Format = System.Globalization.DateTimeFormatInfo.CurrentInfo.FullDateTimePattern;
            _colMailSelectedDate.HeaderText = PMLibWinForms.Properties.Resources.strMailDate;
            _colMailSelectedDate.Resizable = DataGridViewTriState.True;
            _colMailSelectedDate.ReadOnly = true;
            _colMailSelectedDate.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailSelectedDate);

            _colMailSelectedFrom = new DataGridViewTextBoxColumn();
            _colMailSelectedFrom.Width = 150;
            _colMailSelectedFrom.HeaderText = PMLibWinForms.Properties.Resources.strMailSender;
            _colMailSelectedFrom.Resizable = DataGridViewTriState.True;
            _colMailSelectedFrom.ReadOnly = true;
            _colMailSelectedFrom.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailSelectedFrom);

            _colMailAccountName = new DataGridViewTextBoxColumn();
            _colMailAccountName.Width = 150;
            _colMailAccountName.HeaderText = PMLibWinForms.Properties.Resources.strMailAccountReciever;
            _colMailAccountName.Resizable = DataGridViewTriState.True;
            _colMailAccountName.ReadOnly = true;
            _colMailAccountName.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailAccountName);

            _colMailSelectedSubject = new DataGridViewTextBoxColumn();
            _colMailSelectedSubject.Width = 150;
            _colMailSelectedSubject.HeaderText = PMLibWinForms.Properties.Resources.strSubject;
            _colMailSelectedSubject.Resizable = DataGridViewTriState.True;
            _colMailSelectedSubject.ReadOnly = true;
            _colMailSelectedSubject.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailSelectedSubject);

            _colMailSelectedFileName = new DataGridViewTextBoxColumn();
            _colMailSelectedFileName.Width = 150;
            _colMailSelectedFileName.HeaderText = PMLibWinForms.Properties.Resources.strAttachmentForDownload;
            _colMailSelectedFileName.Resizable = DataGridViewTriState.True;
            _colMailSelectedFileName.ReadOnly = true;
            _colMailSelectedFileName.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailSelectedFileName);

            _colMailAttachmentCount = new DataGridViewButtonColumn();
            _colMailAttachmentCount.Width = 50;
            _colMailAttachmentCount.HeaderText = string.Empty;
            _colMailAttachmentCount.Resizable = DataGridViewTriState.False;
            _colMailAttachmentCount.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailAttachmentCount);

            _colMailPreview = new DataGridViewButtonColumn();
            _colMailPreview.Width = 25;
            _colMailPreview.HeaderText = string.Empty;
            _colMailPreview.Resizable = DataGridViewTriState.False;
            _colMailPreview.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colMailPreview);

            _colLoadManual = new DataGridViewButtonColumn();
            _colLoadManual.Width = 25;
            _colLoadManual.HeaderText = string.Empty;
            _colLoadManual.Resizable = DataGridViewTriState.False;
            _colLoadManual.SortMode = DataGridViewColumnSortMode.NotSortable;
            virtualDataGridView1.Columns.Add(_colLoadManual);

            _colStatus = new DataGridViewTextBoxColumn();
            _colStatus.Width = 150;
            _colStatus.HeaderText = "Статус";
            _colStatus.Resizable = DataGridViewTriState.True;
            _colStatus.ReadOnly = true;
            _colStatus.SortMode = DataGridViewColumnSortMode.NotSortable;
            // The status column sizes itself to its longest cell text. That text is each row's
            // selected-message comment.
            _colStatus.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            virtualDataGridView1.Columns.Add(_colStatus);
        }

        /// <summary>
        /// Tells the virtual grid how many rows to request through CellValueNeeded. Call this after
        /// every load or reload of the list.
        /// </summary>
        private void ResetGridRows()
        {
            virtualDataGridView1.RowCount = _detectList.Count;            
        }

        /// <summary>
        /// The order matters. InitializeComponent must create the grid before its default back
        /// color is copied and the bold font is derived from its font, and the columns are added
        /// only after that. The handlers for the list's two warning events are attached here so the
        /// list can raise them during later selection or update calls.
        /// </summary>
        public OfferMailDetectControl()
        {
            InitializeComponent();
            // ColorDefault starts as the grid's own back color, so rows without available mail
            // look unchanged. CellFormatting picks one of the four colors per row.
            this.ColorDefault = virtualDataGridView1.DefaultCellStyle.BackColor;
            this.ColorMailDetect = System.Drawing.Color.LightYellow;
            this.ColorOfferDetect = System.Drawing.Color.LightPink;
            this.ColorReadyToPost = System.Drawing.Color.LightGreen;
            this.BoldIfSelected = true;
            _selectedFont = new Font(virtualDataGridView1.Font, FontStyle.Bold);
            InitColumnGrid();
            _detectList.NotReadyForSelect += DetectList_NotReadyForSelect;
            _detectList.NotReadyForAutoDwnload += DetectList_NotReadyForAutoDwnload;
            GridUtils.StyleGridDefault(virtualDataGridView1);
        }

        /// <summary>
        /// Row colors read by CellFormatting. They can be set after construction, and new values
        /// apply on the next formatting pass.
        /// </summary>
        public Color ColorDefault { get; set; }

        public Color ColorMailDetect { get; set; }

        public Color ColorOfferDetect { get; set; }

        public Color ColorReadyToPost { get; set; }

        public bool BoldIfSelected { get; set; }

        /// <summary>
        /// Config id of the service passed to SetService. It is the owner key for reading and
        /// saving the period setting.
        /// </summary>
        public int OwnerID { get; private set; }
        
        /// <summary>
        /// Raised by the list. Shows a warning whose caption is the service's display name, so the
        /// list's Service must already be set.
        /// </summary>
        void DetectList_NotReadyForAutoDwnload(object sender, EventArgs e)
        {
            MessageBox.Show(Properties.Resources.strNoMarkupExists,
            _detectList.Service.GetDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        

        /// <summary>
        /// Raised by the list when it reports it is not ready for selection. Shows a warning with
        /// the service's display name as caption.
        /// </summary>
        void DetectList_NotReadyForSelect(object sender, EventArgs e)
        {
            MessageBox.Show(Properties.Resources.strNotReadyForUpdate,
                _detectList.Service.GetDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Returns at once on a null service, leaving the grid and OwnerID as they were. Otherwise
        /// it reads the saved period with a default of 3 days and passes it to LoadOffers with a
        /// null account. The start date LoadOffers returns goes to the date picker. For example,
        /// with nothing saved yet, daysFromNow is 3.
        /// </summary>
        public void SetService(IOfferService service)
        {
            if (service == null)
            {
                return;
            }
            OwnerID = service.ConfigID;
            this._appManagerSenderMail = service.AppManager;
            int daysFromNow = _appManagerSenderMail.Settings.ReadIntegerProperty(OwnerID, defaultPeriodSetKey, 3);
            DateTime begin = _detectList.LoadOffers(service, daysFromNow, null);
            // The picker is created only on the first call. Later calls keep the existing picker
            // and its value, because SetDateTimePicker returns early once it finds one.
            SetDateTimePicker(begin);
            ResetGridRows();         
        }

        /// <summary>
        /// Works like the overload above, with two differences: it passes the given account to
        /// LoadOffers, and it falls back to 10 days when no period is saved.
        /// </summary>
        public void SetService(IOfferService service, MailAccount checkAccount)
        {
            if (service == null)
            {
                return;
            }
            OwnerID = service.ConfigID;
            this._appManagerSenderMail = service.AppManager;
            int daysFromNow = _appManagerSenderMail.Settings.ReadIntegerProperty(OwnerID, defaultPeriodSetKey, 10);
            DateTime begin = _detectList.LoadOffers(service, daysFromNow, checkAccount);
            SetDateTimePicker(begin);
            ResetGridRows();
        }

        /// <summary>
        /// Supplies each visible cell's value on demand in virtual mode. The bounds check ignores
        /// requests for rows the list does not have. The button columns not listed here (offer
        /// view, rule, attachment count, preview, manual load) get no value because CellPainting
        /// draws them.
        /// </summary>
        private void virtualDataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _detectList.Count)
            {
                return;
            }

            DataGridViewColumn column = virtualDataGridView1.Columns[e.ColumnIndex];

            if (column.Equals(_colSelect))
            {
                e.Value = _detectList.GetSelected(e.RowIndex);
            }
            else if (column.Equals(_colOfferPartner))
            {
                e.Value = _detectList.GetPartnerName(e.RowIndex);
            }
            else if (column.Equals(_colOfferDate))
            {
                e.Value = _detectList.GetOfferDate(e.RowIndex);
            }
            else if (column.Equals(_colMailCount))
            {
                // A text the list builds from the available and validated message counts. Clicking
                // the cell opens the mail picker.
                e.Value = _detectList.GetAvailableAndValidatedMailCountString(e.RowIndex);
            }
            else if (column.Equals(_colMailSelectedDate))
            {
                e.Value = _detectList.GetSelectedMessageDate(e.RowIndex);
            }
            else if (column.Equals(_colMailSelectedSubject))
            {
                e.Value = _detectList.GetSelectedMesssageSubject(e.RowIndex);
            }
            else if (column.Equals(_colMailSelectedFileName))
            {
                e.Value = _detectList.GetSelectedMessageAttachmentFileName(e.RowIndex);
            }
            else if (column.Equals(_colMailAccountName))
            {
                e.Value = _detectList.GetSelectedMessageMailAccountName(e.RowIndex);
            }
            else if (column.Equals(_colMailSelectedFrom))
            {
                e.Value = _detectList.GetSelectedMessageSender(e.RowIndex);
            }
            else if (column.Equals(_colStatus))
            {
                e.Value = _detectList.GetSelectedMessageComment(e.RowIndex);
            }            
        }

        /// <summary>
        /// Handles clicks on the checkbox and button cells; clicks on text columns do nothing. Each
        /// branch that changes an entry calls InvalidateRow, so the grid fetches, formats and
        /// paints just that row again.
        /// </summary>
        private void virtualDataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _detectList.Count)
            {
                return;
            }

            DataGridViewColumn column = virtualDataGridView1.Columns[e.ColumnIndex];

            if (column.Equals(_colSelect))
            {
                // Toggles the row's checked state inside the list. The checkbox column is
                // read-only, so this is the only way its value changes.
                _detectList.ChangeSelected(e.RowIndex);
                virtualDataGridView1.InvalidateRow(e.RowIndex);
            }
            else if (column.Equals(_colMailAttachmentCount))
            {
                // The file chooser opens only when the selected message has more than one export
                // file name. With one or none there is nothing to choose, and the click does
                // nothing. This matches CellPainting, which draws the button only when the
                // attachment count is above one.
                if (_detectList[e.RowIndex].SelectedMessage != null && _detectList[e.RowIndex].SelectedMessage.FiledNameToExportList.Count > 1)
                {
                    string selected;
                    if (InputUtils.SelectString(_detectList[e.RowIndex].SelectedMessage.FiledNameToExportList.ToArray(),
                        "Выберите файл", "Выберите в списке файл - источник предложения", out selected))
                    {
                        _detectList[e.RowIndex].SelectedFileName = selected;
                        virtualDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }               
            }
            else if (column.Equals(_colMailCount))
            {
                // When no messages are matched to this offer, the picker lists every message held
                // by the list so the user can assign one by hand. Otherwise it lists only this
                // row's available messages. The two boolean arguments to SelectMail are swapped
                // between the two cases.
                if (_detectList[e.RowIndex].AvailableMessages.Count == 0)
                {
                    MailMessageInfo selected;
                    if (MailUtils.SelectMail(_detectList.Messages, out selected, true, false))
                    {
                        _detectList[e.RowIndex].SetSelectedMessage(selected);
                        virtualDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
                else
                {
                    MailMessageInfo selected;
                    if (MailUtils.SelectMail(_detectList[e.RowIndex].AvailableMessages, out selected, false, true))
                    {
                        _detectList[e.RowIndex].SetSelectedMessage(selected);
                        virtualDataGridView1.InvalidateRow(e.RowIndex);
                    }
                }
            }
            else if (column.Equals(_colSetDetectRule))
            {
                // When the rule dialog is confirmed, the row is detected again so the new
                // templates apply at once.
                if (EditDetectorRule(_detectList[e.RowIndex]))
                {
                    _detectList.Detect(e.RowIndex);
                    virtualDataGridView1.InvalidateRow(e.RowIndex);
                }
            }
            else if (column.Equals(_colLoadManual))
            {
                // The document is updated from the selected message, then the row is parsed again
                // and redrawn.
                if (LoadDocumentManual(_detectList[e.RowIndex]))
                {
                    //перепарсим
                    _detectList.Detect(e.RowIndex);
                    virtualDataGridView1.InvalidateRow(e.RowIndex);
                }
            }
            else if (column.Equals(_colMailPreview))
            {
                // Does nothing when the row has no selected message, because ShowMailMessageInfo
                // returns on null.
                ShowMailMessageInfo(_detectList[e.RowIndex].SelectedMessage);
            }
            else if (column.Equals(_colOfferView))
            {
                _detectList.Service.VisualManager.ShowOfferDocument(_detectList[e.RowIndex].Document);
            }
        }

        /// <summary>
        /// Shows one message in a new form opened with Show, so the grid stays usable while it is
        /// open. The control keeps no reference to the form.
        /// </summary>
        private void ShowMailMessageInfo(MailMessageInfo info)
        {
            if (info == null)
            {
                return;
            }
            // ReadMessageFull is called on the same info object before it is handed to the viewer
            // control.
            _detectList.Service.MailService.ReadMessageFull(info);
            Form form = new Form();
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Text = "Сообщение";
            form.Height = 640;
            form.Width = 480;
            MailMessageInfoViewControl control = new MailMessageInfoViewControl(); 
            control.Service = _detectList.Service.MailService;            
            control.MailInfo = info;
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
        }

        /// <summary>
        /// Opens the rule dialog for one detector and returns true only when the user confirms with
        /// OK. If the detector has a custom rule, the dialog shows its templates. Otherwise, if a
        /// message is selected, it gets simple masks built from that message's subject and export
        /// file name. On OK an empty form stores empty settings. A filled form copies every field
        /// into the detector and stores the detector's serialized string on the document. In both
        /// cases the document then resets the detector.
        /// </summary>
        private bool EditDetectorRule(OfferMailDetector detector)
        {
            bool result = false;
            IOfferDocument offerDocument = detector.Document;
            FormEditOfferMailDetector form = new FormEditOfferMailDetector();
            form.EMail = detector.MailAdress;            
            if (detector.HaveCustomDetector())
            {
                form.SubjectTemplate = detector.SubjectTemplate;
                form.AttachmentTemplate = detector.AttachmentTemplate;
                form.SubjectIgnoreTemplate = detector.SubjectIgnoreTemplate;
                form.AttachmentIgnoreTemplate = detector.AttachmentIgnoreTemplate;
            }
            else if (detector.SelectedMessage != null)
            {
                form.SubjectTemplate = TextUtils.GetSimpleMask(detector.SelectedMessage.Subject);
                form.AttachmentTemplate = TextUtils.GetSimpleMask(detector.SelectedMessage.FileNameToExport);
            }
            if (form.ShowDialog() == DialogResult.OK)
            {
                //понять что не надо сохранять- выкинуть пустые настройки
                if (form.IsEmpty())
                {
                    // An empty form stores an empty settings string and does not touch the
                    // detector's fields before ResetDetector runs.
                    offerDocument.UpdateMailDetectSettings(string.Empty);
                }
                else
                {
                    detector.MailAdress = form.EMail;
                    detector.SubjectTemplate = form.SubjectTemplate;
                    detector.AttachmentTemplate = form.AttachmentTemplate;
                    detector.SubjectIgnoreTemplate = form.SubjectIgnoreTemplate;
                    detector.AttachmentIgnoreTemplate = form.AttachmentIgnoreTemplate;
                    offerDocument.UpdateMailDetectSettings(detector.GetSerializeString());
                }
                offerDocument.ResetDetector(detector);
                result = true;
            }
            // Disposed explicitly, because a form shown with ShowDialog is not disposed when it
            // closes.
            form.Dispose();
            return result;
        }

        /// <summary>
        /// Returns false and changes nothing when no message is selected. Otherwise it updates the
        /// document from the selected message and the chosen attachment file name, passing false as
        /// the last argument. It then re-runs detection at the detector's own index in the list.
        /// </summary>
        private bool LoadDocumentManual(OfferMailDetector detector)
        {
            if (detector.SelectedMessage == null)
                return false;

            IOfferDocument doc = detector.Document;
            doc.Service.UpdateDocumentFromMailInfo(detector.SelectedMessage, doc, detector.SelectedFileName, false);
            _detectList.Detect(_detectList.IndexOf(detector));
            return true;
        }      

        /// <summary>
        /// Scans the toolbar for the host added by SetDateTimePicker. It returns null until that
        /// method has run, so callers that use the result directly need SetService to have run
        /// first.
        /// </summary>
        private DateTimePicker FindDateTimePicker()
        {
            for (int i = 0; i < toolStrip1.Items.Count; i++)
            {
                if (toolStrip1.Items[i].Name.Equals(dateTimePickerName))
                {
                    return (toolStrip1.Items[i] as ToolStripControlHost).Control as DateTimePicker;
                }
            }
            return null;
        }

       
        /// <summary>
        /// Adds the date controls and two extra buttons only once; the early return keeps the
        /// existing controls and value on repeated calls. Every item is inserted at index 0, so the
        /// final order from the left is: label, date picker, reload button, send-requests button,
        /// then the designer's tuning and run buttons.
        /// </summary>
        private void SetDateTimePicker(DateTime value)
        {
            if (FindDateTimePicker() != null)
            {
                return;
            }

            ToolStripButton btnSendQueries = new ToolStripButton(PMLibWinForms.Properties.Resources.mail_out);
            btnSendQueries.Text = "Запрос прайсов";
            btnSendQueries.ToolTipText = "Отправить запрос свежих прайсов";
            btnSendQueries.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip1.Items.Insert(0, btnSendQueries);

            ToolStripButton btnReload = new ToolStripButton(PMLibWinForms.Properties.Resources.refresh);
            btnReload.Text = "Обновить";
            btnReload.ToolTipText = "Загрузить сообщения с выбранной даты";
            btnReload.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStrip1.Items.Insert(0, btnReload);

            DateTimePicker dateTimePickerBegin = new DateTimePicker();
            ToolStripControlHost tscDateTimePickerBegin = new ToolStripControlHost(dateTimePickerBegin, dateTimePickerName);
            toolStrip1.Items.Insert(0, tscDateTimePickerBegin);
            // The start date returned by LoadOffers becomes the picker's initial value.
            dateTimePickerBegin.Value = value;
            ToolStripLabel lblDatePickerBegin = new ToolStripLabel("Проверка с ");
            toolStrip1.Items.Insert(0, lblDatePickerBegin);

            // Reload runs Picker_ValueChanged through the button's Click event, not the picker's
            // ValueChanged event, so changing the date alone reloads nothing.
            btnReload.Click += Picker_ValueChanged;
            btnSendQueries.Click += BtnSendOfferQueries_Click;
        }

        /// <summary>
        /// запрос актуальных прайсов 
        /// </summary>
        private void BtnSendOfferQueries_Click(object sender, EventArgs e)
        {
            // Adds one recipient per offer that has no validated messages, a non-empty mail
            // address, and a document date earlier than the picker value. Example: with the picker
            // set ten days back, an offer whose document is fifteen days old qualifies, but one
            // that is five days old does not.
            System.Collections.Generic.List<MailAdressItem> adrList = new System.Collections.Generic.List<MailAdressItem>();
            DateTime dt1 = this.FindDateTimePicker().Value;
            for (int i = 0; i < _detectList.Count; i++)
            {
                if (_detectList[i].ValidatedMessages.Count == 0)
                {
                    string addr = _detectList[i].MailAdress;
                    if (!string.IsNullOrEmpty(addr))
                    {
                        if (_detectList[i].Document.DocumentDate < dt1)
                        {
                            adrList.Add(new MailAdressItem(addr, _detectList[i].Document.PartnerName));
                        }
                    }
                }
            }

            // When no offer qualifies, a message box says so and no mail is sent. Otherwise the
            // app manager sends one mail to all collected addresses, with a fixed subject, an
            // empty body and no attachments.
            if (adrList.Count == 0)
            {
                MessageBox.Show("Нет старых прайс-листов или отсутствуют адреса");
                return;
            }
            else
            {
                //отсылка запроса
                _appManagerSenderMail.SendMail(adrList.ToArray(), "Запрос прайс-листа", string.Empty, new string[0]);
            }
        }

        /// <summary>
        /// Returns the picker's value, time of day included, or ten days before today when the
        /// picker has not been added yet.
        /// </summary>
        private DateTime GetSelectedBegin()
        {
            for (int i = 0; i < toolStrip1.Items.Count; i++)
            {
                if (toolStrip1.Items[i].Name.Equals(dateTimePickerName))
                {
                    return ((toolStrip1.Items[i] as ToolStripControlHost).Control as DateTimePicker).Value;
                }
            }
            return DateTime.Today.AddDays(-10);
        }

        /// <summary>
        /// Runs when the reload button is clicked. RowCount is set to 0 before the list reloads, so
        /// the grid stops requesting rows that may no longer exist, and is set from the new count
        /// afterwards. The cursor is restored in finally even if loading throws.
        /// </summary>
        private void Picker_ValueChanged(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                virtualDataGridView1.RowCount = 0;
                // Only the date part is used, so the picker's time of day affects neither the
                // reload nor the saved period.
                DateTime value = this.FindDateTimePicker().Value.Date;
                _detectList.ReloadOffers(this.FindDateTimePicker().Value.Date);
                ResetGridRows();
                // The period is saved only for a start date before today and only when the
                // computed day count is positive. Choosing today or a later date leaves the stored
                // value alone. For example, if GetDaysFromNow returns 5, then 5 is saved, and the
                // next SetService reads that period for the same OwnerID.
                if (value < DateTime.Now.Date)
                {
                    int daysFromNow = DateTimeUtils.GetDaysFromNow(value);
                    if (daysFromNow > 0)
                    {
                        _appManagerSenderMail.Settings.SaveIntegerProperty(OwnerID, defaultPeriodSetKey, daysFromNow);
                    }
                }

            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Empties the detection list that every grid handler reads by index.
        /// </summary>
        public void Release()
        {
            _detectList.Clear();
        }

        /// <summary>
        /// Draws the button cells by hand from each row's state. Cells outside the list and the
        /// row-header column, index -1, are skipped. Columns not matched here are painted by the
        /// grid as usual.
        /// </summary>
        private void virtualDataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _detectList.Count)
            {
                return;
            }
            if (e.ColumnIndex < 0)
            {
                return;
            }

            // The attachment button shows the export image and the attachment count only when the
            // selected message has more than one attachment. Otherwise the cell is drawn empty.
            // This mirrors the click handler, which opens the chooser only for multiple file
            // names.
            if (virtualDataGridView1.Columns[e.ColumnIndex].Equals(_colMailAttachmentCount))
            {
                if (_detectList[e.RowIndex].SelectedMessage == null)
                {
                    GraphicUtils.DrawEmptyCell(virtualDataGridView1, e);
                }
                else if (_detectList[e.RowIndex].SelectedMessage.AttachmentsCount > 1)
                {
                    GraphicUtils.DrawImageAndTextOnButtonCell(virtualDataGridView1, PMLibWinForms.Properties.Resources.export2,
                    _detectList[e.RowIndex].SelectedMessage.AttachmentsCount.ToString(),
                    e);
                }
                else
                {
                    GraphicUtils.DrawEmptyCell(virtualDataGridView1, e);
                }
                
            }
            else if (virtualDataGridView1.Columns[e.ColumnIndex].Equals(_colSetDetectRule))
            {                
                // Shows the gear-preferences icon when the detector already has a custom rule and
                // the gear-add icon when it has none, so the user can see whether a click will
                // edit a rule or create one.
                if (_detectList[e.RowIndex].HaveCustomDetector())
                {
                    GraphicUtils.DrawImageOnButtonCell(virtualDataGridView1, Properties.Resources.gear_preferences, e);
                }
                else
                {
                    GraphicUtils.DrawImageOnButtonCell(virtualDataGridView1, Properties.Resources.gear_add, e);
                }                
            }
            else if (virtualDataGridView1.Columns[e.ColumnIndex].Equals(_colLoadManual))
            {
                // The manual load and preview buttons show an icon only when a message is
                // selected. This matches their click handlers, which do nothing without one.
                if (_detectList[e.RowIndex].SelectedMessage == null)
                {
                    GraphicUtils.DrawEmptyCell(virtualDataGridView1, e);
                }
                else
                {
                    GraphicUtils.DrawImageOnButtonCell(virtualDataGridView1, Properties.Resources.document_add, e);
                }                
            }
            else if (virtualDataGridView1.Columns[e.ColumnIndex].Equals(_colMailPreview))
            {
                if (_detectList[e.RowIndex].SelectedMessage == null)
                {
                    GraphicUtils.DrawEmptyCell(virtualDataGridView1, e);
                }
                else
                {
                    GraphicUtils.DrawImageOnButtonCell(virtualDataGridView1, Properties.Resources.mail_view, e);
                }

            }
            else if (virtualDataGridView1.Columns[e.ColumnIndex].Equals(_colOfferView))
            {
                // The offer view button always shows the document icon, whatever the row's state.
                GraphicUtils.DrawImageOnButtonCell(virtualDataGridView1, Properties.Resources.document, e);
            }
        }

        /// <summary>
        /// Asks for confirmation, then runs the update for checked rows through the list, reloads
        /// the offers from the picker's start date and redraws the grid. A warning popup appears
        /// only when the returned failure count is above zero; for example, 2 puts the number 2 in
        /// the text. An exception is reported through the app manager, and the cursor is restored
        /// in finally.
        /// </summary>
        private void tsbRunUpdate_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Запусть обновление?", "Подтвердите",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {

                // Declared before the try block so the catch block can still use it to report the
                // error.
                GingerAppManager appManager = this._detectList.Service.AppManager;
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    int failures = _detectList.RunSelectedUpdate();
                    // This reload uses GetSelectedBegin, which keeps the picker's time of day. The
                    // reload button passes only the date part.
                    _detectList.ReloadOffers(GetSelectedBegin());
                    ResetGridRows();
                    virtualDataGridView1.Invalidate();
                    if (failures > 0)
                        appManager.SendPopupMessage(string.Format("Прайс-листов пропущено или была ошибка {0}. ", failures),
                            _detectList.Service.GetDisplayName(), MessageLevel.Warning);
                }
                catch (Exception ex)
                {
                    appManager.SendMessage(ex.Message, "Ошибка", MessageLevel.Warning);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// After the service's keyword editor returns true, every row's available messages are
        /// validated again and the whole grid is redrawn. If it returns false, nothing changes.
        /// </summary>
        private void tsbSelectionTuning_Click(object sender, EventArgs e)
        {
            if (_detectList.Service.EditPriceListKeyWords())
            {
                for (int i = 0; i < _detectList.Count; i++)
                {
                    _detectList[i].ValidateAvailableMessages();
                }
                virtualDataGridView1.Invalidate();
            }
            
        }

        /// <summary>
        /// Sorts the list itself, because in virtual mode the grid holds no rows of its own.
        /// Invalidate then redraws every row with values fetched in the new order. Only the partner
        /// and offer date headers react, and clicks with a negative column index are ignored.
        /// </summary>
        private void virtualDataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex < 0)
            {
                return;
            }
            if (virtualDataGridView1.Columns[e.ColumnIndex].Equals(_colOfferPartner))
            {
                _detectList.SortByPartner();
                virtualDataGridView1.Invalidate();
            }
            else if (virtualDataGridView1.Columns[e.ColumnIndex].Equals(_colOfferDate))
            {
                _detectList.SortByDate();
                virtualDataGridView1.Invalidate();
            }
        }

        /// <summary>
        /// Colors each row by state. No available messages: ColorDefault. Available messages but
        /// none selected: ColorMailDetect. A selected message and IsReadyAuto true:
        /// ColorReadyToPost. Any other case: ColorOfferDetect. Checked rows also get the bold font
        /// when BoldIfSelected is true.
        /// </summary>
        private void virtualDataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _detectList.Count)
            {
                return;
            }
            if (_detectList[e.RowIndex].AvailableMessages.Count > 0)
            {
                if (_detectList[e.RowIndex].SelectedMessage == null)
                {
                    e.CellStyle.BackColor = this.ColorMailDetect;
                }
                else if (_detectList[e.RowIndex].IsReadyAuto())
                {
                    e.CellStyle.BackColor = this.ColorReadyToPost;
                }
                else
                {
                    e.CellStyle.BackColor = this.ColorOfferDetect;
                }
            }
            else
            {
                e.CellStyle.BackColor = this.ColorDefault;
            }
            if (this.BoldIfSelected && _detectList.GetSelected(e.RowIndex))
            {
                e.CellStyle.Font = _selectedFont;
            }
        }

        /// <summary>
        /// Disposes the designer components only on an explicit Dispose, then lets the base class
        /// release the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (_selectedFont != null))
            {
                _selectedFont.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: a toolbar at the top with the tuning and run buttons, an
        /// empty bottom panel, and a body panel filled by the virtual-mode grid with single
        /// full-row selection and no row headers. The grid events are wired here. The body panel is
        /// added before the bottom panel and the toolbar, so its Fill dock takes the space they
        /// leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbSelectionTuning = new System.Windows.Forms.ToolStripButton();
            this.tsbRunUpdate = new System.Windows.Forms.ToolStripButton();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlBody = new System.Windows.Forms.Panel();
            this.virtualDataGridView1 = new GingerWinForms.VirtualDataGridView();
            this.toolStrip1.SuspendLayout();
            this.pnlBody.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.virtualDataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbSelectionTuning,
            this.tsbRunUpdate});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(701, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbSelectionTuning
            // 
            this.tsbSelectionTuning.Image = global::PMLibWinForms.Properties.Resources.gear_preferences;
            this.tsbSelectionTuning.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSelectionTuning.Name = "tsbSelectionTuning";
            this.tsbSelectionTuning.Size = new System.Drawing.Size(85, 22);
            this.tsbSelectionTuning.Text = "Настроить";
            this.tsbSelectionTuning.Click += new System.EventHandler(this.tsbSelectionTuning_Click);
            // 
            // tsbRunUpdate
            // 
            this.tsbRunUpdate.Image = global::PMLibWinForms.Properties.Resources.media_play_green;
            this.tsbRunUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRunUpdate.Name = "tsbRunUpdate";
            this.tsbRunUpdate.Size = new System.Drawing.Size(153, 22);
            this.tsbRunUpdate.Text = "Обновить отмеченные";
            this.tsbRunUpdate.Click += new System.EventHandler(this.tsbRunUpdate_Click);
            // 
            // pnlBottom
            // 
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 362);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(701, 21);
            this.pnlBottom.TabIndex = 1;
            // 
            // pnlBody
            // 
            this.pnlBody.Controls.Add(this.virtualDataGridView1);
            this.pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBody.Location = new System.Drawing.Point(0, 25);
            this.pnlBody.Name = "pnlBody";
            this.pnlBody.Size = new System.Drawing.Size(701, 337);
            this.pnlBody.TabIndex = 2;
            // 
            // virtualDataGridView1
            // 
            this.virtualDataGridView1.AllowUserToAddRows = false;
            this.virtualDataGridView1.AllowUserToDeleteRows = false;
            this.virtualDataGridView1.AllowUserToResizeRows = false;
            this.virtualDataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.virtualDataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.virtualDataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.virtualDataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.virtualDataGridView1.DoubleBuffered = true;
            this.virtualDataGridView1.Location = new System.Drawing.Point(0, 0);
            this.virtualDataGridView1.MultiSelect = false;
            this.virtualDataGridView1.Name = "virtualDataGridView1";
            this.virtualDataGridView1.RowHeadersVisible = false;
            this.virtualDataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.virtualDataGridView1.Size = new System.Drawing.Size(701, 337);
            this.virtualDataGridView1.TabIndex = 0;
            this.virtualDataGridView1.VirtualMode = true;
            this.virtualDataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.virtualDataGridView1_CellContentClick);
            this.virtualDataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.virtualDataGridView1_CellFormatting);
            this.virtualDataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.virtualDataGridView1_CellPainting);
            this.virtualDataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.virtualDataGridView1_CellValueNeeded);
            this.virtualDataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.virtualDataGridView1_ColumnHeaderMouseClick);
            // 
            // OfferMailDetectControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlBody);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.toolStrip1);
            this.Name = "OfferMailDetectControl";
            this.Size = new System.Drawing.Size(701, 383);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.pnlBody.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.virtualDataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
