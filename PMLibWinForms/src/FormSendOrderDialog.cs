/*
 * Prepares an order e-mail to a supplier. Assigning Document fills the account list from the
 * document service's mail service, the address from GetOrderMail and the body from the tabulated
 * order, and enables the native attachment and request options by the service's capabilities; the
 * caller then reads Account, Adress, Subject, Body and the attachment and copy flags. Call
 * ExportRequestHide before Document, and SetAttachmentEnabled or SetAttachmentSkip after it, since
 * the Document setter resets both the request check box and the native option.
 */
using System.Windows.Forms;
using GingerCore.Mail;
using GingerWinForms;
using RaltaTec;

namespace PMLibWinForms
{
    /// <summary>
    /// Отправка заказа поставщику по почте: учетная запись, адрес, тема, текст и вид вложения
    /// </summary>
    public class FormSendOrderDialog : Form
    {
        private IOfferDocument _document;
        private bool _requestHidden;
        private ComboBox cbAccount = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox tbAdress = new TextBox { Dock = DockStyle.Top };
        private TextBox tbSubject = new TextBox { Dock = DockStyle.Top };
        private TextBox tbBody = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        private RadioButton rbSimple = new RadioButton { Text = "Вложение: заказ", Dock = DockStyle.Top, Checked = true };
        private RadioButton rbNative = new RadioButton { Text = "Вложение: заказ в прайс-листе поставщика", Dock = DockStyle.Top };
        private RadioButton rbSkip = new RadioButton { Text = "Без вложения", Dock = DockStyle.Top };
        private CheckBox chkCopy = new CheckBox { Text = "Копию себе", Dock = DockStyle.Top };
        private CheckBox chkRequest = new CheckBox { Text = "Записать заказ в запрос поставщику", Dock = DockStyle.Top };

        /// <summary>
        /// When a caption is given its label is added after the control, so with Top docking it
        /// lands above it.
        /// </summary>
        private void AddControl(Control c, string caption = null)
        {
            Controls.Add(c);
            if (caption != null)
                Controls.Add(new Label { Text = caption, Dock = DockStyle.Top, Height = 18 });
        }

        public FormSendOrderDialog()
        {
            Text = "Отправка заказа";
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(480, 480);
            AddControl(tbBody);
            AddControl(chkRequest);
            AddControl(chkCopy);
            AddControl(rbSkip);
            AddControl(rbNative);
            AddControl(rbSimple);
            AddControl(tbSubject, "Тема");
            AddControl(tbAdress, "Адрес");
            AddControl(cbAccount, "Учетная запись");
            Controls.Add(new PanelDialogResult { Dock = DockStyle.Bottom, Height = 35 });
        }

        /// <summary>
        /// Прайс-лист, поставщику которого отправляется заказ: заполняет учетные записи, адрес и текст заказа
        /// </summary>
        public IOfferDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                cbAccount.Items.Clear();
                MailService mail = _document.Service.MailService;
                // Without a mail service the account list stays empty and Account returns null;
                // otherwise the first account is preselected.
                if (mail != null)
                {
                    for (int i = 0; i < mail.AccountManager.Count; i++)
                        cbAccount.Items.Add(mail.AccountManager.Get(i));
                    if (cbAccount.Items.Count > 0)
                        cbAccount.SelectedIndex = 0;
                }
                // Address and body are overwritten on each assignment, so a Body set earlier is
                // lost.
                tbAdress.Text = _document.GetOrderMail();
                tbBody.Text = _document.Service.GetOrderTabulatedString(_document);
                rbNative.Enabled = _document.Service.CanExportNativeOrder(_document);
                // Shown only when the service can record requests and ExportRequestHide has not
                // hidden it.
                chkRequest.Visible = !_requestHidden && _document.Service.CanRequest;
            }
        }

        public MailAccount Account { get { return cbAccount.SelectedItem as MailAccount; } }

        public string Adress { get { return tbAdress.Text; } }

        public string Subject { get { return tbSubject.Text; } set { tbSubject.Text = value; } }

        public string Body { get { return tbBody.Text; } set { tbBody.Text = value; } }

        public bool CopyToSender { get { return chkCopy.Checked; } set { chkCopy.Checked = value; } }

        /// <summary>
        /// The three radio buttons share a parent and are exclusive; when neither flag is true the
        /// plain order attachment is chosen.
        /// </summary>
        public bool AttachmentSkip { get { return rbSkip.Checked; } }

        public bool AttachmentNative { get { return rbNative.Checked; } }

        /// <summary>
        /// False while hidden even if the box was checked earlier.
        /// </summary>
        public bool ExportRequest { get { return !_requestHidden && chkRequest.Checked; } }

        public bool ExportRequestHide { set { _requestHidden = value; chkRequest.Visible = !value; } }

        /// <summary>
        /// Заказ отправляется с вложением
        /// </summary>
        public void SetAttachmentEnabled()
        {
            rbSkip.Enabled = false;
            // Moves an existing no-attachment choice back to the plain attachment so a disabled
            // option is not left selected.
            if (rbSkip.Checked)
                rbSimple.Checked = true;
        }

        /// <summary>
        /// Заказ отправляется текстом письма без вложения
        /// </summary>
        public void SetAttachmentSkip()
        {
            // Checking skip clears the other two radio buttons; they are then disabled so only the
            // text form remains.
            rbSkip.Checked = true;
            rbSimple.Enabled = false;
            rbNative.Enabled = false;
        }
    }
}
