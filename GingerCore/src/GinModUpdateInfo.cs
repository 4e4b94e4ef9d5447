/*
 * Describes one downloadable update file and decides whether it should be fetched and where its
 * bytes are written. UpdateExistInfo inspects the installed file at the resolved target path and
 * preselects the download when that file is missing, older by date or lower in version.
 * WriteSource then writes the bytes. Custom targets go straight to their path. Home and app
 * targets are staged under the TmpUpdates folder in the application's bin directory, inside an App
 * or Home subfolder. The app manager passed to the constructor supplies both base paths.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace GingerCore
{
    public class GinModUpdateInfo
    {
        #region Constructor

        public GinModUpdateInfo(GingerAppManager appManager)
        {
            if(appManager == null)
            {
                throw new Exception("App manager requied");
            }
            _appManager = appManager;
        }

        #endregion

        #region Private Fields

        static string TMP_APP_SUBFOLDER = "App";
        static string TMP_HOME_SUBFOLDER = "Home";
        private GingerAppManager _appManager;
        public const string TmpPathName = "TmpUpdates";

        #endregion

        #region Read only properties

        /// <summary>
        /// Home and app targets combine base path, TargetFolder and TargetFileName; for example,
        /// HomePath "C:\h", folder "mods" and name "a.dll" give "C:\h\mods\a.dll". For any other
        /// target kind, TargetFolder alone is taken as the full file name.
        /// </summary>
        private string GetTargetFullFileName()
        {
            if(TargetPath == GinModUpdatePath.home)
            {
                return Path.Combine(Path.Combine(_appManager.HomePath, TargetFolder), TargetFileName);
            }
            else if(TargetPath == GinModUpdatePath.app)
            {
                return Path.Combine(Path.Combine(_appManager.BinPath, TargetFolder), TargetFileName);
            }
            else
            {
                return TargetFolder;
            }
        }

        /// <summary>
        /// Staging folder: BinPath\TmpUpdates, with TargetFolder appended when it is set.
        /// </summary>
        private string GetTempDir()
        {
            string tmpDir = Path.Combine(_appManager.BinPath, TmpPathName);
            if (!String.IsNullOrEmpty(TargetFolder))
            {
                tmpDir = Path.Combine(tmpDir, TargetFolder);
            }
            return tmpDir;
        }

        /// <summary>
        /// Both paths are resolved to absolute form first, so ".." segments count. The base gets
        /// exactly one trailing separator, so a sibling such as "TmpUpdatesOld" fails the prefix
        /// test. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// When both strings parse, they are compared as System.Version, so "1.10" ranks above
        /// "1.9". Otherwise a culture-aware string comparison decides, in which null sorts before
        /// any other string.
        /// </summary>
        private static int CompareVersions(string a, string b)
        {
            Version va, vb;
            if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
            {
                return va.CompareTo(vb);
            }
            return String.Compare(a, b);
        }

        /// <summary>
        /// Staged file path; for example, an app target with folder "mods" and name "a.dll" gives
        /// BinPath\TmpUpdates\mods\App\a.dll.
        /// </summary>
        private string GetTargetTemporaryFielName()
        {
            string tmpDir = GetTempDir();
            if (TargetPath == GinModUpdatePath.app)
            {
                tmpDir = Path.Combine(tmpDir, TMP_APP_SUBFOLDER);
            }
            else if (TargetPath == GinModUpdatePath.home)
            {
                tmpDir = Path.Combine(tmpDir, TMP_HOME_SUBFOLDER);
            }
            return Path.Combine(tmpDir, TargetFileName);
        }

        #endregion

        #region Properties

        public int ID { get; set; }
        public string TargetFileName { get; set; }
        public byte[] FileSource { get; set; }
        public string FileDescription { get; set; }
        public string TargetFolder { get; set; }
        public DateTime FileDate { get; set; }
        public string FileVersion { get; set; }
        public GinModUpdatePath TargetPath { get; set; }
        public bool SelectedForDownload { get; set; }
        public IUpdatesAdapter UpdateAdapter { get; set; }

        public bool TargetExists { get; private set; }
        public string TargetVersion { get; private set; }
        public DateTime? TargetDate { get; private set;}

        #endregion

        #region Methods

        /// <summary>
        /// Clears SelectedForDownload first, then sets it if any test calls for the update. It also
        /// refreshes TargetExists, TargetDate and TargetVersion from the file on disk.
        /// </summary>
        public void UpdateExistInfo()
        {
            string fullName = GetTargetFullFileName();
            SelectedForDownload = false;
            TargetExists = System.IO.File.Exists(fullName);
            if(TargetExists)
            {
                System.IO.FileInfo targetInfo = new System.IO.FileInfo(fullName);
                // Uses the file's creation time, not its last write time, for the date test.
                TargetDate = targetInfo.CreationTime;

                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(fullName);
                TargetVersion = myFileVersionInfo.FileVersion;

                if (TargetDate != null)
                {
                    if (TargetDate < FileDate)
                    {
                        // Update is nesecerry by file date. But still used may update anyway.
                        SelectedForDownload = true;
                    }
                }
                // The date test and the version test act independently, and either one selects the
                // file. When the installed file carries no version string, the fallback comparison
                // ranks it below any non-null FileVersion, so the file is selected.
                if(CompareVersions(TargetVersion, FileVersion) < 0)
                {
                    SelectedForDownload = true;
                }
            }
            else
            {
                TargetVersion = String.Empty;
                TargetDate = null;
                SelectedForDownload = true;
            }
        }

        /// <summary>
        /// Returns false without writing when there is no content. It also returns false on any
        /// error, after reporting the error at critical level through the update adapter's app
        /// manager.
        /// </summary>
        public bool WriteSource()
        {
            if(FileSource == null)
            {
                return false;
            }
            if (TargetPath == GinModUpdatePath.custom)
            {
                try
                {
                    File.WriteAllBytes(GetTargetFullFileName(), FileSource);
                }
                catch (Exception ex)
                {
                    UpdateAdapter.AppManager.SendMessage(ex.Message, this.TargetFileName, MessageLevel.critical, false);
                    return false;
                }
            }
            else
            {
                // В папку темп
                try
                {
                    string tmpFileName = GetTargetTemporaryFielName();
                    // The staged path is checked against the TmpUpdates root before any folder is
                    // created. A name or folder whose ".." segments resolve outside that root
                    // raises an error here, and nothing is written.
                    if (!IsInsideFolder(tmpFileName, Path.Combine(_appManager.BinPath, TmpPathName)))
                    {
                        throw new IOException("Target file name is outside of the updates folder");
                    }
                    // Creates the staging folder first, then its App or Home subfolder. This
                    // rebuilds the same path GetTargetTemporaryFielName produced, so the file
                    // lands in the folder just created.
                    string dir = GetTempDir();
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    if(TargetPath == GinModUpdatePath.home)
                    {
                        dir = Path.Combine(dir, TMP_HOME_SUBFOLDER);
                    }
                    else if(TargetPath == GinModUpdatePath.app)
                    {
                        dir = Path.Combine(dir, TMP_APP_SUBFOLDER);
                    }
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.WriteAllBytes(tmpFileName, FileSource);
                }
                catch(Exception ex)
                {
                    UpdateAdapter.AppManager.SendMessage(ex.Message, this.TargetFileName, MessageLevel.critical, false);
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
