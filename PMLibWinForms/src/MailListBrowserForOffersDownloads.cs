/*
 * A mail list browser that links message senders to partners and turns mail attachments into offer
 * documents. Assigning OfferSrv decides which partner-column actions are allowed. The constructor
 * wires the base browser's events to handlers here and adds a toolbar button that edits the
 * keywords used to colour subjects. An attachment download needs a linked partner, then either
 * creates an offer document or updates that partner's single existing one, and marks the message
 * seen. The handlers read OfferSrv without a null check, so it must be assigned before the grid
 * formats rows or any event fires.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GingerWinForms;
using GingerWinForms.Mail;
using GingerCore;
using GingerCore.Mail;
using RaltaTec;
using MessageLevel = GingerCore.MessageLevel;

namespace PMLibWinForms
{
    public class MailListBrowserForOffersDownloads : MailListBrowser
    {
        private IOfferService _offerService;

        /// <summary>
        /// Null and an equal service are ignored, so partner-column permissions are recomputed only
        /// when the service really changes.
        /// </summary>
        private void SetService(IOfferService value)
        {
            if (value == null)
                return;
            if (_offerService != null && _offerService.Equals(value))
                return;
            this._offerService = value;
            // The as-cast gives null when the looked-up service is not a PartnerService; in that
            // case select, dismiss and new are all turned off.
            PartnerService partnerService = _offerService.AppManager.GetService(_offerService.MailService.PartnerServiceID) as PartnerService;
            if (partnerService == null)
            {
                this.PartnerColumn.AllowNew = false;
                this.PartnerColumn.AllowSelect = false;
                this.PartnerColumn.AllowDismiss = false;
            }
            else
            {
                this.PartnerColumn.AllowSelect = true;
                this.PartnerColumn.AllowDismiss = true;
                // Select and dismiss are always allowed with a partner service, while creating a
                // partner depends on that service's own setting.
                this.PartnerColumn.AllowNew = partnerService.AllowNewPartner();
            }
        }

        public IOfferService OfferSrv
        {
            get
            {
                return _offerService;
            }
            set
            {
                SetService(value);
            }
        }

        public MailListBrowserForOffersDownloads()
        {
            this.AttachmentDownload += MailListBrowserForOffersDownloads_AttachmentDownload;
            this.PartnerRequied += MailListBrowserForOffersDownloads_PartnerRequied;
            this.PartnerNewRequied += MailListBrowserForOffersDownloads_PartnerNewRequied;
            this.PartnerDismissRequied += MailListBrowserForOffersDownloads_PartnerDismissRequied;
            ToolStripButton btn = new ToolStripButton("Тема", PMLibWinForms.Properties.Resources.brush1);
            btn.ToolTipText = "Выделить цветом сообщения с указанными словами в теме";
            this.AddToolStripButton(btn);
            // Clicking the button opens the keyword editor; see BtnKeyWords_Click.
            btn.Click += BtnKeyWords_Click;

            // Cell formatting is what applies the keyword colouring to the subject column.
            this.dataGridView1.CellFormatting += DataGridView1_CellFormatting;
        }
        private void MailListBrowserForOffersDownloads_PartnerDismissRequied(object sender, MailMessageInfoEventArgs e)
        {
            // Removal runs only after a Yes answer and detaches the sender address from the
            // message's current partner.
            if (MessageBox.Show("Удалить адрес " + e.Info.FromAdress + "?", base.Service.AdressBook.GetDisplayName()
                , MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                base.Service.AdressBook.RemoveEmailFromPartner(e.Info.PartnerID, e.Info.FromAdress);
        }
        private void MailListBrowserForOffersDownloads_PartnerNewRequied(object sender, MailMessageInfoEventArgs e)
        {
            object obj;
            // On success obj holds the new partner key; it is cast to int for PartnerID but passed
            // unchanged to AddEmailForPartner.
            if (base.Service.AdressBook.CreatePartner(out obj))
            {
                e.Info.PartnerID = (int)obj;
                base.Service.AdressBook.AddEmailForPartner(obj, e.Info.FromAdress);
            }
        }
        private void DataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (IsSubjectColumn(e.ColumnIndex) == true)
            {
                // The loop stops at the first keyword found in the subject, ignoring case, so one
                // match is enough to turn the cell dark red.
                for (int i = 0; i < this.OfferSrv.PriceListKeyWordsList.Count; i++)
                {
                    if (e.Value.ToString().Contains(this.OfferSrv.PriceListKeyWordsList[i],StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        e.CellStyle.ForeColor = Color.DarkRed;
                        break;
                    }
                }
            }
        }
        private void BtnKeyWords_Click(object sender, EventArgs e)
        {
            // The grid is redrawn only when the editor reports a change, which reruns cell
            // formatting with the new keywords.
            if (this.OfferSrv.EditPriceListKeyWords() == true)
                this.dataGridView1.Invalidate();
        }
        private void MailListBrowserForOffersDownloads_PartnerRequied(object sender, MailMessageInfoEventArgs e)
        {
            // This repeats the lookup from SetService; without a partner service the request does
            // nothing.
            PartnerService partnerService = this.OfferSrv.AppManager.GetService(this.OfferSrv.MailService.PartnerServiceID) as PartnerService;
            if (partnerService == null)
                return;
            CompaundItem pair;
            // The current PartnerID is passed to the selection call; after a confirmed choice the
            // chosen key becomes the partner and the sender address is added to it.
            if (_offerService.AppManager.SelectEntity(partnerService.EntityID, out pair, e.Info.PartnerID) == true)
            {
                e.Info.PartnerID = (int)pair.Key;
                base.Service.AdressBook.AddEmailForPartner(pair.Key, e.Info.FromAdress);
            }
        }
        private void MailListBrowserForOffersDownloads_AttachmentDownload(object sender, MailMessageInfoEventArgs e)
        {
            // A PartnerID of 0 means the message is not linked to a partner, so the download stops
            // here.
            if (e.Info.PartnerID == 0)
            {
                _offerService.AppManager.SendMessage("Необходимо привязать почту к партнеру!", "Внимание", MessageLevel.Warning, false, false);
                return;
            }
            
            // The number of documents already held for this partner decides between creating a
            // document, updating one, or refusing.
            IOfferDocument[] documents = this.OfferSrv.OfferDocuments.SelectDocumentByPartnerID(e.Info.PartnerID);
 
            string[] fileNames = e.Info.GetAttachemtFileNames();
            if (fileNames.Length == 0)
            {
                _offerService.AppManager.SendMessage("Нет вложений", "Ошибка", MessageLevel.Error, false, false);
                return;
            }

            // With no document, one is created from the only attachment or from the one the user
            // picks; cancelling the pick or getting a null document leaves the message unseen.
            if (documents.Length == 0)
            {
                if (fileNames.Length == 1)
                {
                    IOfferDocument document = this.OfferSrv.CreateDocumentFromMailInfo(e.Info, fileNames[0]);
                    if (document != null)
                    {
                        SetSeen(e.Info);
                        this.OfferSrv.VisualManager.ShowOfferDocument(document);
                    }
                }
                else if (fileNames.Length > 1)
                {
                    string fileName;
                    if (InputUtils.SelectString(fileNames, PMLibWinForms.Properties.Resources.strFileSelect, PMLibWinForms.Properties.Resources.strFileSelectFroMailDescription, out fileName) == true)
                    {
                        IOfferDocument document = this.OfferSrv.CreateDocumentFromMailInfo(e.Info, fileName);
                        if (document != null)
                        {
                            SetSeen(e.Info);
                            this.OfferSrv.VisualManager.ShowOfferDocument(document);
                        }
                    }
                }
                return;
            }
            else if (documents.Length > 1)
            {
                // More than one document for the partner leaves no single target, so nothing is
                // updated.
                _offerService.AppManager.SendMessage("Неоднозначный выбор документа назначения", "Ограничение", MessageLevel.Warning, false, false);
                return;
            }
            // Only reached with exactly one document. For example, with 3 attachments the user
            // picks one and documents[0] is updated from it.
            if (fileNames.Length > 1)
            {
                string fileName;
                if (InputUtils.SelectString(fileNames, PMLibWinForms.Properties.Resources.strFileSelect, PMLibWinForms.Properties.Resources.strFileSelectFroMailDescription, out fileName))
                {
                    this.OfferSrv.UpdateDocumentFromMailInfo(e.Info, documents[0], fileName);
                    SetSeen(e.Info);
                }
            }
            else
            {
                this.OfferSrv.UpdateDocumentFromMailInfo(e.Info, documents[0], fileNames[0]);
                SetSeen(e.Info);
            }
        }
    }
}
