/*
 * Shows one mail message: a header label with sender, date and subject, a list of attachment names
 * and the read-only body text. Assigning MailInfo fills all three. Double-clicking an attachment
 * name asks for a file path and has Service download that attachment there.
 */
using System.Windows.Forms;
using GingerCore.Mail;

namespace GingerWinForms.Mail
{
    /// <summary>
    /// Просмотр сообщения: заголовок, вложения (двойной щелчок - сохранить в файл) и текст
    /// </summary>
    public class MailMessageInfoViewControl : UserControl
    {
        private readonly Label _lblHeader = new Label() { Dock = DockStyle.Top, Height = 48 };
        private readonly ListBox _lstAttachments = new ListBox() { Dock = DockStyle.Top, Height = 60 };
        private readonly TextBox _tbBody = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
        private MailMessageInfo _info;

        public MailMessageInfoViewControl()
        {
            _lstAttachments.DoubleClick += LstAttachments_DoubleClick;
            // The fill-docked body is added first and the top-docked parts after it, so the body
            // takes the space below them, and the header, added last, sits at the very top.
            Controls.Add(_tbBody);
            Controls.Add(_lstAttachments);
            Controls.Add(_lblHeader);
        }

        public MailService Service { get; set; }

        public MailMessageInfo MailInfo
        {
            get { return _info; }
            set
            {
                _info = value;
                _lblHeader.Text = string.Format("От: {0}\r\nДата: {1}\r\nТема: {2}", _info.FromFormatted, _info.Date, _info.Subject);
                _lstAttachments.Items.Clear();
                _lstAttachments.Items.AddRange(_info.GetAttachemtFileNames());
                _tbBody.Text = _info.Body;
            }
        }

        private void LstAttachments_DoubleClick(object sender, System.EventArgs e)
        {
            string name = _lstAttachments.SelectedItem as string;
            // A double-click with no selected item does nothing.
            if (name == null)
                return;
            using (SaveFileDialog dlg = new SaveFileDialog() { FileName = name })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                    Service.DownloadAttachment(_info, name, dlg.FileName);
            }
        }
    }
}
