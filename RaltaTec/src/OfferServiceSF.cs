/*
 * Keeps offer documents as files in a shared folder: each title is a one-row XML file named by the
 * document's numeric id with the .otxml extension. With UseInternalFiles, each document's rows are
 * also cached as an id-named .ptxt file in the local data path and copied to the shared folder.
 * ValidateSharedFolder resolves SharedFolder, reading it from the file named by
 * SharedFolderFileDirect while it is empty, and the title save and read methods call it before
 * they touch the folder. ReadStoredDocuments rebuilds the offer list from every title file and
 * refreshes stale local caches by comparing creation times, which SaveDocumentSource stamps when
 * it writes a cache.
 */
using System;
using System.IO;
using GingerCore;
using GingerCore.Config;
using System.Data;

namespace RaltaTec
{
    public class OfferServiceSF: OfferService
    {
        /// <summary>
        /// Resolved by ValidateSharedFolder; once it is non-empty, SharedFolderFileDirect is no
        /// longer read.
        /// </summary>
        public string SharedFolder { set; get; }

        /// <summary>
        /// Name of a file in the data path whose trimmed text is the shared folder path; read only
        /// while SharedFolder is empty.
        /// </summary>
        [ConfigurableAttribute()]
        public string SharedFolderFileDirect { set; get; }

        /// <summary>
        /// When true, document rows are written to and read from .ptxt cache files instead of being
        /// loaded from the source on each read.
        /// </summary>
        [ConfigurableAttribute()]
        public bool UseInternalFiles { set; get; }

        /// <summary>
        /// The controller type comes from the configured document for DocumentTypeID, or a plain
        /// OfferDocument is used when none is configured. The values controller must have PartnerID
        /// and MethodID fields, since their formatters are set here.
        /// </summary>
        private IOfferDocument InitEmptyDocument()
        {
            IOfferDocument doc;
            ConfigDocument configDocument = _appManager.ConfigManager.Documents.Find(DocumentTypeID);
            if (configDocument != null)
                doc = _appManager.Factory.CreateObject(configDocument.ControllerTypeName) as IOfferDocument;
            else
                doc = new OfferDocument();
            doc.Service = this;
            doc.SetAppManager(_appManager, configDocument);
            doc.ValuesController["PartnerID"].Field.Formatter = AppManager.GetEntityFormatter(PartnerEntityID);
            doc.ValuesController["MethodID"].Field.Formatter = _methodExRateFormatter;
            return doc;
        }

        /// <summary>
        /// Writes the document's values as the single row of a table shaped by
        /// ProduceDocumentsTable, without schema, so ReadDocumentFromFile must read it back into a
        /// table of the same shape. A write error is reported and gives false.
        /// </summary>
        private bool WriteTitleToFile(IOfferDocument doc, string fileName)
        {
            DataTable table = ProduceDocumentsTable(); ;
            DataRow row = table.NewRow(); ;
            doc.ValuesController.FillDataRow(row);
            table.Rows.Add(row);
            table.AcceptChanges();
            try
            {
                table.WriteXml(fileName, XmlWriteMode.IgnoreSchema);
            }
            catch (Exception e)
            {
                _appManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.error);
                return false;
            }
            DataUtils.EmptyDataTable(table);
            table.Dispose();
            return true;
        }

        /// <summary>
        /// Only the first row is used, and the id comes from the file name: 42.otxml sets
        /// DocumentID 42, while offer.otxml is rejected after the file has been read. Each failure
        /// is reported and returns false, and doc is changed only on success.
        /// </summary>
        private bool ReadDocumentFromFile(IOfferDocument doc, string fileName)
        {
            DataTable table = ProduceDocumentsTable(); ;
            try
            {
                table.ReadXml(fileName);
            }
            catch(Exception e)
            {
                _appManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.error);
                return false;
            }
            if (table.Rows.Count == 0)
            {
                _appManager.SendMessage("File '" + fileName + "' is empty!", GetDisplayName(), MessageLevel.error);
                return false;
            }
            int docID;
            if (int.TryParse(Path.GetFileNameWithoutExtension(fileName), out docID))
            {
                doc.SetDocumentID(docID);
                doc.ValuesController.SetRowValues(table.Rows[0]);
            }
            else
            {
                _appManager.SendMessage("File name '" + fileName + "' is not valid!", GetDisplayName(), MessageLevel.error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each failure is reported and returns false. A path read from the file in the data path
        /// is stored even when that folder then proves missing, so later calls go straight to the
        /// existence check.
        /// </summary>
        private bool ValidateSharedFolder()
        {
            if (string.IsNullOrEmpty(SharedFolder))
            {
                if (string.IsNullOrEmpty(SharedFolderFileDirect))
                {
                    _appManager.SendMessage("File for direct to shared folder in configuration is missing!", GetDisplayName(), MessageLevel.error);
                    return false;
                }
                string fileDirect = Path.Combine(GetDataPath(), SharedFolderFileDirect);
                if (File.Exists(fileDirect))
                    SharedFolder = File.ReadAllText(fileDirect).Trim();
                else
                {
                    _appManager.SendMessage("Configuration file for access shared folder '" + fileDirect + "' not found!", GetDisplayName(), 
                        MessageLevel.error);
                    return false;
                }
            }
            if (!Directory.Exists(SharedFolder))
            {
                _appManager.SendMessage("Folder '" + SharedFolder + "' not found", GetDisplayName(), MessageLevel.error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The id comes from ConfigManager.NewID, and no file is written until
        /// SaveNewDocumentTitle.
        /// </summary>
        public override IOfferDocument CreateDocument()
        {
            IOfferDocument result = InitEmptyDocument();
            result.SetDocumentID(_appManager.ConfigManager.NewID());
            result.ExtendedSource = true;
            return result;
        }

        /// <summary>
        /// Refuses an id whose title file already exists, so a new document never overwrites
        /// another; the document joins the offer list only after the write succeeds.
        /// </summary>
        public override bool SaveNewDocumentTitle(IOfferDocument doc)
        {
            if (!ValidateSharedFolder())
                return false;
            string fileName = Path.Combine(SharedFolder, doc.DocumentID.ToString() + ".otxml");
            if (File.Exists(fileName))
            {
                _appManager.SendMessage("Offer with id '" + doc.DocumentID.ToString() + "' already exists", GetDisplayName(), MessageLevel.error);
                return false;
            }
            bool result = WriteTitleToFile(doc, fileName);
            if (result)
                AddOfferToList(doc, true);
            return result;
        }

        /// <summary>
        /// Updates only an existing title file; a missing file fails, and it fails without a
        /// message when the document is not in OfferDocuments.
        /// </summary>
        public override bool SaveDocumentTitle(IOfferDocument doc)
        {
            if (!ValidateSharedFolder())
                return false;
            string fileName = Path.Combine(SharedFolder, doc.DocumentID.ToString() + ".otxml");
            if (!File.Exists(fileName))
            {
                // A new price list's mapping is kept by the create dialog before SaveNewDocumentTitle writes its title
                if (!OfferDocuments.ContainsID(doc))
                    return false;
                _appManager.SendMessage("Offer with id '" + doc.DocumentID.ToString() + "' not found!", GetDisplayName(), MessageLevel.error);
                return false;
            }
            return WriteTitleToFile(doc, fileName);
        }

        private string GetDocumentInternalFileName(IOfferDocument doc)
        {
            return doc.DocumentID.ToString() + ".ptxt";
        }

        /// <summary>
        /// Copies the source into the shared folder under its own file name unless it already is
        /// that path, compared case-insensitively. This method uses SharedFolder as already
        /// resolved and does not call ValidateSharedFolder.
        /// </summary>
        public override bool SaveDocumentSource(IOfferDocument doc, string sourceFileName)
        {
            doc.SourceFileName = Path.Combine(SharedFolder, Path.GetFileName(sourceFileName));
            if (!doc.SourceFileName.Equals(sourceFileName, StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    File.Copy(sourceFileName, doc.SourceFileName, true);
                }
                catch (Exception e)
                {
                    _appManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.error);
                    // Restores the caller's path so the document does not point at a file that was
                    // not copied.
                    doc.SourceFileName = sourceFileName;
                    return false;
                }
            }
            // The cache is written locally first and then copied to the shared folder. Both copies
            // get the current time as creation time, which CopyInternalFileIfRequied compares when
            // documents are read. A failure to set the time is only a warning, but a failed copy
            // returns false even though the source was already copied.
            if (UseInternalFiles)
            {
                string internalFileName = GetDocumentInternalFileName(doc);
                string localInternalFile = Path.Combine(GetDataPath(), internalFileName);
                
                doc.Rows.WriteToInternalFile(localInternalFile);
                try
                {
                    FileInfo info = new FileInfo(localInternalFile);
                    info.CreationTime = DateTime.Now;
                }
                catch(Exception e)
                {
                    AppManager.SendMessage(e.Message, doc.PartnerName + " (локально)", MessageLevel.warning);
                }

                
                string sharedInternalFile = Path.Combine(SharedFolder, internalFileName);
                try
                {
                    File.Copy(localInternalFile, sharedInternalFile, true);
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.error);
                    return false;
                }
                try
                {
                    FileInfo info = new FileInfo(sharedInternalFile);
                    info.CreationTime = DateTime.Now;
                }
                catch (Exception e)
                {
                    AppManager.SendMessage(e.Message, doc.PartnerName + " (общая папка)", MessageLevel.warning);
                }
            }
            return true;
        }

        /// <summary>
        /// The list is cleared first, so a folder that fails validation leaves it empty. A file
        /// that fails to read is skipped after its error message.
        /// </summary>
        public override void ReadStoredDocuments()
        {
            ClearOffersList();
            if (!ValidateSharedFolder())
                return;
            string[] fileNames = Directory.GetFiles(SharedFolder, "*.otxml");
            for (int i = 0; i < fileNames.Length; i++)
            {
                IOfferDocument doc = InitEmptyDocument();
                if (ReadDocumentFromFile(doc, fileNames[i]))
                {
                    CopyInternalFileIfRequied(doc);
                    AddOfferToList(doc, true);
                }
            }
        }

        /// <summary>
        /// Gives the local copy the shared file's creation time, so the next comparison finds them
        /// equal and does not copy again. Errors are reported as warnings only.
        /// </summary>
        private void UpdateLocalInternalFile(string remoteFilename, string localFileName, DateTime creationDate)
        {
            try
            {
                File.Copy(remoteFilename, localFileName, true);
                FileInfo info = new FileInfo(localFileName);
                info.CreationTime = creationDate;
            }
            catch (Exception e)
            {
                AppManager.SendMessage(e.Message, Path.GetFileName(localFileName), MessageLevel.warning);
            }
        }

        /// <summary>
        /// Copies the shared cache over the local one when the local file is missing or older by
        /// creation time: with shared 10:05 and local 10:00 it copies, and a local file created at
        /// or after the shared one is kept. Runs whether or not UseInternalFiles is set, and does
        /// nothing when there is no shared cache.
        /// </summary>
        private void CopyInternalFileIfRequied(IOfferDocument doc)
        {
            string internalFileName = GetDocumentInternalFileName(doc);
            string localInternalFile = Path.Combine(GetDataPath(), internalFileName);
            string sharedInternalFile = Path.Combine(SharedFolder, internalFileName);
            if (!File.Exists(sharedInternalFile))
                return;
            FileInfo sharedInfo = new FileInfo(sharedInternalFile);
            DateTime sharedCreationTime = sharedInfo.CreationTime;
            if (!File.Exists(localInternalFile))
            {
                UpdateLocalInternalFile(sharedInternalFile, localInternalFile, sharedCreationTime);
                return;
            }
            FileInfo localInfo = new FileInfo(localInternalFile);
            if (sharedCreationTime > localInfo.CreationTime)
            {
                UpdateLocalInternalFile(sharedInternalFile, localInternalFile, sharedCreationTime);
                return;
            }
        }

        /// <summary>
        /// Only the title file is removed; the cache and source files stay. SharedFolder is used as
        /// already resolved. File.Delete does not throw for a missing file, so an already-removed
        /// title still succeeds. The view is closed and the rows unloaded before the document
        /// leaves the list and the tree is refreshed.
        /// </summary>
        public override bool DeleteDocument(IOfferDocument document)
        {
            string fileName = Path.Combine(SharedFolder, document.DocumentID.ToString() + ".otxml");
            try
            {
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                _appManager.SendMessage(e.Message, GetDisplayName(), MessageLevel.error);
                return false;
            }
            VisualManager.CloseOfferDocument(document);
            UnloadDocumentRows(document);
            RemoveOfferFromList(document);
            VisualManager.UpdateOffersTree();
            return true;
        }

        /// <summary>
        /// Reports success without writing anything, since titles are written one document at a
        /// time.
        /// </summary>
        public override bool SaveDocumentTitles()
        {
            return true;
        }

        /// <summary>
        /// Engine data is always loaded; the offer journal is shown only when a VisualManager is
        /// present.
        /// </summary>
        public override void RunStartWorkMethods()
        {
            LoadEngineData();
            if (VisualManager == null)
                return;
            ShowOfferJournal();
        }

        /// <summary>
        /// Always returns true; the outcome is in result. With UseInternalFiles only the local
        /// cache is read, and a missing or unreadable cache gives casheMissing. Otherwise rows are
        /// loaded from the source, after which a collection is forced and the document's index is
        /// reset.
        /// </summary>
        public override bool TryReadDocumentRows(IOfferDocument doc, out OfferLoadResult result)
        {
            result = OfferLoadResult.sourceNotExists;
            if (UseInternalFiles)
            {
                string path=Path.Combine(GetDataPath(), GetDocumentInternalFileName(doc));
                if (File.Exists(path))
                {
                    try
                    {
                        result = doc.Rows.ReadInternalFile(path);
                    }
                    catch (Exception e)
                    {
                        result = OfferLoadResult.casheMissing;
                        AppManager.SendMessage(e.Message, doc.PartnerName, MessageLevel.warning);
                    }
                }
                else
                    result = OfferLoadResult.casheMissing;
            }
            else
            {
                result = LoadSourceInDocumentRows(doc, true);
                GC.Collect();
                doc.ResetIndex();
            }
            return true;
        }

        /// <summary>
        /// Created once and reused. An empty type name, or a configured type that the factory does
        /// not turn into an IOrderManager, falls back to OrderManagerFileCommon.
        /// </summary>
        protected override IOrderManager GetOrderManager()
        {
            if (_orderManager == null)
            {
                if (!string.IsNullOrEmpty(OrderManagerTypeName))
                    _orderManager = AppManager.Factory.CreateObject(OrderManagerTypeName) as IOrderManager;
                else
                    _orderManager = new OrderManagerFileCommon();
                if (_orderManager == null)
                    _orderManager = new OrderManagerFileCommon();
            }
            return _orderManager;
        }
    }
}
