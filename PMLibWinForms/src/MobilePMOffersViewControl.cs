/*
 * Shows a list of price-list offers and lets the user pull each offer's file into the local offer
 * database, request a price list, or link an offer to a partner. Each row's icon is worked out
 * from the offer's state every time the cell is drawn, so actions end by invalidating rows and the
 * icon follows any change. Toolbar buttons, double clicks and the update routine branch on that
 * state. A new document is created when the partner has no price list yet; otherwise an existing
 * one is refreshed. Downloads always go into the offer service's data folder under a name that
 * GetDownloadName checks first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DataServices;
using GingerCore;
using GingerWinForms;
using RaltaTec;
using Properties = PMLibWinForms.Properties;

namespace PMLibWinForms
{
    public class MobilePMOffersViewControl : ListObjectGridControl
    {
        /// <summary>
        /// Unbound image column created in ResetColumns only when a partner service exists;
        /// Grid_CellValueNeeded fills it with the state icon.
        /// </summary>
        private DataGridViewImageColumn _stateColumn;

        /// <summary>
        /// Returns null both when no list is set and when the base list is not a MobilePMOfferList.
        /// </summary>
        private MobilePMOfferList GetMobilePMOfferList()
        {
            if(base.List == null) return null;
            return base.List as MobilePMOfferList;
        }

        /// <summary>
        /// Downloads the offer's file and refreshes the given document from it. If the document has
        /// no mapper for the file, or the mapper update returns false, the service's generic update
        /// from file runs instead. Either way the row is invalidated so the state icon is redrawn.
        /// Any existing file with the same name is deleted first so the download starts from
        /// nothing.
        /// </summary>
        private void UpdateOfferDB(MobilePMOffer offer, IOfferDocument doc) 
        {
            IOfferService service = doc.Service;
            if (service == null) return;            
            string downloadName = GetDownloadName(doc.Service.GetDataPath(), offer.price_name);
            if (downloadName == null)
            {
                doc.AppManager.SendMessage("Недопустимое имя файла: " + offer.price_name, "Ошибка получения файла", MessageLevel.Error);
                return;
            }
            if (File.Exists(downloadName)) File.Delete(downloadName);

            string ErrorString;
            if (!HttpUtils.DownloadFile(offer.link_to_file, downloadName, out ErrorString))
            {
                doc.AppManager.SendMessage(ErrorString, "Ошибка получения файла", MessageLevel.Error);                
                return;
            }

            // With no mapper the service's generic update is the only path available.
            if (!doc.HasMapper(downloadName))
            {
                service.ExecuteUpdateOfferFromFile(doc, downloadName);
                this.Grid.InvalidateRow(List.IndexOf(offer));
                return;
            }
            if (service.UpdateDocumentFromFile(doc, downloadName)) this.Grid.InvalidateRow(List.IndexOf(offer));
            else
            {
                service.ExecuteUpdateOfferFromFile(doc, downloadName);
                this.Grid.InvalidateRow(List.IndexOf(offer));
            }
        }

        /// <summary>
        /// Downloads the offer's file and creates a new offer document from it. The partner ID and
        /// offer date go in through a context keyed by the service's configured field names. The
        /// row is redrawn only when a document comes back.
        /// </summary>
        private void CreateOffer(MobilePMOffer offer)
        {
            IOfferService service = List.OfferService;
            if (service == null) return;
            string downloadName = GetDownloadName(List.OfferService.GetDataPath(), offer.price_name);
            if (downloadName == null)
            {
                service.AppManager.SendMessage("Недопустимое имя файла: " + offer.price_name, "Ошибка получения файла", MessageLevel.Error);
                return;
            }
            if (File.Exists(downloadName)) File.Delete(downloadName);

            string ErrorString;
            if (!HttpUtils.DownloadFile(offer.link_to_file, downloadName, out ErrorString))
            {
                service.AppManager.SendMessage(ErrorString, "Ошибка получения файла", MessageLevel.Error);                
                return;
            }
            GingerContext Context = new GingerContext();
            Context.Add(service.FieldNamePartnerID, offer.PartnerID);    
            Context.Add(service.FieldNameDocDate, offer.GetDate());
            IOfferDocument doc = service.ExecuteNewOfferFromFile(downloadName, Context);
            if (doc != null) this.Grid.InvalidateRow(List.IndexOf(offer));
        }

        /// <summary>
        /// Joins the file name onto the data folder and returns the joined path only if it resolves
        /// inside that folder, else null. Example: "C:\data" with "p.xls" resolves to
        /// "C:\data\p.xls", which starts with "C:\data\", so "C:\data\p.xls" is returned. With
        /// "..\p.xls" it resolves to "C:\p.xls", so null. An empty or null data folder is measured
        /// against the current directory.
        /// </summary>
        private static string GetDownloadName(string dataPath, string fileName)
        {
            string combined = Path.Combine(dataPath ?? string.Empty, fileName);
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(dataPath) ? "." : dataPath);
            // The trailing separator stops a sibling folder such as "C:\data2" from passing as
            // "C:\data".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) return null;
            return combined;
        }

        /// <summary>
        /// Sends the offer's access request with the account built from application variables and
        /// reports the reply. An empty reply counts as plain success. Otherwise the reply is read
        /// as XML: a false result from the error check shows its title as a warning, and a true
        /// result shows its description as info. Replies that fail to parse are shown as an error.
        /// </summary>
        private void SendRequest(MobilePMOffer offer)
        {
            MobilePMAccount acc = MobilePMAccount.CreateFromApplicationVaraiables(_appManager);
            if (acc == null) return;

            string response = MobilePMUtils.SendRequestURL(acc, offer.request_access);
            if (string.IsNullOrWhiteSpace(response)) 
            {
                _appManager.SendMessage("Запрос отправлен", "Запрос прайса", MessageLevel.Info);
                return;
            }
            
            try
            {                
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(response);
                string title, description;
                bool functionState = MobilePMUtils.CheckErrorNodeXML(xml, out title, out description);
                if (!functionState) _appManager.SendMessage(title, "Запрос прайса", MessageLevel.Warning);
                else _appManager.SendMessage(description, "Запрос прайса", MessageLevel.Info);
            }
            catch(Exception e)
            {
                _appManager.SendMessage(e, "Неверный ответ сервера", MessageLevel.Error);
                return;
            }
        }

        /// <summary>
        /// Maps each offer state to its icon; any state not listed falls back to the plain document
        /// icon.
        /// </summary>
        private Image GetImageByState(MobilePMOfferState state)
        {
            if (state == MobilePMOfferState.NewOfferDB) return Properties.Resources.document_add;
            else if (state == MobilePMOfferState.UpdatedToLastDB) return Properties.Resources.document_check;
            else if (state == MobilePMOfferState.PresentOffersDB) return Properties.Resources.document_error;
            else if (state == MobilePMOfferState.NotDefinePartner) return Properties.Resources.document_plain;
            else if (state == MobilePMOfferState.NotPresentOffersDB) return Properties.Resources.document_new;
            else return Properties.Resources.document_plain;
        }
       
        /// <summary>
        /// Sets up the grid for whole-row selection and hooks its events, then adds the
        /// single-offer load and update-all buttons. The dialog's OK/Cancel buttons and bottom
        /// panel are hidden.
        /// </summary>
        protected override void InitializeCustom()
        {
            Grid.RowHeadersVisible = false;
            Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Grid.CellContentClick += Grid_CellContentClick;
            Grid.CellValueNeeded += Grid_CellValueNeeded;
            Grid.CellDoubleClick += Grid_CellDoubleClick;

            ToolStripButton BtnUpdateCurrent = new ToolStripButton("Загрузить", Properties.Resources.document_text);
            BtnUpdateCurrent.ToolTipText = "Загрузить прайс-лист";
            BtnUpdateCurrent.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.toolStrip1.Items.Add(BtnUpdateCurrent);
            BtnUpdateCurrent.Click += BtnUpdateCurrent_Click;

            ToolStripButton BtnUpdateAuto = new ToolStripButton("Обновить все", Properties.Resources.document_add);
            BtnUpdateAuto.ToolTipText = "Запуститить автоматическую загрузку новых данных для известных прайс-листов";
            BtnUpdateAuto.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            this.toolStrip1.Items.Add(BtnUpdateAuto);
            BtnUpdateAuto.Click += BtnUpdateAuto_Click;

            this.btnOK.Visible = false;
            this.btnCancel.Visible = false;
            this.BottomPanel.Visible = false;
        }

        private void BtnUpdateCurrent_Click(object sender, EventArgs e)
        {
            if (Grid.CurrentCell == null) return;
            UpdateFromRow(Grid.CurrentCell.RowIndex);
        }
        
        /// <summary>
        /// Refreshes only offers in the NewOfferDB state, each against its own update document. The
        /// whole grid is redrawn afterwards because several rows may have changed.
        /// </summary>
        private void BtnUpdateAuto_Click(object sender, EventArgs e)
        {
            if(List.PartnerSerice == null || List.OfferService == null)
            {
                MessageBox.Show("Недоступен сервис прайс-листов или поставщиков");
                return;
            }
            foreach (MobilePMOffer offer in List)
            {                
                if (offer.GetState() == MobilePMOfferState.NewOfferDB) UpdateOfferDB(offer, offer.GetDocumentForUpdate());
            }
            this.Grid.Invalidate();
        }

        /// <summary>
        /// Runs the action that fits the row's state. With no partner it asks for one. With several
        /// matching documents it lets the user pick one by date. With no price list it offers to
        /// create one. When the stored list is already as new as the offer it asks before
        /// overwriting the first candidate. In the NewOfferDB state it updates straight away.
        /// Nothing happens when either service is missing.
        /// </summary>
        private void UpdateFromRow(int rowIndex)
        {
            if (List.PartnerSerice == null || List.OfferService == null) return;

            MobilePMOfferState state = List[rowIndex].GetState();

            if (state == MobilePMOfferState.NotDefinePartner)
            {
                MessageBox.Show("Укажите поставщика!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            else if (state == MobilePMOfferState.PresentOffersDB)
            {
                object selectedDocument;
                object[] offers = List[rowIndex].GetDocumentsToUpdate();

                if (InputUtils.SelectItemInList(offers, "Выберите прайс-лист", "Выберите прайс-лист для обновления", out selectedDocument, "DocumentDate"))
                {
                    UpdateOfferDB(List[rowIndex], (IOfferDocument)selectedDocument);
                }
            }
            else if (state == MobilePMOfferState.NotPresentOffersDB)
            {
                if (MessageBox.Show("Прайс - лист от этого поставщика отсутствует. Хотите добавить?", 
                    "Новый прайс-лист!", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    CreateOffer(List[rowIndex]);
                    return;
                }                
            }
            else if (state == MobilePMOfferState.UpdatedToLastDB)
            {
                
                if (MessageBox.Show("Дата загруженного прайс-листа в программе старше или равна дате предложения. Хотите перезаписать?" , 
                    "Внимание!", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
                {
                    UpdateOfferDB(List[rowIndex], List[rowIndex].GetDocumentsToUpdate()[0]);
                    return;
                }
            }
            else if (state == MobilePMOfferState.NewOfferDB)
            {
                UpdateOfferDB(List[rowIndex], List[rowIndex].GetDocumentForUpdate());
            }
        }
        
        /// <summary>
        /// A double click on the partner-name column opens partner selection, like a content click.
        /// On any other column it starts the state-based update.
        /// </summary>
        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= List.Count) return;
            
            if (Grid.Columns[e.ColumnIndex].DataPropertyName.Equals(MobilePMOffer.FIELD_PARTNERNAME))
            {
                Grid_CellContentClick(sender, e);                
                return;
            }
            UpdateFromRow(e.RowIndex);
        }

        /// <summary>
        /// Only the state column gets a value here; it has no data property, and the icon is
        /// recalculated on every request.
        /// </summary>
        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= List.Count) return;
            if (Grid.Columns[e.ColumnIndex].Equals(_stateColumn))
            {
                e.Value = GetImageByState(List[e.RowIndex].GetState());
            }
        }
        
        /// <summary>
        /// Link cells open the offer file, and request cells send the access request. Partner-name
        /// cells let the user choose a partner, and the link is made by registering the offer's
        /// contact e-mail with that partner. A null or DBNull choice changes nothing. A chosen ID
        /// of 0 only clears the e-mail of the current partner, if there is one. Any other ID clears
        /// the old partner's e-mail before giving the contact e-mail to the new one.
        /// </summary>
        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {            
            if (e.RowIndex < 0 || e.RowIndex >= List.Count) return;

            if (Grid.Columns[e.ColumnIndex].DataPropertyName.Equals(MobilePMOffer.FIELD_LINK))
            {
                ShellUtils.OpenFile(List[e.RowIndex].link_to_file);
                return;
            }

            if (Grid.Columns[e.ColumnIndex].DataPropertyName.Equals(MobilePMOffer.FIELD_REQUEST))
            {
                SendRequest(List[e.RowIndex]);
                return;
            }
            if (!Grid.Columns[e.ColumnIndex].DataPropertyName.Equals(MobilePMOffer.FIELD_PARTNERNAME)) return;
            
            object newPartnerID = List.PartnerSerice.SelectPartnerID();
            if (newPartnerID.IsNullOrDBNull()) return;
            if (newPartnerID.ValueAsLong() == 0)
            {
                if (List[e.RowIndex].PartnerID != null)
                {
                    List.PartnerSerice.AddEmailForPartner(List[e.RowIndex].PartnerID, string.Empty);
                    Grid.InvalidateRow(e.RowIndex);
                }
            }
            else
            {
                if(List[e.RowIndex].PartnerID != null) List.PartnerSerice.AddEmailForPartner(List[e.RowIndex].PartnerID, string.Empty);                
                List.PartnerSerice.AddEmailForPartner(newPartnerID, List[e.RowIndex].contact_email);
                Grid.InvalidateRow(e.RowIndex);
            }
        }

        /// <summary>
        /// Without a partner service the partner column is removed and no state column is added.
        /// Otherwise the state column is placed at display index 0 after the partner column, which
        /// moves the partner column to index 1. Freezing the partner column keeps it and the state
        /// column to its left from scrolling.
        /// </summary>
        protected override void ResetColumns()
        {
            base.ResetColumns();
            if (List.PartnerSerice == null)
            {
                Grid.Columns.Remove(GridUtils.GetGridColumnByDataProperty(Grid, @"PartnerName"));
                return;
            }
            
            DataGridViewColumn PartnerNameColumn = GridUtils.GetGridColumnByDataProperty(Grid, @"PartnerName");
            PartnerNameColumn.DisplayIndex = 0;
            _stateColumn = new DataGridViewImageColumn();
            Grid.Columns.Add(_stateColumn);
            _stateColumn.Width = 25;
            _stateColumn.Resizable = DataGridViewTriState.False;
            _stateColumn.DisplayIndex = 0;
            _stateColumn.ReadOnly = true;
            PartnerNameColumn.Frozen = true;
        }

        #region PublicMethods
        /// <summary>
        /// Typed view of the base list; the setter accepts any MobilePMOfferList and the getter
        /// casts back.
        /// </summary>
        public MobilePMOfferList List
        {
            get { return GetMobilePMOfferList(); }
            set { base.List = value; }
        }

        /// <summary>
        /// Stores the application manager that SendRequest uses for the account and for messages.
        /// </summary>
        public void SetManager(GingerAppManager appManager)
        {
            this._appManager = appManager;
        }
        #endregion PublicMethods
    }
}
