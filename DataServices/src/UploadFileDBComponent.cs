/*
 * Lets the user pick a file and sends its content to a configured command, together with the
 * current document's key. InitInstanceProperties checks the configuration first. Execute builds a
 * new context from the document key, ExecuteContext, the file content and an optional file name,
 * runs the command, and can reload the document. SetDocument must be called before Execute,
 * because Execute reads Document.KeyFieldName and Document.DocumentID.
 */
using System;
using System.Linq;
using System.Text;
using GingerCore;
using GingerCore.Config;
using System.IO;

namespace DataServices
{
    [ConfigDescription("Загрузка исходного файла в документ")]
    public class UploadFileDBComponent : GingerComponentBase,IGingerDocumentExecutableComponent
    {
        /// <summary>
        /// Extra parameters that are joined into the context of every Execute call. The instance is
        /// kept across calls.
        /// </summary>
        private GingerContext _executeContext = new GingerContext();

        /// <summary>
        /// Reports a configuration error and returns false when the upload command id is not found
        /// or the content parameter name is empty.
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            if (AppManager.ConfigManager.Commands.Find(UploadCommandID) == null)
            {
                AppManager.SendConfigurationError("Не найдена команда загрузки");
                return false;
            }
            if (string.IsNullOrEmpty(FileContentParameterName))
            {
                AppManager.SendConfigurationError("Не указан параметр для передачи содержимого файла");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Overridable hook for the file-name parameter. By default it keeps only the name and
        /// extension, so "C:\in\data.csv" becomes "data.csv".
        /// </summary>
        protected virtual string GetFileNameParameterValue(string fileName)
        {
            return Path.GetFileName(fileName);
        }

        [Configurable]
        public string FileFilter { get; set; }

        [Configurable(typeof(ConfigCommand))]
        public int UploadCommandID { get; set; }

        [Configurable]
        public string FileContentParameterName { get; set; }
        [Configurable]
        public string FileNameParameterName { get; set; }

        /// <summary>
        /// When true, the file is sent as a byte array. Otherwise it is read as text.
        /// </summary>
        [Configurable]
        public bool BinaryStorage { get; set; }

        /// <summary>
        /// A value above zero selects the text encoding. Zero or a negative value uses
        /// File.ReadAllText's default decoding.
        /// </summary>
        [Configurable]
        public int CodePage { get; set; }

        [Configurable]
        public bool ReloadDocumentAfterExecute { get; set; }

        [Configurable]
        [PropertyDefaultValue(false)]
        public bool LockOnRegistered { get; set; }

        #region Implementation of IGingerDocumentExecutableComponent
        public IGingerDocument Document { get; private set; }

        #endregion

        #region Implementation of IGingerExecutableComponent

        public GingerContext ExecuteContext
        {
            get { return _executeContext; }
        }

        public bool ExecuteResult
        {
            get;
            private set;
        }

        public void Execute()
        {
            // Reset first so that a cancelled or failed run reports false.
            ExecuteResult = false;            
            string fileName;
            // Returns quietly when the user cancels the file dialog.
            if (!AppManager.VisualComponentsManager.SelectFile(FileFilter, out fileName, null)) return;

            // A fresh context is built for each call, so parameters from earlier runs do not carry
            // over apart from those in ExecuteContext.
            GingerContext context = new GingerContext();            
            context.Add(Document.KeyFieldName, Document.DocumentID);
            context.Join(ExecuteContext);
            try
            {
                if (BinaryStorage)
                {
                    context.Add(FileContentParameterName, File.ReadAllBytes(fileName));
                }
                else
                {
                    if (CodePage > 0)
                        context.Add(FileContentParameterName, File.ReadAllText(fileName, System.Text.Encoding.GetEncoding(CodePage)));
                    else
                        context.Add(FileContentParameterName, File.ReadAllText(fileName));
                }
            }
            catch (Exception e)
            {
                // Read failures end the run before the command executes, such as a missing file,
                // denied access or an unknown code page passed to Encoding.GetEncoding.
                AppManager.SendMessage(e, GetDisplayName(), MessageLevel.Error);
                return;
            }

            // The file-name parameter is added only when its name is configured.
            if (!string.IsNullOrEmpty(FileNameParameterName))
            {
                context.Add(FileNameParameterName, GetFileNameParameterValue(fileName));
            }

            // If the command fails, no message is sent here and ExecuteResult stays false. On
            // success the document is reloaded, when requested, before the success message.
            if (AppManager.ExecuteCommand(UploadCommandID, context))
            {
                if (ReloadDocumentAfterExecute) Document.LoadData(); 
                AppManager.SendMessage("Файл успешно загружен", GetDisplayName());
                ExecuteResult = true;
            }
        }
        #endregion

        #region Implementation of IGingerDocumentComponent
        public void SetDocument(IGingerDocument value)
        {
            Document = value;
        }
        #endregion
    }
}
