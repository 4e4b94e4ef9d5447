/*
 * Screens incoming mail messages and marks those that carry a supplier's Excel price list. For
 * each MailMessageInfo it fills in the partner id, the attachment to import and the script to run,
 * or a reason for rejection. Settings come from configurable properties applied from the component
 * configuration. Two data-table controllers supply the partner list and the keyword list.
 * SetAppManager must succeed before CheckMailInfos, because the checks read both controllers and
 * the configured column names.
 */
using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;
using System;
using System.Data;

namespace RaltaTec
{
    public class PriceListDetector : IGingerComponent, IDisposable, IGingerElement, IDocumentMailDetector
    {
        #region Plugin data
        [ConfigurableAttribute(typeof(ConfigDocument))]
        public int DocumentTypeID { get; set; }

        [ConfigurableAttribute(typeof(ConfigDataTableController))]
        public int KeyWordsControllerID {get;set;}

        [ConfigurableAttribute(typeof(ConfigDataTableController))]
        public int PartnersControllerID {get;set;}

        /// <summary>
        /// EmailFieldName, CurrentOfferDate, SubjectTemplateFieldName, AttachmentFileNameTemplate
        /// and ScriptFieldName each name a column of the partners table that the checks read.
        /// </summary>
        [ConfigurableAttribute]
        public string EmailFieldName { get; set; }

        [ConfigurableAttribute]
        public string CurrentOfferDate { get; set; }

        [ConfigurableAttribute]
        public string SubjectTemplateFieldName { get; set; }
        
        [ConfigurableAttribute]
        public string AttachmentFileNameTemplate { get; set; }
       
        [ConfigurableAttribute]
        public string ScriptFieldName { get; set; }

        [ConfigurableAttribute(typeof(ConfigDataTableController))]
        public int ImportControllerID { get; set; }
       
        #endregion

        public MailService Mail { get; set; }
        public MailAccount Account { get; set; }

        IDataTableController KeyWordsController { get; set; }
        IDataTableController PartnersController { get; set; }
        
        GingerAppManager _appManager;
        ConfigGingerComponent _config;


        public int ConfigID
        {
            get { return _config.ID; }
        }
        
        public GingerAppManager AppManager
        {
            get { return _appManager; }
        }

        public void Dispose()
        {
            Release();
        }
        
        /// <summary>
        /// Clears the manager and both controllers but keeps the configuration, so GetDisplayName
        /// still works. SetAppManager must run again before mail can be checked.
        /// </summary>
        public void Release()
        {
            _appManager = null;
            KeyWordsController = null;
            PartnersController = null;
        }
        
        /// <summary>
        /// A null manager returns false and changes nothing. A config item of the wrong type is
        /// reported through the manager and returns false, with the manager already stored. The
        /// configuration is applied before the controllers are fetched, because their ids are
        /// configured properties. A controller that is not an IDataTableController is stored as
        /// null.
        /// </summary>
        public bool SetAppManager(GingerAppManager value, ConfigItem configItem)
        {
            if (value == null) return false;
            _appManager = value;
            if (configItem is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)configItem;
            }
            else
            {
                _appManager.SendConfigurationError("Configuration item is not configure ginger component");
                return false;
            }

            _config.GetExtendedConfigProperties().Apply(this);

            KeyWordsController = _appManager.GetDataController(KeyWordsControllerID, null) as IDataTableController;
            
            PartnersController = _appManager.GetDataController(PartnersControllerID, null) as IDataTableController;
                        
            return true;
        }

        /// <summary>
        /// Applies the configuration without a manager, and throws instead of returning false when
        /// the item has the wrong type.
        /// </summary>
        public void SetConfig(ConfigItem configItem)
        {
            if (configItem is ConfigGingerComponent)
            {
                _config = (ConfigGingerComponent)configItem;
            }
            else
            {
                throw new Exception("Configuration item is not configure ginger component");
            }
            _config.GetExtendedConfigProperties().Apply(this);
        }

        /// <summary>
        /// Returns the first partner row whose email equals the sender address, ignoring case. Rows
        /// with an empty email never match, and no match gives null.
        /// </summary>
        private DataRow FindPartnerRow(MailMessageInfo info)
        {
            DataRow retvalue = null;
            for(int i = 0; i < PartnersController.Table.Rows.Count; i++ )
            {
                if(!string.IsNullOrEmpty(PartnersController.Table.Rows[i][EmailFieldName].ToString()) && PartnersController.Table.Rows[i][EmailFieldName].ToString().Equals(info.FromAdress, StringComparison.CurrentCultureIgnoreCase))
                {
                    retvalue = PartnersController.Table.Rows[i];
                    break;
                }
            }
            return retvalue;
        }

        /// <summary>
        /// Only the ending of each name is tested, so xlsx needs its own test because it does not
        /// end in xls. Any name ending in either set of letters passes, with or without a dot.
        /// </summary>
        private bool CheckAttachments(MailMessageInfo info)
        {            
            string[] attNames = info.GetAttachemtFileNames();
            for(int i = 0; i < attNames.Length; i++)
            {
                if (attNames[i].EndsWith("xls", StringComparison.CurrentCultureIgnoreCase)) return true;
                if (attNames[i].EndsWith("xlsx", StringComparison.CurrentCultureIgnoreCase)) return true;
            }
            info.RejectReason = "Не найдены файлы Excel";
            return false;
        }

        private bool CheckScript(MailMessageInfo info, DataRow checkRow)
        {
            string script = checkRow[ScriptFieldName].ToString();
            if (string.IsNullOrEmpty(script))
            {
                info.RejectReason = "Отсутствует скрипт";
                return false;
            }
            info.Script = script;
            return true;
        }

        /// <summary>
        /// Every space-separated word of the partner's template must occur in the subject, ignoring
        /// case. With the template "price weekly", the subject "Weekly PRICE list" passes and
        /// "Price list" fails on "weekly". An empty template accepts any subject.
        /// </summary>
        private bool CheckSubjectInfoByRow(MailMessageInfo info, DataRow checkRow)
        {
            string info_subject = checkRow[SubjectTemplateFieldName].ToString();
            if (!string.IsNullOrEmpty(info_subject))
            {
                string[] templates = info_subject.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < templates.Length; i++)
                {
                    if (!info.Subject.Contains(templates[i], StringComparison.CurrentCultureIgnoreCase))
                    {
                        info.RejectReason = "Не найдено '" + templates[i] + "'";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// With a template, the first attachment whose name after the last backslash matches it,
        /// with * as a wildcard, becomes FileNameToExport. Without a template the mail passes only
        /// when it has exactly one attachment, and FileNameToExport is left unchanged.
        /// </summary>
        private bool CheckAttachmentsByInfoRow(MailMessageInfo info, DataRow checkRow)
        {
            string fileTemplate = checkRow[AttachmentFileNameTemplate].ToString();
            if (string.IsNullOrEmpty(fileTemplate))
            {
                if (info.AttachmentsCount == 1)
                    return true;
                else
                {
                    info.RejectReason = "Не задан шаблон файла - неоднозначный выбор";
                    return false;
                }
            }
            string[] attNames = info.GetAttachemtFileNames();
            for (int i = 0; i < attNames.Length; i++)
            {
                if (StringUtils.IsMatch(StringUtils.GetLastPart(attNames[i], @"\"), fileTemplate, '*'))
                {
                    info.FileNameToExport = attNames[i];
                    return true;
                }
            }
            info.RejectReason = "Не найен файл '" + fileTemplate + "'";
            return false;
        }

        /// <summary>
        /// Passes when any non-empty word in the first column of the keyword table occurs in the
        /// trimmed subject or in the attachment file names, ignoring case.
        /// </summary>
        private bool CheckInfoByKeyWords(MailMessageInfo info)
        {
            for (int i = 0; i < KeyWordsController.Table.Rows.Count; i++)
            {
                String word = KeyWordsController.Table.Rows[i][0].ToString();
                if (!string.IsNullOrEmpty(word))
                {
                    if (info.Subject.Trim().Contains(word.Trim(), StringComparison.CurrentCultureIgnoreCase))
                        return true;
                    if (info.AttachmentFileNames.Contains(word,StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
            }
            info.RejectReason = "Не найдено ни одного ключевого слова";
            return false;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, which leaves that check's
        /// RejectReason. Selected becomes true only at the end, and only when the partner row has a
        /// script.
        /// </summary>
        private void CheckMailInfo(MailMessageInfo info)
        {
            info.Selected = false;
            info.RejectReason = "";

            if (info.AttachmentsCount == 0)
            {
                info.RejectReason = "Нет вложений";
                return;
            }

            if (!CheckAttachments(info)) return;            

            DataRow partRow = FindPartnerRow(info);
            if (partRow == null)
            {
                info.RejectReason = "Не найден поставщик";
                return;
            }

            // The first primary-key column of the partners table must be set and must hold an int.
            info.PartnerID = (int)partRow[PartnersController.Table.PrimaryKey[0]];
            // The partner's CurrentOfferDate value must be a DateTime or the cast throws. A mail
            // dated on or before it is rejected, so an offer date of the 10th rejects mail from
            // the 10th and earlier.
            DateTime setDate = (DateTime)partRow[CurrentOfferDate];

            if (info.Date != null && info.Date < setDate.Date.AddDays(1))
            {
                info.RejectReason = "В базе документ такой же или новее";
                return;
            }

            if (!CheckSubjectInfoByRow(info, partRow)) return;
            
            if (!CheckAttachmentsByInfoRow(info,partRow)) return;

            // A template match has already chosen the file, so the keyword check is skipped.
            if(!string.IsNullOrEmpty(info.FileNameToExport))
            {
                info.Selected = CheckScript(info, partRow);
                return;
            }

            // Reached when no file has been chosen yet, normally an empty template with one
            // attachment; that attachment is exported once a keyword matches.
            if (!CheckInfoByKeyWords(info)) return;

            info.FileNameToExport = info.GetAttachemtFileNames()[0];
            info.Selected = CheckScript(info, partRow);

        }

        /// <summary>
        /// Each message is checked on its own, and Selected and RejectReason are reset for every
        /// message.
        /// </summary>
        public void CheckMailInfos(MailMessageInfo[] infos)
        {
            for(int i = 0; i < infos.Length; i++)
            {
                CheckMailInfo(infos[i]);
            }
        }

        public string GetDisplayName()
        {
            if (_config == null) return string.Empty;
            return _config.DisplayName;
        }

        public string GetDescription()
        {
            if (_config == null) return string.Empty;
            return _config.Description;
        }
    }
}
