/*
 * Matches mail headers to one offer document. It keeps messages from the configured sender that
 * have attachments, then filters them by document date and by subject and attachment templates. It
 * selects the newest message that passes, together with an attachment the document has a mapper
 * for. The chosen message and file name are shared state that SelectMessages, SetSelectedMessage
 * and the SelectedFileName setter all reset. Template settings are the properties tagged
 * UserProperty; they travel as XML through GetSerializeString and SetSerializeString, and a
 * formatter turns that XML into a one-line summary.
 */
using System.Xml;
using GingerCore;
using GingerCore.Mail;
using RaltaTec.ZenlaToCore;
using System;

namespace RaltaTec
{
    /// <summary>
    /// Класс автоопределения вложений для обработки в документах класса Document
    /// </summary>
    public class OfferMailDetector
    {
        /// <summary>
        /// Set by ValidateAvailableMessages to the newest validated message, or by
        /// SetSelectedMessage; null means nothing is chosen.
        /// </summary>
        MailMessageInfo _selectedMessage = null;
        /// <summary>
        /// The last attachment name chosen or set; it may belong to another message, so
        /// GetSelectedFileName checks it against the current message.
        /// </summary>
        string _selectedFileName = string.Empty;
        #region Методы

        /// <summary>
        /// The stored name wins only while it is in the selected message's export list; otherwise
        /// the message's own FileNameToExport is used. Validation stores the name from the last
        /// message it examined but selects the newest, so this fallback supplies the newest
        /// message's file.
        /// </summary>
        string GetSelectedFileName() {
            if (_selectedMessage == null)
                return string.Empty;
            if (!string.IsNullOrWhiteSpace(_selectedFileName) && _selectedMessage.FiledNameToExportList.Contains(_selectedFileName))
                return _selectedFileName;
            return _selectedMessage.FileNameToExport;
        }

        /// <summary>
        /// The stored name is cleared first, so a name outside the message's export list leaves
        /// nothing stored and keeps the message's own choice in effect.
        /// </summary>
        void SetSelectedFileName(string value) {
            _selectedFileName = string.Empty;
            if (_selectedMessage == null)
                return;
            if (_selectedMessage.FiledNameToExportList.Contains(value))
            {
                _selectedFileName = value;
                _selectedMessage.FileNameToExport = value;
            }
        }
        /// <summary>
        /// An empty template accepts everything. Otherwise it is a comma-separated list of masks,
        /// and any single match is enough. Empty entries are dropped and both sides are trimmed, so
        /// "a,,b" is checked as the two masks a and b.
        /// </summary>
        bool ValidateTemplate(string template, string checkString)
        {
            if (string.IsNullOrEmpty(template))
                return true;
            string[] templates = template.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < templates.Length; i++)
            {
                if (TextUtils.MatchSimpleMask(templates[i].Trim(), checkString.Trim()))
                    return true;
            }
            return false;
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Ссылка на документо котоаря обрабатывается сообщение
        /// </summary>
        public IOfferDocument Document { get; set; }
        /// <summary>
        /// Адрес эл. почты отправителя
        /// </summary>
        [UserProperty(true)]
        public string MailAdress { get; set; } = string.Empty;
        /// <summary>
        /// Шаблон для автовыбора темы письма 
        /// </summary>
        [UserProperty(true)]
        public string SubjectTemplate { get; set; } = string.Empty;
        /// <summary>
        /// Subjects matching this are rejected; a blank value turns the check off.
        /// </summary>
        [UserProperty(true)]
        public string SubjectIgnoreTemplate { get; set; } = string.Empty;

        /// <summary>
        /// Шаблон для автовыбора вложения
        /// </summary>
        [UserProperty(true)]
        public string AttachmentTemplate { get; set; } = string.Empty;
        /// <summary>
        /// Attachment names matching this are never picked for export; a blank value turns the
        /// check off.
        /// </summary>
        [UserProperty(true)]
        public string AttachmentIgnoreTemplate { get; set; } = string.Empty;

        /// <summary>
        /// Список сообщений от выбранного отправителя с подходящими вложениями
        /// </summary>
        public MailMessageInfoCollection AvailableMessages { get; }  = new MailMessageInfoCollection();
        /// <summary>
        /// Список сообщений от выбранного отправителя, с подходящими вложениями и проверенными PM дескриптором
        /// </summary>
        public MailMessageInfoCollection ValidatedMessages { get; } = new MailMessageInfoCollection();
        #endregion
        #region Методы
        /// <summary>
        /// Used when only the settings are needed, as in the formatter. Document stays null, so
        /// detection needs the other constructor or a Document set afterwards.
        /// </summary>
        public OfferMailDetector()
        {

        }
        public OfferMailDetector(IOfferDocument doc)
        {
            Document = doc;
        }
        /// <summary>
        /// Serializes only properties tagged UserProperty, so Document and the message lists are
        /// left out.
        /// </summary>
        public string GetSerializeString()
        {
            XmlDocument doc = ReflectionUtils.GetPropertiesXML(this, typeof(UserPropertyAttribute));
            return doc.OuterXml;
        }
        /// <summary>
        /// Empty input, or XML that fails to parse, leaves the settings unchanged. Each child
        /// element's name must match a string property of this class, and its text becomes that
        /// property's value.
        /// </summary>
        public void SetSerializeString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            XmlDocument doc = new XmlDocument();
            try { doc.LoadXml(value); } catch { return; }
            XmlNode xRoot = doc.DocumentElement;
            foreach (XmlNode xNode in xRoot.ChildNodes)
            {
                this.GetType().GetProperty(xNode.Name).SetValue(this, xNode.InnerText);
            }
        }

        #endregion
        #region Методы - автоопределение
        /// <summary>
        /// Each call starts fresh by clearing the selection and both lists. It then keeps only
        /// messages whose sender equals MailAdress, ignoring case, and that have at least one
        /// attachment, before validation.
        /// </summary>
        public void SelectMessages(MailMessageInfo[] infos)
        {
            SetSelectedMessage(null);
            AvailableMessages.Clear();
            ValidatedMessages.Clear();
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].FromAdress.Equals(MailAdress, StringComparison.CurrentCultureIgnoreCase) && infos[i].AttachmentsCount > 0)
                {
                    AvailableMessages.Add(infos[i]);
                }
            }
            ValidateAvailableMessages();
        }

        public string SelectedFileName {
            get {
                return GetSelectedFileName();
            }
            set
            {
                SetSelectedFileName(value);
            }
            }
        /// <summary>
        /// Only appends, so it relies on SelectMessages having cleared ValidatedMessages. After a
        /// newest-first sort, the first validated message is selected directly, without re-running
        /// attachment selection.
        /// </summary>
        public void ValidateAvailableMessages()
        {
            for (int i = 0; i < AvailableMessages.Count; i++)
            {
                if (ValidateMessage(AvailableMessages[i]))
                    ValidatedMessages.Add(AvailableMessages[i]);
            }
            if (ValidatedMessages.Count > 0)
            {
                ValidatedMessages.SortByDateDesc();
                _selectedMessage = ValidatedMessages[0];
            }
        }

        /// <summary>
        /// Rebuilds the message's export list on each call. Without AttachmentTemplate, supported
        /// files that don't match the ignore template are listed. With it, supported files matching
        /// the template are listed, and the ignore template applies only in the pick below. Comment
        /// is overwritten for each attachment, so the last attachment sets it unless a pick
        /// succeeds.
        /// </summary>
        bool SelectAttachemntDefault(MailMessageInfo info)
        {
            bool selectAttachment = false;
            string[] attachments = info.GetAttachemtFileNames();
            info.FiledNameToExportList.Clear();
            #region Обработка вложений
            if (attachments.Length == 0)
            {
                info.Comment = "Нет вложений";
            }
            for (int j = 0; j < attachments.Length; j++)
            {
                if (string.IsNullOrEmpty(AttachmentTemplate))
                {
                    info.Comment = "Нет поддерживаемого формата вложения";
                    if (Document.Service.IsFileExtensionSupported(attachments[j]))
                    {
                        if (!string.IsNullOrWhiteSpace(AttachmentIgnoreTemplate) && ValidateTemplate(AttachmentIgnoreTemplate, attachments[j]))
                            info.Comment = "Имя файла совпадает с шаблоном исключения";
                        else
                            info.FiledNameToExportList.Add(attachments[j]);
                    }
                }
                else
                {
                    info.Comment = "Нет вложения удовлетворяющего шаблону или формат вложения не поддерживается";
                    if (ValidateTemplate(AttachmentTemplate, attachments[j]) && Document.Service.IsFileExtensionSupported(attachments[j]))
                        info.FiledNameToExportList.Add(attachments[j]);
                }
            }
            // The first listed name that doesn't match the ignore template becomes the export file
            // and the stored file name. If none qualifies, the method returns false and the list
            // stays filled.
            if (info.FiledNameToExportList.Count > 0)
            {
                for (int i = 0; i < info.FiledNameToExportList.Count; i++)
                {
                    if (string.IsNullOrWhiteSpace(AttachmentIgnoreTemplate) || !ValidateTemplate(AttachmentIgnoreTemplate,info.FiledNameToExportList[i]))
                    {
                        info.FileNameToExport = info.FiledNameToExportList[i];
                        _selectedFileName = info.FileNameToExport;
                        info.Comment = "Готов к загрузке";
                        selectAttachment = true;
                        break;
                    }                    
                }

            }
            #endregion
            return selectAttachment;
        }
        /// <summary>
        /// Checks stop at the first failure and leave a reason in the message's Comment. The order
        /// is: date not newer than the document, subject template, subject ignore template,
        /// attachment choice, then a mapper for the chosen file. A message without a date skips the
        /// date check.
        /// </summary>
        bool ValidateMessage(MailMessageInfo info)
        {
            #region Обработка даты
            if (info.Date.HasValue)
                if (info.Date.Value <= Document.DocumentDate)
                {
                    info.Comment = "Есть предложение от этой даты или новее.";
                    return false;
                }
            #endregion
            #region Обработка темы
            if (!ValidateTemplate(SubjectTemplate, info.Subject))
            {
                info.Comment = "Не совпадает с шаблоном темы письма";
                return false;
            }
            if (!string.IsNullOrWhiteSpace(SubjectIgnoreTemplate) && ValidateTemplate(SubjectIgnoreTemplate, info.Subject))
            {
                info.Comment = "Тема письма совпадает с шаблоном исключения";
                return false;
            }
            #endregion
            #region Обработка вложений
            bool selectAttachment = SelectAttachemntDefault(info);
            if (selectAttachment && !string.IsNullOrEmpty(info.FileNameToExport) && !Document.HasMapper(info.FileNameToExport))
            {
                info.Comment = "Нет разметки.";
                return false;
            }
            #endregion
            return selectAttachment;
        }
        /// <summary>
        /// Applies only the attachment rules, not date or subject, so any message with a usable
        /// attachment can be chosen this way; null just clears the selection.
        /// </summary>
        public void SetSelectedMessage(MailMessageInfo info)
        {
            _selectedMessage = null;
            if (info == null)
                return;
            if (SelectAttachemntDefault(info))
                _selectedMessage = info;
        }

        /// <summary>
        /// True when any of the four templates is non-blank, meaning detection uses more than the
        /// sender address.
        /// </summary>
        public bool HaveCustomDetector()
        {
            if (!string.IsNullOrWhiteSpace(SubjectTemplate))
                return true;
            if (!string.IsNullOrWhiteSpace(SubjectIgnoreTemplate))
                return true;
            if (!string.IsNullOrWhiteSpace(AttachmentTemplate))
                return true;
            if (!string.IsNullOrWhiteSpace(AttachmentIgnoreTemplate))
                return true;
            return false;
        }


        #endregion
        public MailMessageInfo SelectedMessage { get { return _selectedMessage; } }
        /// <summary>
        /// Ready means a message and a file name are chosen. IsReadyAuto also needs the document to
        /// have a mapper for that file, and the list requires both before selecting.
        /// </summary>
        public bool IsReady()
        {
            if (SelectedMessage == null)
                return false;
            if (string.IsNullOrEmpty(SelectedFileName))
                return false;
            return true;
        }

        public bool IsReadyAuto()
        {
            return Document.HasMapper(SelectedFileName);
        }

    }


    /// <summary>
    /// Shows serialized detector settings as text; AllowCreate and AllowDismiss both return false.
    /// </summary>
    public class MailDetectorSettingsFormatter : IGingerFormatter
    {
        public bool AllowCreate => false;

        public bool AllowDismiss => false;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            return GetDisplayValue(arg);
        }

        /// <summary>
        /// Parses the value's string as detector XML into a throwaway detector. The ignore
        /// templates are not included in the summary.
        /// </summary>
        public string GetDisplayValue(object value)
        {
            if (value == null)
                return string.Empty;
            if (string.IsNullOrEmpty(value.ToString()))
                return string.Empty;
            OfferMailDetector om = new OfferMailDetector();
            om.SetSerializeString(value.ToString());
            return "EMail: " + om.MailAdress + "; Subject: "+om.SubjectTemplate+"; Attachment: "+om.AttachmentTemplate;
        }

        /// <summary>
        /// Hands itself back for ICustomFormatter requests, so a format call with this provider
        /// reaches Format, which ignores the format string.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;
            else
                return null;
        }

    }

}
