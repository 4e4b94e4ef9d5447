/*
 * Keeps the source file of each offer document in a folder under the application home path, named
 * after the document ID with the original extension, and copies it back out on request. SaveSource
 * replaces whatever files the document already had there, WriteSource copies the stored file to a
 * given path or to the user's Personal folder, and GetSourceBytes reads it into memory. The
 * lookups find the stored file through the same DocumentID pattern and succeed only when exactly
 * one file matches it. InitInstanceProperties rejects an empty SourcePath and creates the folder,
 * so it must succeed before the other members are used.
 */
using GingerCore;
using GingerCore.Config;
using System;
using System.IO;

namespace RaltaTec
{
    /// <summary>
    /// Представляет компонент для чтения и записи исходного файла предложения
    /// </summary>
    [ConfigDescription("Компонент для чтения / записи файлов исходных прайс-листов в папку хранения.")]
    public class OfferSourceManagerFile : GingerCore.GingerComponentBase, IOfferSourceManager
    {
        /// <summary>
        /// Путь относительно домашней папки для хранения исходных файлов прайс-листов
        /// </summary>
        [Configurable]
        [PropertyDescription("Директория в домашней папке для хранения файлов")]
        public string SourcePath { get; set; }

        /// <summary>
        /// Команда для инплейс-редактирования имени файла
        /// </summary>
        [Configurable(typeof(ConfigCommand))]
        [ConfigCommandMethod(CommandMethod.InplaceEditCommand)]
        [PropertyDescription("Команда (редактор по месту) для записи исходного имени файла")]
        public int SaveSourceFileNameCommandID { get; set; }

        /// <summary>
        /// Название поля в документе для записи исходного имени файла
        /// </summary>
        [Configurable]
        [PropertyDescription("Название поля в документе с именем исходного файла")]
        public string DataFieldNameFileName { get; set; }

        #region IOfferSourceManager members
        public bool SaveSource(string fileName, IOfferDocument document)
        {
            // копируем новый файл во временный до удаления старых
            string tempFileName;
            // The incoming file is copied to a temporary file first, so it survives even when
            // fileName is itself one of the stored files deleted below; any failure is reported
            // and the method returns false.
            try
            {
                tempFileName = Path.GetTempFileName();
                File.Copy(fileName, tempFileName, true);
            }
            catch (Exception e)
            {
                this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.Error);
                return false;
            }
            // удаление старых
            try
            {
                // Deletions can partly succeed: if one delete throws, earlier matches are already
                // gone when the method returns false.
                string sname = document.DocumentID.ToString() + ".*";
                foreach (var srcfile in Directory.GetFiles(GetSourcePath(), sname))
                {
                    File.Delete(srcfile);
                }
            }
            catch (Exception e)
            {
                this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.Error);
                return false;
            }
            // определяем имя нового файла
            string destFileName = document.DocumentID.ToString() + Path.GetExtension(fileName);
            destFileName = Path.Combine(GetSourcePath(), destFileName);
            // копируем его в папку
            try
            {
                File.Move(tempFileName, destFileName);
            }
            catch (Exception e)
            {
                this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.Error);
                return false;
            }
            // 0 means no command is configured; the in-place edit's outcome does not affect the
            // returned true.
            if (this.SaveSourceFileNameCommandID != 0)
            {
                this.AppManager.ExecuteInplaceEdit(this.SaveSourceFileNameCommandID, document.DocumentID, Path.GetFileName(fileName));
            }
            return true;
        }

        public bool WriteSource(IOfferDocument document, string fileName = null)
        {
            // Without exactly one stored file the method reports an error and returns false before
            // touching any target.
            string srcFileName = GetSourceFile(document);
            if (String.IsNullOrWhiteSpace(srcFileName))
            {
                this.AppManager.SendMessage("Исходный файл не найден", this.GetDisplayName(), MessageLevel.Error);
                return false;
            }

            string dstFileName;
            // With an explicit target, an existing file there is deleted first because the Copy
            // call below has no overwrite flag and would throw otherwise.
            if (!String.IsNullOrEmpty(fileName))
            {
                if (File.Exists(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception e)
                    {
                        this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.Error);
                        return false;
                    }
                }
                try
                {
                    File.Copy(srcFileName, fileName);
                }
                catch (Exception e)
                {
                    this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.Error);
                    return false;
                }
                return true;   
            }
            else
            {
                // Without a target, the copy goes to the user's Personal folder under the name
                // kept in the configured document field, or under the storage name such as 42.xlsx
                // when that name is empty, overwriting any file of that name.
                string sourceFileName = GetStoredFileName(document);
                if (String.IsNullOrEmpty(sourceFileName)) sourceFileName = Path.GetFileName(srcFileName);
                dstFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), sourceFileName);
                try
                {
                    File.Copy(srcFileName, dstFileName, true);
                }
                catch (Exception e)
                {
                    this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.Error);
                    return false;
                }
                return true;     
            }            
        }

        /// <summary>
        /// Содержимое исходного файла документа
        /// </summary>
        /// <param name="document">документ</param>
        /// <returns>null если файл не найден</returns>
        public byte[] GetSourceBytes(IOfferDocument document)
        {
            string srcFileName = GetSourceFile(document);
            if (String.IsNullOrEmpty(srcFileName)) return null;
            // No exception handling here, so read errors reach the caller instead of being
            // reported through AppManager.
            return File.ReadAllBytes(srcFileName);
        }
        #endregion IOfferSourceManager members

        #region utilites
        /// <summary>
        /// Путь к папке хранения
        /// </summary>
        private string GetSourcePath()
        {
            // SourcePath is combined with AppManager.HomePath; per Path.Combine, a rooted
            // SourcePath would be used on its own.
            return Path.Combine(AppManager.HomePath, this.SourcePath);
        }

        /// <summary>
        /// Имя файла (с полным путем) с одноименным именем
        /// </summary>
        /// <param name="document">документ</param>
        private string GetSourceFile(IOfferDocument document)
        {
            string sname = document.DocumentID.ToString() + ".*";
            string[] files = Directory.GetFiles(GetSourcePath(), sname);
            // Zero matches and several matches both yield an empty string, which every caller
            // treats as no stored file.
            if (files.Length != 1) return string.Empty;
            return files[0];
        }

        /// <summary>
        /// Имя файла из конфигурации
        /// </summary>
        /// <param name="document">документ</param>
        private string GetStoredFileName(IOfferDocument document)
        {
            // Empty is returned when no field name is configured or the document's values lack
            // that field.
            if (string.IsNullOrWhiteSpace(this.DataFieldNameFileName)) return string.Empty;
            if (!document.ValuesController.Contains(this.DataFieldNameFileName)) return string.Empty;
            return document.ValuesController[this.DataFieldNameFileName].ValueAsString();
        }

        #endregion

        #region ovberrides
        /// <summary>
        /// Инициализация, вызванная после установки конфигурации
        /// </summary>
        protected override bool InitInstanceProperties()
        {
            // проверка папки хранения
            if (string.IsNullOrWhiteSpace(this.SourcePath))
            {
                this.AppManager.SendConfigurationError("Не указана папка для хранения файлов в домашней директории");
                return false;
            }

            // заодно и создадим папку при необходимости
            string srcPath = GetSourcePath();
            // The storage folder is created here once, so SaveSource and GetSourceFile list it
            // without checking that it exists; a creation failure is reported and fails
            // initialization.
            if (!Directory.Exists(srcPath))
            {
                try
                {
                    Directory.CreateDirectory(srcPath);
                }
                catch (Exception e)
                {
                    this.AppManager.SendMessage(e, this.GetDisplayName(), MessageLevel.Error);
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
