/*
 * Collects one rule for spotting a supplier's price-list mail: a sender address plus include and
 * exclude templates for the subject and the attachment name. Each property reads or writes its
 * text box directly, so values set before showing appear in the fields and the edited text is read
 * back afterwards; IsEmpty reports whether the whole rule was left blank.
 */
using System.Windows.Forms;
using GingerWinForms;

namespace PMLibWinForms
{
    /// <summary>
    /// Правило распознавания письма с прайс-листом поставщика: адрес, шаблоны темы и вложения
    /// </summary>
    public class FormEditOfferMailDetector : Form
    {
        private TextBox tbEMail = new TextBox { Dock = DockStyle.Top };
        private TextBox tbSubject = new TextBox { Dock = DockStyle.Top };
        private TextBox tbSubjectIgnore = new TextBox { Dock = DockStyle.Top };
        private TextBox tbAttachment = new TextBox { Dock = DockStyle.Top };
        private TextBox tbAttachmentIgnore = new TextBox { Dock = DockStyle.Top };

        /// <summary>
        /// Top-docked controls added later sit higher, so the caption added after its box appears
        /// above it.
        /// </summary>
        private void AddField(string caption, TextBox tb)
        {
            Controls.Add(tb);
            Controls.Add(new Label { Text = caption, Dock = DockStyle.Top, Height = 18 });
        }

        public FormEditOfferMailDetector()
        {
            Text = "Распознавание письма с прайс-листом";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(420, 260);
            // Fields are added bottom-up; on screen they run sender address, subject template,
            // subject exclusions, attachment template, attachment exclusions.
            AddField("Исключить вложения по шаблону", tbAttachmentIgnore);
            AddField("Шаблон имени вложения", tbAttachment);
            AddField("Исключить темы по шаблону", tbSubjectIgnore);
            AddField("Шаблон темы письма", tbSubject);
            AddField("Адрес отправителя", tbEMail);
            Controls.Add(new PanelDialogResult { Dock = DockStyle.Bottom, Height = 35 });
        }

        public string EMail { get { return tbEMail.Text; } set { tbEMail.Text = value; } }

        public string SubjectTemplate { get { return tbSubject.Text; } set { tbSubject.Text = value; } }

        public string SubjectIgnoreTemplate { get { return tbSubjectIgnore.Text; } set { tbSubjectIgnore.Text = value; } }

        public string AttachmentTemplate { get { return tbAttachment.Text; } set { tbAttachment.Text = value; } }

        public string AttachmentIgnoreTemplate { get { return tbAttachmentIgnore.Text; } set { tbAttachmentIgnore.Text = value; } }

        /// <summary>
        /// Ни одно поле правила не заполнено
        /// </summary>
        public bool IsEmpty()
        {
            // Whitespace counts as blank, so a rule whose only entry is a space in the address is
            // still empty.
            return string.IsNullOrWhiteSpace(EMail) && string.IsNullOrWhiteSpace(SubjectTemplate) && string.IsNullOrWhiteSpace(SubjectIgnoreTemplate)
                && string.IsNullOrWhiteSpace(AttachmentTemplate) && string.IsNullOrWhiteSpace(AttachmentIgnoreTemplate);
        }
    }
}
