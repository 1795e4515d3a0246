/*
 * Runs a Windows Forms installer that finds the folders where host programs are installed and
 * unpacks bundled zip archives beside them and into per-user folders. MainForm_Load reads the
 * embedded settings.xml into lists of search targets, fixed folders and registry keys. Clicking
 * the install picture starts backgroundWorkerSearcher, which fills foldersForPluginInstalation;
 * its completion handler then starts backgroundWorker. That worker extracts all archives to a
 * temporary folder, runs a check pass that only looks for files held open by other processes, and
 * then deletes, recreates and fills each target. A KillProcessException from either pass lets
 * HandleError name the blocking programs and show the install button again, while Log buffers
 * lines until a log path is known.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace PluginInstallerWinForms
{
    /// <summary>
    /// Holds the configuration read at load time, the search results handed from the search worker
    /// to the install worker, and the UI state that both workers update through ProgressChanged.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Set from the settings variables in MainForm_Load. PluginName, SupportEmail and
        /// CompanyNameOfInstalledProducts are read by plain indexer, so a missing variable throws
        /// KeyNotFoundException there and the form closes.
        /// </summary>
        private String PluginName;
        private Boolean CheckPlayerDebugMode;
        private String InstallerName;
        /// <summary>
        /// Folders separated by ';' or ',' that may hold environment variables;
        /// GetFoldersForPluginInstalation expands them. This stays empty when the variable is
        /// absent, and then only the registry searches supply folders.
        /// </summary>
        private String SearchFileInFoldersSemicolonSeparated;
        private String SupportEmail;
        private String CompanyNameOfInstalledProducts;

        /// <summary>
        /// Name of the registry value that ExecuteCheckPlayerDebugMode reads and resets.
        /// </summary>
        private const string PlayerDebugModeString = "PlayerDebugMode";

        /// <summary>
        /// Null until the user has answered the debug mode question. After that, the one answer is
        /// applied to every matching key, so the dialog appears at most once per form.
        /// </summary>
        private DialogResult? debugModeDialogResult;

        /// <summary>
        /// Written by backgroundWorkerSearcher_DoWork and read by backgroundWorker_DoWork. The
        /// install worker is started only from the searcher's completion handler, so the list is
        /// assigned before it is read.
        /// </summary>
        private List<FileNameToSearchAndDirPair> foldersForPluginInstalation;

        public const int MaxTryCount = 10;

        /// <summary>
        /// Set before ExecuteCheckPlayerDebugMode runs, so a retry after a blocked install does not
        /// run the check again.
        /// </summary>
        public bool IsDebugModeChecked;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox picBoxLogo;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.Label lblMsg;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.PictureBox picInstall;
        private System.Windows.Forms.PictureBox picProgress;
        private CustomLabel lblName;
        private System.ComponentModel.BackgroundWorker backgroundWorkerSearcher;

        /// <summary>
        /// Null until MainForm_Load expands the LogFilePath variable. While it is null, Log only
        /// buffers.
        /// </summary>
        public static String LogFilePath = null;

        /// <summary>
        /// Lines not yet written to the file. It is guarded by logLock because both workers and the
        /// UI thread log.
        /// </summary>
        private static StringBuilder tmpLog = new StringBuilder();

        /// <summary>
        /// One entry per FileNameToSearch element that survives the tablet check. Several entries
        /// may share a FileName and differ only in how they install.
        /// </summary>
        private List<FileNameToSearch> FileNamesToSearch = new List<FileNameToSearch>();
        private List<SearchInRegistry> SearchInRegistries = new List<SearchInRegistry>();
        /// <summary>
        /// Static, and appended to by MainForm_Load and by both install passes for entries with a
        /// fixed path. The check pass and the install pass each add the same fixed-path entry, and
        /// PrepareZips' key set lets the second copy be skipped.
        /// </summary>
        private static List<AppDataFolder> AppDataFolders = new List<AppDataFolder>();
        /// <summary>
        /// Paths deleted as whole folders just before the install pass; they are expanded only when
        /// used.
        /// </summary>
        private List<String> AppDataFoldersToDelete = new List<String>();
        /// <summary>
        /// The default is overwritten by the required MaxFolderSearchDeep variable.
        /// GetFoundedFullNames counts the start folder as depth 1.
        /// </summary>
        private int MaxFolderSearchDeep = 10;

        /// <summary>
        /// Keys of targets already handled by PrepareZips and by PrepareZipsCheck. The sets are
        /// separate so that the check pass never makes the install pass skip a target. Neither set
        /// is cleared, so keys stay recorded across retries on the same form.
        /// </summary>
        private HashSet<string> AlreadyPreparedZips = new HashSet<string>();
        private HashSet<string> AlreadyPreparedZipsCheck = new HashSet<string>();

        /// <summary>
        /// Adds a timestamp to the line and appends it to tmpLog. Once LogFilePath is set, the
        /// whole buffer, including lines logged before the path was known, is appended to the file
        /// in UTF-8 and then cleared. Failures are swallowed; if the write throws, the buffer is
        /// kept and written on a later call.
        /// </summary>
        public static void Log(String msg)
        {
            try
            {
                lock (logLock)
                {
                    tmpLog.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff") + " ");
                    tmpLog.AppendLine(msg);
                    if (LogFilePath != null)
                    {
                        File.AppendAllText(LogFilePath, tmpLog.ToString(), Encoding.UTF8);
                        tmpLog.Clear();
                    }
                }
            }
            catch { }
        }

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception while querying the current identity counts as not an administrator. The
        /// result is logged in both cases.
        /// </summary>
        public bool IsUserAdministrator()
        {
            bool isUserAdministrator;
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);

                isUserAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isUserAdministrator = false;
            }
            catch (Exception)
            {
                isUserAdministrator = false;
            }

            Log("isAdmin: " + isUserAdministrator);

            return isUserAdministrator;
        }

        /// <summary>
        /// Reads settings.xml, opening a fresh resource stream for each element kind. Any exception
        /// is logged, shown in an error box and closes the form. This includes a missing required
        /// attribute, a repeated variable name, a bad boolean or a non-numeric depth.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Without administrator rights, the user is told and the form is closed.
                if (!IsUserAdministrator())
                {
                    PleaseRunWithAdministratorRightMsg();
                    Close();
                }

                lblMsg.Text = "Searching...";

                Dictionary<String, String> dict = new Dictionary<String, String>();

                Assembly myAssembly = Assembly.GetExecutingAssembly();
                // This first read only copies the raw configuration into the log. Those lines stay
                // buffered until LogFilePath is assigned below and a later Log call flushes them.
                using (Stream stream = myAssembly.GetManifestResourceStream("PluginInstallerWinForms.settings.xml"))
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        String settngsXmlString = sr.ReadToEnd();
                        Log("Configuration:");
                        Log(settngsXmlString);
                        Log("End of Configuration.");
                    }
                }

                using (System.IO.Stream stream = myAssembly.GetManifestResourceStream("PluginInstallerWinForms.settings.xml"))
                {
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                    {
                        foreach (var variable in XDocument.Load(xmlReader).Descendants("variable"))
                        {
                            var name = variable.Attribute("name").Value;
                            var value = variable.Attribute("value").Value;

                            // Dictionary.Add throws on a repeated variable name, and the outer
                            // catch then aborts loading.
                            dict.Add(name, value);
                        }
                    }
                }

                // A missing or unusable LogFilePath is ignored, which leaves logging in memory
                // only.
                try
                {
                    LogFilePath = GetExpandedFolder(dict["LogFilePath"]);
                }
                catch
                { }

                using (System.IO.Stream stream = myAssembly.GetManifestResourceStream("PluginInstallerWinForms.settings.xml"))
                {
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                    {
                        foreach (var f in XDocument.Load(xmlReader).Descendants("FileNameToSearch"))
                        {
                            var fn = new FileNameToSearch();
                            // file-name is required; reading Value on an absent attribute throws
                            // and aborts loading.
                            fn.FileName = f.Attribute("file-name").Value;

                            // path and path-combine cannot both be given. path makes the entry
                            // install like an AppDataFolder at that fixed location. path-combine
                            // appends a subpath to each directory where the file was found. Giving
                            // both throws.
                            if (f.Attribute("path-combine") != null)
                            {
                                fn.PathCombine = f.Attribute("path-combine").Value;

                                if (f.Attribute("path") != null)
                                {
                                    throw new Exception("W elemencie XML FileNameToSearch atrybuty path i path-combine nie mogą występować jednocześnie");
                                }
                            }
                            else if(f.Attribute("path") != null)
                            {
                                fn.Path = f.Attribute("path").Value;
                            }

                            // srcDir, srcZipFileName, folder-name and do-not-delete-folder are
                            // read with .Value directly, so each must be present.
                            // do-not-delete-folder may be empty, which leaves DoNotDeleteFolder
                            // unset.
                            fn.SrcDir = f.Attribute("srcDir").Value;
                            fn.SrcZipFileName = f.Attribute("srcZipFileName").Value;
                            fn.FolderName = f.Attribute("folder-name").Value;

                            var versionDesignatorAttribute = f.Attribute("version-designator");
                            if (versionDesignatorAttribute != null)
                            {
                                fn.VersionDesignator = versionDesignatorAttribute.Value;
                            }

                            var doNotDeleteFolderString = f.Attribute("do-not-delete-folder").Value;
                            if (!string.IsNullOrEmpty(doNotDeleteFolderString))
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any case and
                                // throws on anything else.
                                fn.DoNotDeleteFolder = Convert.ToBoolean(doNotDeleteFolderString);
                            }

                            var showDialogAttribute = f.Attribute("show-dialog");
                            if (showDialogAttribute != null)
                            {
                                var showDialogString = showDialogAttribute.Value;
                                if (!string.IsNullOrEmpty(showDialogString))
                                {
                                    fn.ShowDialog = Convert.ToBoolean(showDialogString);
                                }
                            }

                            var deleteInPathAttribute = f.Attribute("delete-in-path");
                            if (deleteInPathAttribute != null)
                            {
                                fn.DeleteInPath = deleteInPathAttribute.Value;
                            }

                            // Entries flagged with if-wacom-present are kept only when
                            // IsWintabAvailable returns true. Unflagged entries, or ones whose
                            // flag is false or empty, are always kept.
                            var ifWacomPresentAttribute = f.Attribute("if-wacom-present");
                            bool ifWacomPresentBool = false;
                            if (ifWacomPresentAttribute != null)
                            {
                                var ifWacomPresentString = ifWacomPresentAttribute.Value;
                                if (!string.IsNullOrEmpty(ifWacomPresentString))
                                {
                                    ifWacomPresentBool = Convert.ToBoolean(ifWacomPresentString);
                                }
                            }

                            if (ifWacomPresentBool == false || IsWintabAvailable())
                            {
                                FileNamesToSearch.Add(fn);
                            }
                            else
                            {
                                Log("FileNameToSearch configuration ignored (Wacom fix and Wacom tablet is not physically present: " + fn.ToString());
                            }
                        }
                    }
                }

                // AppDataFolder elements install at a fixed path. path is required here, and there
                // is no version designator or show-dialog option.
                using (System.IO.Stream stream = myAssembly.GetManifestResourceStream("PluginInstallerWinForms.settings.xml"))
                {
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                    {
                        foreach (var f in XDocument.Load(xmlReader).Descendants("AppDataFolder"))
                        {
                            var appDataFolder = new AppDataFolder();
                            appDataFolder.Path = f.Attribute("path").Value;
                            appDataFolder.SrcDir = f.Attribute("srcDir").Value;
                            appDataFolder.SrcZipFileName = f.Attribute("srcZipFileName").Value;
                            appDataFolder.FolderName = f.Attribute("folder-name").Value;
                            var doNotDeleteFolderString = f.Attribute("do-not-delete-folder").Value;
                            if (!string.IsNullOrEmpty(doNotDeleteFolderString))
                            {
                                appDataFolder.DoNotDeleteFolder = Convert.ToBoolean(doNotDeleteFolderString);
                            }
                            var deleteInPathAttribute = f.Attribute("delete-in-path");
                            if (deleteInPathAttribute != null)
                            {
                                appDataFolder.DeleteInPath = deleteInPathAttribute.Value;
                            }

                            var ifWacomPresentAttribute = f.Attribute("if-wacom-present");
                            bool ifWacomPresentBool = false;
                            if (ifWacomPresentAttribute != null)
                            {
                                var ifWacomPresentString = ifWacomPresentAttribute.Value;
                                if (!string.IsNullOrEmpty(ifWacomPresentString))
                                {
                                    ifWacomPresentBool = Convert.ToBoolean(ifWacomPresentString);
                                }
                            }

                            if (ifWacomPresentBool == false || IsWintabAvailable())
                            {
                                AppDataFolders.Add(appDataFolder);
                            }
                            else
                            {
                                Log("AppDataFolder configuration ignored (Wacom fix and Wacom tablet is not physically present: " + appDataFolder.ToString());
                            }
                        }
                    }
                }

                using (System.IO.Stream stream = myAssembly.GetManifestResourceStream("PluginInstallerWinForms.settings.xml"))
                {
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                    {
                        // Each path listed here is deleted as a whole folder by
                        // DeleteAppDataFoldersToDelete.
                        foreach (var f in XDocument.Load(xmlReader).Descendants("AppDataFolderDelete"))
                        {
                            AppDataFoldersToDelete.Add(f.Attribute("path").Value);
                        }
                    }
                }

                using (System.IO.Stream stream = myAssembly.GetManifestResourceStream("PluginInstallerWinForms.settings.xml"))
                {
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                    {
                        // Both attributes are required. localMachineSubKey is opened under
                        // HKEY_LOCAL_MACHINE, and getValueFromSubKey names the value or key that
                        // holds a path.
                        foreach (var f in XDocument.Load(xmlReader).Descendants("SearchInRegistry"))
                        {
                            var searchInRegistry = new SearchInRegistry();
                            searchInRegistry.LocalMachineSubKey = f.Attribute("localMachineSubKey").Value;
                            searchInRegistry.GetValueFromSubKey = f.Attribute("getValueFromSubKey").Value;
                            SearchInRegistries.Add(searchInRegistry);
                        }
                    }
                }

                PluginName = dict["PluginName"];
                InstallerName = "Install " + PluginName;
                // Optional; when it is absent the search relies only on registry keys.
                SearchFileInFoldersSemicolonSeparated = dict.ContainsKey("SearchFileInFoldersSemicolonSeparated") ? dict["SearchFileInFoldersSemicolonSeparated"] : string.Empty;
                SupportEmail = dict["SupportEmail"];
                CompanyNameOfInstalledProducts = dict["CompanyNameOfInstalledProducts"];
                MaxFolderSearchDeep = Convert.ToInt32(dict["MaxFolderSearchDeep"]);
                // Only the string "true", in any case, enables the debug mode check. An absent
                // variable or any other value disables it.
                CheckPlayerDebugMode = dict.ContainsKey("CheckPlayerDebugMode") ? "true".Equals(dict["CheckPlayerDebugMode"], StringComparison.OrdinalIgnoreCase) : false;

                // The window title is fixed, while the heading label shows "Install " followed by
                // the plugin name.
                this.Text = "CyriFen Installer";
                lblName.Text = InstallerName;
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// Calls CWintabFuncs.WTInfoA with zeros and a null buffer, and counts any non-zero return
        /// as available. Any exception is logged and counts as unavailable. It is called once for
        /// each flagged configuration element.
        /// </summary>
        private bool IsWintabAvailable()
        {
            bool isWintabAvailable = false;
            try
            {
                isWintabAvailable = CWintabFuncs.WTInfoA(0, 0, IntPtr.Zero) != 0;
            }
            catch (Exception ex)
            {
                Log("IsWintabAvailable FAILED: " + ex.ToString());
            }

            Log("IsWintabAvailable: status" + isWintabAvailable);
            return isWintabAvailable;
        }

        /// <summary>
        /// Shows the administrator message. When an exception is passed, its text is added after a
        /// blank line, so the user sees why access failed.
        /// </summary>
        private static void PleaseRunWithAdministratorRightMsg(Exception ex = null)
        {
            String msg = "Please run this program with Administrator right.";
            if (ex != null)
            {
                msg += Environment.NewLine;
                msg += Environment.NewLine;
                msg += ex.ToString();
            }
            Log(msg);
            MessageBox.Show(msg, "User is not Administrator", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Looks through the current user's vendor key for subkeys starting with "CSXS.", skipping
        /// CSXS.0 to CSXS.3. CSXS.9 or CSXS.10 would be inspected. Each subkey is opened writable
        /// so its debug value can be reset. Missing keys or value lists end the scan quietly.
        /// </summary>
        private void ExecuteCheckPlayerDebugMode()
        {
            Log("ExecuteCheckPlayerDebugMode - start");
            using (RegistryKey adobeKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Adobe\"))
            {
                if (adobeKey == null)
                {
                    Log("ExecuteCheckPlayerDebugMode - adobeKey == null");
                    return;
                }

                String[] adobeSubKeyNames = adobeKey.GetSubKeyNames();
                if (adobeSubKeyNames == null)
                {
                    Log("ExecuteCheckPlayerDebugMode - adobeSubKeyNames == null");
                    return;
                }

                foreach (var adobeSubKeyName in adobeSubKeyNames)
                {
                    if (adobeSubKeyName != null && 
                        adobeSubKeyName.StartsWith("CSXS.", StringComparison.OrdinalIgnoreCase) &&
                        !adobeSubKeyName.Equals("CSXS.3", StringComparison.OrdinalIgnoreCase) &&
                        !adobeSubKeyName.Equals("CSXS.2", StringComparison.OrdinalIgnoreCase) &&
                        !adobeSubKeyName.Equals("CSXS.1", StringComparison.OrdinalIgnoreCase) &&
                        !adobeSubKeyName.Equals("CSXS.0", StringComparison.OrdinalIgnoreCase))
                    {
                        using (RegistryKey csxsKey = adobeKey.OpenSubKey(adobeSubKeyName, true))
                        {
                            if (csxsKey == null)
                            {
                                continue;
                            }

                            var csxsValueNames = csxsKey.GetValueNames();
                            if (csxsValueNames == null)
                            {
                                continue;
                            }

                            if (csxsValueNames.Contains(PlayerDebugModeString))
                            {
                                // The value is read with "as string", so a numeric value yields
                                // null. Only the string "1" counts as debug mode on.
                                var csxsValue = csxsKey.GetValue(PlayerDebugModeString) as string;
                                if (csxsValue == "1")
                                {
                                    Log("Debug mode!");
                                    // The question is asked only for the first key found in debug
                                    // mode. Its answer is reused for all later keys.
                                    if (debugModeDialogResult == null)
                                    {
                                        string message = $"Seems that your Adobe Photoshop CC has a Debug Mode enabled, {PluginName} won’t work in such enviroment anymore. Would you like to disable it now?";
                                        debugModeDialogResult = MessageBox.Show(message, "Would you like to disable Debug Mode?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                        Log("Debug mode dialog result: " + debugModeDialogResult.Value.ToString());
                                    }

                                    // Yes writes the string "0" back into that subkey; No leaves
                                    // every key unchanged.
                                    if (debugModeDialogResult.Value == DialogResult.Yes || debugModeDialogResult.Value == DialogResult.OK)
                                    {
                                        Log("Debug mode disabled for: " + adobeSubKeyName);
                                        csxsKey.SetValue(PlayerDebugModeString, "0");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Log("ExecuteCheckPlayerDebugMode - end");
        }

        /// <summary>
        /// Swaps the install button for the progress bar and the animated message, then starts only
        /// the search worker. The install worker follows from
        /// backgroundWorkerSearcher_RunWorkerCompleted.
        /// </summary>
        private void picInstall_Click(object sender, EventArgs e)
        {
            Log("Install click");
            picInstall.Visible = false;
            picProgress.Visible = true;
            lblMsg.Visible = true;
            timer.Start();
            backgroundWorkerSearcher.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread. Every check pass runs before DeleteAppDataFoldersToDelete and
        /// before any target is deleted, so a file held open anywhere aborts with
        /// KillProcessException while nothing has been removed yet. The temporary folder named by a
        /// new GUID is deleted in finally whether or not installation failed, and errors there are
        /// ignored.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Log("backgroundWorker_DoWork - start");

            var worker = sender as BackgroundWorker;

            // This one ProgressState object is reused for every report; only the final reports
            // change its step.
            var progressState = new ProgressState { ProgresStep = ProgresStep.Copy };
            worker.ReportProgress(0, progressState);

            System.Diagnostics.Stopwatch sw = new Stopwatch();
            sw.Start();

            string tmpDir = Guid.NewGuid().ToString();
            // tmpDir is passed on as the folder holding the archives, while its full name is where
            // the process-listing tool is written.
            var tmpDirInfo = IOHelper.DirectoryCreateDirectory(tmpDir);

            try
            {
                var srcZipResourceName = "PluginInstallerWinForms.zips.zip";

                // All source archives come out of the single embedded zips.zip. Later steps find
                // each archive by SrcZipFileName inside tmpDir.
                UnzipResourceToDirectory(tmpDir, srcZipResourceName);

                Log("backgroundWorker_DoWork - is it possible to finish installation - start");
                foreach (var folderForPluginInstalation in foldersForPluginInstalation)
                {
                    // Check pass: computes each target folder and tests whether it can be written,
                    // without deleting anything.
                    InstallOneFolderCheck(progressState, worker, tmpDir, folderForPluginInstalation, tmpDirInfo.FullName);
                }

                PrepareZipsCheck(tmpDir, tmpDirInfo.FullName);
                Log("backgroundWorker_DoWork - is it possible to finish installation - end");

                // Runs only after both check passes have found nothing blocking.
                DeleteAppDataFoldersToDelete();

                foreach (var folderForPluginInstalation in foldersForPluginInstalation)
                {
                    // Install pass over found directories. Fixed-path entries are only queued
                    // here, and PrepareZips handles them.
                    InstallOneFolder(progressState, worker, tmpDir, folderForPluginInstalation, tmpDirInfo.FullName);
                }

                PrepareZips(tmpDir, tmpDirInfo.FullName);
            }
            finally
            {
                try
                {
                    IOHelper.DirectoryDelete(tmpDir);
                }
                catch
                {
                }
            }

            worker.ReportProgress(0, progressState);

            sw.Stop();
            // Keeps the copy phase visible for at least two seconds. For example, 500 ms elapsed
            // sleeps 1500 ms, and 2000 ms or more sleeps nothing.
            if (sw.ElapsedMilliseconds < 2000)
            {
                Thread.Sleep(2000 - Convert.ToInt32(sw.ElapsedMilliseconds));
            }

            // The Completed step makes ProgressChanged show the last progress image.
            progressState.ProgresStep = ProgresStep.Completed;
            worker.ReportProgress(0, progressState);

            Log("backgroundWorker_DoWork - end");
        }

        /// <summary>
        /// Copies the embedded handle.exe into the temporary folder one byte at a time and returns
        /// its full path. File.Create overwrites any copy from an earlier call, so every blocked
        /// folder writes it again.
        /// </summary>
        private static string GetHandleExeFilePath(String tmpDirInfoFullName)
        {
            Log($"GetHandleExeFilePath - start - tmpDirInfoFullName: {tmpDirInfoFullName}.");
            string handleExeFilePath;
            var handleExeResourceName = "PluginInstallerWinForms.handle.exe";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(handleExeResourceName))
            {
                handleExeFilePath = Path.Combine(tmpDirInfoFullName, "handle.exe");

                using (var fileStream = System.IO.File.Create(handleExeFilePath))
                {
                    while (stream.CanRead)
                    {
                        var source = stream.ReadByte();
                        if (source == -1)
                        {
                            break;
                        }

                        fileStream.WriteByte((byte)source);
                    }
                    fileStream.Flush();
                    fileStream.Close();
                }
            }

            Log($"GetHandleExeFilePath - end - handleExeFilePath: {handleExeFilePath}.");
            return handleExeFilePath;
        }

        /// <summary>
        /// Expands each configured path and deletes it if it exists. The work is wrapped in
        /// Retry.Do with a 100 ms interval and a count of 3. A failure that survives is logged, and
        /// the next path is still processed.
        /// </summary>
        private void DeleteAppDataFoldersToDelete()
        {
            foreach (var appDataFolderToDelete in AppDataFoldersToDelete)
            {
                try
                {
                    Retry.Do(() =>
                    {
                        string appDataFolderToDeleteExpanded = GetExpandedFolder(appDataFolderToDelete);
                        Log("DeleteAppDataFoldersToDelete - " + appDataFolderToDeleteExpanded);

                        if (IOHelper.DirectoryExists(appDataFolderToDeleteExpanded))
                        {
                            IOHelper.DirectoryDelete(appDataFolderToDeleteExpanded);
                        }
                    }, TimeSpan.FromMilliseconds(100), 3);
                }
                catch (Exception ex)
                {
                    Log("DeleteAppDataFoldersToDelete - " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Install pass for one found directory. It skips the directory when VersionDesignator is
        /// set and does not match the directory path. An entry with a fixed Path is queued as an
        /// AppDataFolder instead. Otherwise it optionally adds PathCombine, runs DeleteInPath
        /// there, appends FolderName, recreates that folder and extracts SrcZipFileName into it.
        /// </summary>
        private static void InstallOneFolder(ProgressState progressState, BackgroundWorker worker, String tmpDirWithZips, FileNameToSearchAndDirPair folderForPluginInstalation, string tmpDirFullName)
        {
            Log($"InstallOneFolder - start tmpDirWithZips: {tmpDirWithZips}, tmpDirFullName: {tmpDirFullName}, folderForPluginInstalation: {folderForPluginInstalation}");

            var dir = folderForPluginInstalation.Directory;
            if (!IsCorrectVersionDesignator(folderForPluginInstalation.FileNameToSearch.VersionDesignator, dir))
            {
                Log("InstallOneFolder - !IsCorrectVersionDesignator");
                return;
            }

            if (!string.IsNullOrEmpty(folderForPluginInstalation.FileNameToSearch.Path))
            {
                // The fixed path is installed later by PrepareZips, which expands it and resolves
                // wildcards like any configured AppDataFolder.
                var appDataFolder = new AppDataFolder
                {
                    DoNotDeleteFolder = folderForPluginInstalation.FileNameToSearch.DoNotDeleteFolder,
                    Path = folderForPluginInstalation.FileNameToSearch.Path,
                    FolderName = folderForPluginInstalation.FileNameToSearch.FolderName,
                    SrcDir = folderForPluginInstalation.FileNameToSearch.SrcDir,
                    SrcZipFileName = folderForPluginInstalation.FileNameToSearch.SrcZipFileName,
                    DeleteInPath = folderForPluginInstalation.FileNameToSearch.DeleteInPath,
                    IsFromFileNameToSearch = true
                };

                AppDataFolders.Add(appDataFolder);
                Log("InstallOneFolder - !string.IsNullOrEmpty(folderForPluginInstalation.FileNameToSearch.Path) - AppDataFolder created");
                return;
            }
            else if (!string.IsNullOrEmpty(folderForPluginInstalation.FileNameToSearch.PathCombine))
            {
                // With found directory D:\App, PathCombine "Plug-ins" and FolderName "X", the
                // cleaned folder is D:\App\Plug-ins and the target is D:\App\Plug-ins\X.
                dir = IOHelper.PathCombine(dir, folderForPluginInstalation.FileNameToSearch.PathCombine);
            }

            // Cleaning runs in the parent of the target folder, before FolderName is appended.
            DeleteInPath(dir, folderForPluginInstalation.FileNameToSearch.DeleteInPath);

            dir = IOHelper.PathCombine(dir, folderForPluginInstalation.FileNameToSearch.FolderName);

            // This throws KillProcessException if the existing folder cannot be deleted, which
            // aborts the whole install through the worker's error.
            DeleteAndCreateDirectory(dir, folderForPluginInstalation.FileNameToSearch.DoNotDeleteFolder, tmpDirFullName);

            worker.ReportProgress(0, progressState);

            string tmpZipFileFullName = IOHelper.PathCombine(tmpDirWithZips, folderForPluginInstalation.FileNameToSearch.SrcZipFileName);

            UnzipFileToDirectory(dir, tmpZipFileFullName);
        }

        /// <summary>
        /// Mirrors InstallOneFolder and reaches the same target folder, but only tests whether the
        /// folder can be written. It skips DeleteInPath and extraction. It still queues fixed-path
        /// entries, so each such entry reaches AppDataFolders once from here and once from the
        /// install pass.
        /// </summary>
        private static void InstallOneFolderCheck(ProgressState progressState, BackgroundWorker worker, String tmpDirWithZips, FileNameToSearchAndDirPair folderForPluginInstalation, string tmpDirFullName)
        {
            Log($"InstallOneFolderCheck - start tmpDirWithZips: {tmpDirWithZips}, tmpDirFullName: {tmpDirFullName}, folderForPluginInstalation: {folderForPluginInstalation}");

            var dir = folderForPluginInstalation.Directory;
            if (!IsCorrectVersionDesignator(folderForPluginInstalation.FileNameToSearch.VersionDesignator, dir))
            {
                Log("InstallOneFolderCheck - !IsCorrectVersionDesignator");
                return;
            }

            if (!string.IsNullOrEmpty(folderForPluginInstalation.FileNameToSearch.Path))
            {
                var appDataFolder = new AppDataFolder
                {
                    DoNotDeleteFolder = folderForPluginInstalation.FileNameToSearch.DoNotDeleteFolder,
                    Path = folderForPluginInstalation.FileNameToSearch.Path,
                    FolderName = folderForPluginInstalation.FileNameToSearch.FolderName,
                    SrcDir = folderForPluginInstalation.FileNameToSearch.SrcDir,
                    SrcZipFileName = folderForPluginInstalation.FileNameToSearch.SrcZipFileName,
                    DeleteInPath = folderForPluginInstalation.FileNameToSearch.DeleteInPath,
                    IsFromFileNameToSearch = true
                };

                AppDataFolders.Add(appDataFolder);
                Log("InstallOneFolderCheck - !string.IsNullOrEmpty(folderForPluginInstalation.FileNameToSearch.Path) - AppDataFolder created");
                return;
            }
            else if (!string.IsNullOrEmpty(folderForPluginInstalation.FileNameToSearch.PathCombine))
            {
                dir = IOHelper.PathCombine(dir, folderForPluginInstalation.FileNameToSearch.PathCombine);
            }

            dir = IOHelper.PathCombine(dir, folderForPluginInstalation.FileNameToSearch.FolderName);

            DeleteAndCreateDirectoryCheck(dir, folderForPluginInstalation.FileNameToSearch.DoNotDeleteFolder, tmpDirFullName);
        }

        /// <summary>
        /// Trims one leading and one trailing separator, splits the rest on the separator, and
        /// deletes whatever matches below dir. For example, "\Cache\*.tmp\" becomes ["Cache",
        /// "*.tmp"]. Empty input or a missing dir does nothing. Every exception is logged and
        /// swallowed, so cleaning never stops installation.
        /// </summary>
        private static void DeleteInPath(string dir, string deleteInPath)
        {
            Log($"DeleteInPath - start - dir: {dir}, deleteInPath: {deleteInPath}.");

            try
            {
                if (string.IsNullOrEmpty(deleteInPath))
                {
                    Log($"DeleteInPath - string.IsNullOrEmpty(deleteInPath)");
                    return;
                }

                if (string.IsNullOrEmpty(dir))
                {
                    Log($"DeleteInPath - string.IsNullOrEmpty(dir)");
                    return;
                }

                if (!IOHelper.DirectoryExists(dir))
                {
                    Log($"DeleteInPath - !IOHelper.DirectoryExists(dir)");
                    return;
                }

                if (deleteInPath.StartsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    deleteInPath = deleteInPath.Substring(1);
                }

                if (string.IsNullOrEmpty(deleteInPath))
                {
                    Log($"DeleteInPath - string.IsNullOrEmpty(deleteInPath) 2");
                    return;
                }

                if (deleteInPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    deleteInPath = deleteInPath.Substring(0, deleteInPath.Length - 1);
                }

                if (string.IsNullOrEmpty(deleteInPath))
                {
                    Log($"DeleteInPath - string.IsNullOrEmpty(deleteInPath) 3");
                    return;
                }

                var deleteInPathSplited = deleteInPath.Split(Path.DirectorySeparatorChar);

                var deleteInDirs = new List<string>();
                deleteInDirs.Add(dir);
                Log($"FindAllDirsForDeleteInPathRecurently - dir: {dir}");

                // deep starts at 1 and indexes the segment being matched, counted from one.
                FindAllDirsForDeleteInPathRecurently(deleteInDirs, 1, deleteInPathSplited);
            }
            catch (Exception ex)
            {
                Log($"DeleteInPath - exception {ex.ToString()}");
            }
        }

        /// <summary>
        /// Every segment except the last narrows the list to subdirectories whose names match it.
        /// The last segment deletes matching subdirectories and files in each directory that
        /// remains. With ["Cache", "*.tmp"], deep 1 collects the Cache folders under dir, and deep
        /// 2 deletes the *.tmp entries inside them. Single delete failures are ignored.
        /// </summary>
        private static void FindAllDirsForDeleteInPathRecurently(List<string> deleteInDirs, int deep, string[] deleteInPathSplited)
        {
            var partToSearch = deleteInPathSplited[deep - 1];

            if (deep >= deleteInPathSplited.Length)
            {
                foreach (var deleteInDir in deleteInDirs)
                {
                    try
                    {
                        var deleteInDirsPart = IOHelper.DirectoryGetDirectories(partToSearch, deleteInDir);

                        foreach (var deleteInDirPart in deleteInDirsPart)
                        {
                            try
                            {
                                IOHelper.DirectoryDelete(deleteInDirPart);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch { }

                    try
                    {
                        var deleteInFiles = IOHelper.DirectoryGetFiles(deleteInDir, partToSearch);

                        foreach (var deleteInFile in deleteInFiles)
                        {
                            try
                            {
                                File.Delete(deleteInFile);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch { }
                }
            }
            else
            {
                var newDeleteInDirs = new List<string>();
                foreach (var deleteInDir in deleteInDirs)
                {
                    // Failures while listing here are not caught locally; DeleteInPath's catch
                    // logs them and stops cleaning.
                    newDeleteInDirs.AddRange(IOHelper.DirectoryGetDirectories(partToSearch, deleteInDir));
                }

                FindAllDirsForDeleteInPathRecurently(newDeleteInDirs, deep + 1, deleteInPathSplited);
            }
        }

        /// <summary>
        /// Install pass for AppDataFolders. For each entry it expands Path in place, resolves * and
        /// ? segments to existing directories, and creates the base folder if missing. Then it
        /// cleans DeleteInPath, recreates FolderName and extracts SrcZipFileName into it.
        /// </summary>
        private void PrepareZips(string tmpDirWithZips, string tmpDirFullName)
        {
            Log("PrepareZips - start");

            foreach (var appDataFolder in AppDataFolders)
            {
                Log($"PrepareZips - appDataFolder: {appDataFolder.ToString()}");

                // Path is overwritten with its expanded form, so later readers of this entry see
                // the expanded path.
                appDataFolder.Path = GetExpandedFolder(appDataFolder.Path);

                var paths = AsteriskInPathCombine(appDataFolder.Path);
                foreach (var appDataFolderExpanded in paths)
                {
                    if (!IOHelper.DirectoryExists(appDataFolderExpanded))
                    {
                        IOHelper.DirectoryCreateDirectory(appDataFolderExpanded);
                    }

                    string dir = IOHelper.PathCombine(appDataFolderExpanded, appDataFolder.FolderName);
                    string tmpFileFullName = IOHelper.PathCombine(tmpDirWithZips, appDataFolder.SrcZipFileName);

                    // The key is lower-cased so targets that differ only in case collapse. An
                    // entry queued twice with the same path, folder, archive and cleaning pattern
                    // is processed once.
                    var key = $"{dir},{tmpFileFullName},{appDataFolderExpanded},{appDataFolder.DeleteInPath}".ToLower();

                    if (AlreadyPreparedZips.Contains(key))
                    {
                        Log($"PrepareZips - optimization - this is already done.");
                        continue;
                    }

                    AlreadyPreparedZips.Add(key);

                    DeleteInPath(appDataFolderExpanded, appDataFolder.DeleteInPath);

                    DeleteAndCreateDirectory(dir, appDataFolder.DoNotDeleteFolder, tmpDirFullName);

                    UnzipFileToDirectory(dir, tmpFileFullName);
                }
            }
        }

        /// <summary>
        /// Resolves targets exactly as PrepareZips does and tests whether each can be written. It
        /// still creates missing base folders, but it deletes and extracts nothing.
        /// </summary>
        private void PrepareZipsCheck(string tmpDirWithZips, string tmpDirFullName)
        {
            Log("PrepareZipsCheck - start");

            foreach (var appDataFolder in AppDataFolders)
            {
                Log($"PrepareZipsCheck - appDataFolder: {appDataFolder.ToString()}");

                appDataFolder.Path = GetExpandedFolder(appDataFolder.Path);

                var paths = AsteriskInPathCombine(appDataFolder.Path);
                foreach (var appDataFolderExpanded in paths)
                {
                    if (!IOHelper.DirectoryExists(appDataFolderExpanded))
                    {
                        IOHelper.DirectoryCreateDirectory(appDataFolderExpanded);
                    }

                    string dir = IOHelper.PathCombine(appDataFolderExpanded, appDataFolder.FolderName);
                    string tmpFileFullName = IOHelper.PathCombine(tmpDirWithZips, appDataFolder.SrcZipFileName);

                    var key = $"{dir},{tmpFileFullName},{appDataFolderExpanded},{appDataFolder.DeleteInPath}".ToLower();

                    if (AlreadyPreparedZipsCheck.Contains(key))
                    {
                        Log($"PrepareZipsCheck - optimization - this is already done.");
                        continue;
                    }

                    AlreadyPreparedZipsCheck.Add(key);

                    DeleteAndCreateDirectoryCheck(dir, appDataFolder.DoNotDeleteFolder, tmpDirFullName);
                }
            }
        }

        /// <summary>
        /// Expands wildcard segments into every existing matching path. For example,
        /// C:\Users\*\Data splits into ["C:", "Users", "*", "Data"] and starts from "C:\". It then
        /// gives C:\Users, then one path per subdirectory matching "*", then appends Data to each.
        /// A path without * or ? is returned alone and unchanged.
        /// </summary>
        private List<string> AsteriskInPathCombine(string path)
        {
            Log($"AsteriskInPathCombine - start - path: {path}.");
            if (path.Contains("*") || path.Contains("?"))
            {
                // Empty parts are dropped when splitting on backslash, and the first part is
                // treated as the root with a backslash added.
                var pathSplit = path.Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);

                var result = new List<string>();
                result.Add(pathSplit[0] + @"\");

                for (int i = 1; i < pathSplit.Length; i++)
                {
                    result = AsteriskInPathCombine(result, pathSplit[i]);
                }

                Log($"AsteriskInPathCombine - end - result: {string.Join("|", result)}.");
                return result;
            }
            Log($"AsteriskInPathCombine - end - path: {path}.");
            return new List<string> { path };
        }

        /// <summary>
        /// Extends every partial path by one segment. A wildcard segment is combined with each
        /// matching subdirectory name from IOHelper.DirectoryGetDirectories, so a partial path with
        /// no matches drops out. A plain segment is appended to every partial path.
        /// </summary>
        private List<string> AsteriskInPathCombine(List<string> result, string pathSegment)
        {
            if (pathSegment.Contains("*") || pathSegment.Contains("?"))
            {
                var tmp = new List<string>();

                foreach (var item in result)
                {
                    var dirs = IOHelper.DirectoryGetDirectories(pathSegment, item);

                    foreach (var dir in dirs)
                    {
                        tmp.Add(IOHelper.PathCombine(item, dir));
                    }
                }

                result = tmp;
            }
            else
            {
                var tmp = new List<string>();

                foreach (var item in result)
                {
                    tmp.Add(IOHelper.PathCombine(item, pathSegment));
                }

                result = tmp;
            }
            return result;
        }

        /// <summary>
        /// When the folder exists and may be deleted, deletes and recreates it. If the delete
        /// throws, CheckBlockingProcess with isCheck false always throws, so the recreate runs only
        /// after a successful delete. With doNotDeleteFolder, an existing folder is kept and the
        /// archive extracts over it. A missing folder is created in either case.
        /// </summary>
        private static void DeleteAndCreateDirectory(string folderPath, bool doNotDeleteFolder, string tmpDirFullName)
        {
            Log($"DeleteAndCreateDirectory - folderPath: {folderPath}, doNotDeleteFolder: {doNotDeleteFolder}, tmpDirFullName: {tmpDirFullName}.");

            if (IOHelper.DirectoryExists(folderPath))
            {
                if (!doNotDeleteFolder)
                {
                    try
                    {
                        IOHelper.DirectoryDelete(folderPath);
                    }
                    catch (Exception ex)
                    {
                        Log("DeleteAndCreateDirectory - exception occured: " + ex.ToString());
                        CheckBlockingProcess(folderPath, tmpDirFullName, false);
                    }
                    IOHelper.DirectoryCreateDirectory(folderPath);
                }
            }
            else
            {
                IOHelper.DirectoryCreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// Changes nothing on disk. A folder that is kept or does not yet exist needs no check.
        /// Otherwise, a file that cannot be opened for writing makes CheckBlockingProcess look for
        /// the programs holding it.
        /// </summary>
        private static void DeleteAndCreateDirectoryCheck(string folderPath, bool doNotDeleteFolder, string tmpDirFullName)
        {
            Log($"DeleteAndCreateDirectoryCheck - folderPath: {folderPath}, doNotDeleteFolder: {doNotDeleteFolder}, tmpDirFullName: {tmpDirFullName}.");

            if (IOHelper.DirectoryExists(folderPath) && !doNotDeleteFolder)
            {
                if (!IOHelper.CheckIsItPossibleToWriteToAllFiles(folderPath))
                {
                    CheckBlockingProcess(folderPath, tmpDirFullName, true);
                }
            }
        }

        /// <summary>
        /// Runs handle.exe on the folder and collects the programs whose pid appears in its output.
        /// If there are any, it throws KillProcessException with their names. If there are none,
        /// the check pass returns, while the install pass throws KillProcessException with just
        /// Path, which HandleError reports as an undeletable folder.
        /// </summary>
        private static void CheckBlockingProcess(string folderPath, string tmpDirFullName, bool isCheck)
        {
            Log($"CheckBlockingProcess - start - folderPath: {folderPath}, tmpDirFullName: {tmpDirFullName}.");

            var handleExecutableFileFullName = GetHandleExeFilePath(tmpDirFullName);

            // One trailing backslash is removed because "C:\X\" inside quotes would end in \", and
            // under the usual Windows argument rules that escapes the closing quote.
            if (folderPath.EndsWith("\\"))
            {
                folderPath = folderPath.Substring(0, folderPath.Length - 1);
            }

            var process = new Process()
            {
                StartInfo =
                {
                    FileName = handleExecutableFileFullName,
                    Arguments = "\"" + folderPath + "\" /accepteula",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            process.Start();
            // Read before waiting: a long listing would otherwise fill the pipe and block both.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Log("CheckBlockingProcess - handle.exe result - start.");
            Log(output);
            Log("CheckBlockingProcess - handle.exe result - end.");

            // Captures a run of digits that has whitespace, "pid:" and whitespace before it and
            // whitespace after it. For example, "app.exe pid: 1234 type: File" yields 1234.
            var pidRegex = @"(?<=\s+pid:\s+)\b(\d+)\b(?=\s+)";

            var blockingProcessesNames = new List<string>();
            foreach (Match match in Regex.Matches(output, pidRegex))
            {
                Process blockingProcess;
                string blockingProcessName;
                try
                {
                    blockingProcess = Process.GetProcessById(int.Parse(match.Value));
                    blockingProcessName = blockingProcess.ProcessName;
                }
                catch (ArgumentException)
                {
                    // The holder has exited since handle.exe listed it, so it holds nothing now.
                    continue;
                }
                catch (InvalidOperationException)
                {
                    continue;
                }

                // Prefers the executable's file description over the bare process name. Names are
                // de-duplicated, so several handles held by one program list it once. A protected
                // process, or one of the other bitness, hides its modules and keeps its name.
                string blockingProcessFileDescription = null;
                try
                {
                    blockingProcessFileDescription = blockingProcess.MainModule?.FileVersionInfo?.FileDescription?.Trim();
                }
                catch (Win32Exception)
                {
                }
                catch (InvalidOperationException)
                {
                }
                if (!string.IsNullOrEmpty(blockingProcessFileDescription))
                {
                    blockingProcessName = blockingProcessFileDescription;
                }

                if (!blockingProcessesNames.Contains(blockingProcessName))
                {
                    blockingProcessesNames.Add(blockingProcessName);
                }
            }

            // Any named holder aborts with a list that HandleError shows, whether this is the
            // check pass or the install pass.
            if (blockingProcessesNames.Any())
            {
                Log($"CheckBlockingProcess - we will throw KillProcessException.");
                throw new KillProcessException { ProcesesNames = blockingProcessesNames };
            }

            if(isCheck)
            {
                return;
            }

            throw new KillProcessException { Path = folderPath };
        }

        /// <summary>
        /// Opens the embedded archive by resource name and extracts all of it into the given
        /// folder.
        /// </summary>
        private static void UnzipResourceToDirectory(string appDataFolderExpanded, string srcZipResourceName)
        {
            Log("UnzipResourceToDirectory - start - appDataFolderExpanded: " + appDataFolderExpanded + " srcZipResourceName: " + srcZipResourceName);

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(srcZipResourceName))
            {
                using (ZipFile zipFile = new ZipFile(stream))
                {
                    zipFile.ExtractToDirectory(appDataFolderExpanded);
                }
            }

            Log("UnzipResourceToDirectory - end");
        }

        /// <summary>
        /// Any failure is rethrown as a new Exception naming both paths, with the original kept as
        /// InnerException.
        /// </summary>
        private static void UnzipFileToDirectory(string destinationDirectoryName, string zipFilePath)
        {
            Log($"UnzipFileToDirectory - destinationDirectoryName: {destinationDirectoryName}, zipFilePath: {zipFilePath}.");

            try
            {
                using (ZipFile zipFile = new ZipFile(zipFilePath))
                {
                    zipFile.ExtractToDirectory(destinationDirectoryName);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"{ex.Message} The zipFilePath is: [{zipFilePath}]. The destinationDirectoryName is: [{destinationDirectoryName}]. While Directory.UnzipFileToDirectory.", ex);
            }
        }

        /// <summary>
        /// Builds the list of directories to install into. It expands the configured folders,
        /// appends folders derived from each registry search, then searches every existing folder
        /// for each configured file name down to MaxFolderSearchDeep levels. Each directory holding
        /// a match becomes a pair.
        /// </summary>
        private List<FileNameToSearchAndDirPair> GetFoldersForPluginInstalation(BackgroundWorker worker, ProgressState progressState)
        {
            Log($"GetFoldersForPluginInstalation - SearchFileInFoldersSemicolonSeparated: {SearchFileInFoldersSemicolonSeparated}");

            var foldersToSearch = SearchFileInFoldersSemicolonSeparated.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var foundedPath = new List<FileNameToSearchAndDirPair>();

            foldersToSearch = ExpandEnvironmentVariables(foldersToSearch);

            foreach (var searchInRegistry in SearchInRegistries)
            {
                Log($"GetFoldersForPluginInstalation - searchInRegistry: {searchInRegistry.ToString()}");
                using (var subkey = Registry.LocalMachine.OpenSubKey(searchInRegistry.LocalMachineSubKey))
                {
                    if (subkey != null)
                    {
                        // Folders found in the registry are appended after expansion, so they are
                        // used exactly as stored.
                        FindAllApplicationPaths(subkey, foldersToSearch, searchInRegistry);
                    }
                }
            }

            foreach (var folder in foldersToSearch)
            {
                Log($"GetFoldersForPluginInstalation - folder: {folder}");
                if (!IOHelper.DirectoryExists(folder))
                {
                    Log($"GetFoldersForPluginInstalation - !IOHelper.DirectoryExists(folder)");
                    continue;
                }

                foreach (var fileNameToSearch in FileNamesToSearch.Select(fnts => fnts.FileName))
                {
                    Log($"GetFoldersForPluginInstalation - fileNameToSearch: {fileNameToSearch}.");
                    var foundedFullNames = GetFoundedFullNames(folder, fileNameToSearch, 1);
                    foreach (var foundedFullName in foundedFullNames)
                    {
                        Log($"GetFoldersForPluginInstalation - foundedFullName: {foundedFullName}.");
                        var foundedDirectory = IOHelper.PathGetDirectoryName(foundedFullName);

                        // A directory is claimed by the first file name found in it, and later
                        // names found there add nothing. When a directory is claimed, every
                        // FileNameToSearch entry with that FileName gets its own pair, so entries
                        // that differ only in target options all install there.
                        if (!foundedPath.Select(x => x.Directory).Contains(foundedDirectory))
                        {
                            foreach (var fileNameToSearchPair in FileNamesToSearch)
                            {
                                if (fileNameToSearchPair.FileName == fileNameToSearch)
                                {
                                    foundedPath.Add(new FileNameToSearchAndDirPair
                                    {
                                        FileNameToSearch = fileNameToSearchPair,
                                        Directory = foundedDirectory
                                    });
                                }
                            }

                            // One progress report per newly claimed directory, which keeps the
                            // search animation moving.
                            worker.ReportProgress(0, progressState);
                        }
                    }
                }
            }

            return foundedPath;
        }

        /// <summary>
        /// Treats versionDesignator as a case-insensitive regular expression searched anywhere in
        /// the directory path. For example, "2020" matches C:\App 2020\. An empty designator or an
        /// empty directory always passes.
        /// </summary>
        private static bool IsCorrectVersionDesignator(string versionDesignator, string dir)
        {
            if (string.IsNullOrEmpty(versionDesignator) || string.IsNullOrEmpty(dir))
            {
                return true;
            }

            return Regex.Match(dir, versionDesignator, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success;
        }

        /// <summary>
        /// Walks the registry from subkey downward and passes every path it finds to
        /// CheckAndAddApplicationPath. That method appends to applicationPaths, which is the same
        /// list GetFoldersForPluginInstalation then searches.
        /// </summary>
        private void FindAllApplicationPaths(RegistryKey subkey, List<string> applicationPaths, SearchInRegistry searchInRegistry)
        {
            if (subkey == null)
            {
                Log("FindAllApplicationPaths - subkey == null");
                return;
            }

            var valueNames = subkey.GetValueNames();
            if (valueNames != null)
            {
                string matchingValueName = valueNames.Where(n => n != null && n.Equals(searchInRegistry.GetValueFromSubKey, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (matchingValueName != null)
                {
                    string applicationPath = subkey.GetValue(matchingValueName) as string;
                    // Only a REG_SZ value that is not blank is accepted, so expandable or
                    // multi-string values are skipped.
                    if (subkey.GetValueKind(matchingValueName) == RegistryValueKind.String && !string.IsNullOrWhiteSpace(applicationPath))
                    {
                        CheckAndAddApplicationPath(applicationPaths, applicationPath);
                    }
                }
            }

            // Two ways to find a path: a value whose name equals GetValueFromSubKey (any case) in
            // any key, or the default value of a key whose name ends with "\" + that name (any case). Any
            // other key is searched recursively through all its subkeys.
            if (subkey.Name.EndsWith(@"\" + searchInRegistry.GetValueFromSubKey, StringComparison.OrdinalIgnoreCase))
            {
                var valueNames2 = subkey.GetValueNames();
                if (valueNames2 == null)
                {
                    Log($"FindAllApplicationPaths - valueNames == null - subkey.Name: {subkey.Name}");
                    return;
                }

                // The default value shows up in GetValueNames as an empty name, and a key without
                // one is skipped.
                var defaultValueNames = valueNames2.Where(vn => string.IsNullOrEmpty(vn)).ToList();
                if (!defaultValueNames.Any())
                {
                    Log($"FindAllApplicationPaths - !defaultValueName.Any() - subkey.Name: {subkey.Name}");
                    return;
                }

                var kind = subkey.GetValueKind(string.Empty);
                if (kind != RegistryValueKind.String)
                {
                    Log($"FindAllApplicationPaths - kind != RegistryValueKind.String - subkey.Name: {subkey.Name}");
                    return;
                }

                var applicationPath = subkey.GetValue(null) as string;
                if (applicationPath == null)
                {
                    Log($"FindAllApplicationPaths - applicationPath == null - subkey.Name: {subkey.Name}");
                    return;
                }

                CheckAndAddApplicationPath(applicationPaths, applicationPath);
            }
            else
            {
                // Recursion has no depth limit. An unopenable subkey arrives as null and returns
                // at the null check on entry.
                var subkeyNames = subkey.GetSubKeyNames();
                foreach (var subkeyName in subkeyNames)
                {
                    using (var subkey2 = subkey.OpenSubKey(subkeyName))
                    {
                        FindAllApplicationPaths(subkey2, applicationPaths, searchInRegistry);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a registry path into a folder to search. A path that does not exist contributes
        /// its drive root. An existing path is replaced by its parent, which is kept only if some
        /// configured file is found within MaxFolderSearchDeep levels; otherwise, or if the search
        /// throws, the drive root is used instead. For example, existing C:\Apps\Tool\bin adds
        /// C:\Apps\Tool when files are found there, and C:\ when none are.
        /// </summary>
        private void CheckAndAddApplicationPath(List<string> applicationPaths, string applicationPath)
        {
            Log($"CheckAndAddApplicationPath - applicationPath: {applicationPath}");

            if (!IOHelper.DirectoryExists(applicationPath))
            {
                Log($"CheckAndAddApplicationPath - !IOHelper.DirectoryExists");

                try
                {
                    var rootDirectory = new DirectoryInfo(applicationPath);
                    if (rootDirectory.Root != null)
                    {
                        var rootPath = rootDirectory.Root.FullName;
                        // List.Contains compares exact strings, so only a root with the same
                        // spelling counts as a duplicate.
                        if (applicationPaths.Contains(rootPath))
                        {
                            Log($"CheckAndAddApplicationPath - applicationPaths.Contains(rootPath - rootPath: {rootPath}");
                            return;
                        }

                        applicationPaths.Add(rootPath);
                        Log($"CheckAndAddApplicationPath - applicationPaths.Add(rootPath) - rootPath: {rootPath}");
                        return;
                    }
                    else
                    {
                        Log($"CheckAndAddApplicationPath - rootDirectory == null");
                    }
                }
                catch { }

                return;
            }
            Log($"CheckAndAddApplicationPath - IOHelper.DirectoryExists");

            var directory = new DirectoryInfo(applicationPath);
            var parent = directory.Parent;
            if (parent != null)
            {
                applicationPath = parent.FullName;
            }

            try
            {
                var fileNamesToSearch = GetFileNamesToSearch().Distinct();

                var foundedFullNames = fileNamesToSearch
                    .SelectMany(x => GetFoundedFullNames(applicationPath, x, 1))
                    .Distinct()
                    .ToList();

                if (!foundedFullNames.Any())
                {
                    try
                    {
                        var rootPath = directory.Root;
                        if (rootPath != null)
                        {
                            applicationPath = rootPath.FullName;
                        }
                    }
                    catch { }
                }
            }
            catch
            {
                try
                {
                    var rootPath = directory.Root;
                    if (rootPath != null)
                    {
                        applicationPath = rootPath.FullName;
                    }
                }
                catch { }
            }

            if (applicationPaths.Contains(applicationPath))
            {
                Log($"CheckAndAddApplicationPath - applicationPaths.Contains(applicationPath) - applicationPath: {applicationPath}");
                return;
            }

            applicationPaths.Add(applicationPath);
            Log($"CheckAndAddApplicationPath - applicationPaths.Add(rootPath) - applicationPath: {applicationPath}");
            return;
        }

        /// <summary>
        /// Collects the full names matching the file name in folder and its subfolders. With
        /// MaxFolderSearchDeep 10, the start folder is depth 1 and subfolders are searched down to
        /// depth 10. A folder that cannot be listed contributes nothing and does not stop its
        /// siblings.
        /// </summary>
        private List<string> GetFoundedFullNames(string folder, string fileNameToSearch, int deep)
        {
            var result = new List<string>();

            try
            {
                result.AddRange(IOHelper.DirectoryGetFiles(folder, fileNameToSearch));
            }
            catch { }

            try
            {
                if (deep < MaxFolderSearchDeep)
                {
                    var directories = IOHelper.DirectoryGetDirectories(folder);
                    foreach (var directory in directories)
                    {
                        result.AddRange(GetFoundedFullNames(directory, fileNameToSearch, deep + 1));
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// null returns every configured file name; true or false keeps only entries with that
        /// ShowDialog. Duplicate names are kept.
        /// </summary>
        private string[] GetFileNamesToSearch(bool? showDialog = null)
        {
            return FileNamesToSearch.Where(fnts => showDialog.HasValue ? fnts.ShowDialog == showDialog.Value : true).Select(f => f.FileName).ToArray();
        }

        /// <summary>
        /// Strips extensions and removes duplicates, so "App.exe" listed twice yields one "App".
        /// </summary>
        private string[] GetFileNamesToSearchWithoutExtensions(bool? showDialog = null)
        {
            return GetFileNamesToSearch(showDialog).Select(n => IOHelper.PathGetFileNameWithoutExtension(n)).Distinct().ToArray();
        }

        /// <summary>
        /// Expands each folder and drops exact-string duplicates while keeping the first order.
        /// </summary>
        private static List<string> ExpandEnvironmentVariables(List<string> folders)
        {
            var result = new List<string>();
            foreach (var folder in folders)
            {
                var expandedFolder = GetExpandedFolder(folder);
                Log($"ExpandEnvironmentVariables - folder: {folder}, expandedFolder: {expandedFolder}.");

                if (!result.Contains(expandedFolder))
                {
                    result.Add(expandedFolder);
                }
            }
            return result;
        }

        /// <summary>
        /// Rewrites the x86 program-folder variables when they are not defined, then expands all
        /// environment variables. null passes through unchanged.
        /// </summary>
        private static string GetExpandedFolder(string folder)
        {
            if (folder == null)
            {
                return folder;
            }

            folder = ReplaceIfNotExists(folder, "%CommonProgramFiles(x86)%", "%CommonProgramFiles%");

            folder = ReplaceIfNotExists(folder, "%ProgramFiles(x86)%", "%ProgramFiles%");

            return Environment.ExpandEnvironmentVariables(folder);
        }

        /// <summary>
        /// Finds from in any case and, when its variable is not defined, replaces the matched text
        /// in its own casing with to. For example, "%programfiles(x86)%\X" on a system without
        /// ProgramFiles(x86) becomes "%ProgramFiles%\X". When the variable exists, or from is
        /// absent, folder is returned unchanged.
        /// </summary>
        private static string ReplaceIfNotExists(string folder, string from, string to)
        {
            int fromIndex = folder.IndexOf(from, StringComparison.InvariantCultureIgnoreCase);
            if (fromIndex > -1)
            {
                var fromValue = Environment.GetEnvironmentVariable(from.Replace("%", string.Empty));
                if (fromValue == null)
                {
                    var value = folder.Substring(fromIndex, from.Length);
                    folder = folder.Replace(value, to);
                }
            }

            return folder;
        }

        /// <summary>
        /// Runs on the UI thread after the install worker. A handled error ends here. Otherwise it
        /// reports completion, asking for a restart if any of the target programs is running, and
        /// then closes the form.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Log("backgroundWorker_RunWorkerCompleted - start");
            timer.Stop();
            if (HandleError(e))
            {
                Log("backgroundWorker_RunWorkerCompleted - isReturn");
                return;
            }

            lblMsg.Text = "Completed.";
            lblMsg.Visible = true;

            timer.Stop();

            picProgress.Visible = true;

            var msg = $"Installation Completed, {PluginName} will be located in Window - Extensions";
            var cap = "Installation Completed";

            // Only entries with ShowDialog true are tested. Any running match replaces the plain
            // completion message with a restart request.
            var processesNames = GetRunningProcesses();
            if (processesNames.Any())
            {
                var joinedProcessesNames = string.Join(", ", processesNames.ToArray());
                var messageByPName = "Please restart " + joinedProcessesNames + " to load the plugin on next launch.";
                Log("backgroundWorker_RunWorkerCompleted - " + messageByPName);
                MessageBox.Show(messageByPName, "Please restart " + joinedProcessesNames, MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
                return;
            }

            Log("backgroundWorker_RunWorkerCompleted - " + msg);
            MessageBox.Show(msg, cap, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        /// <summary>
        /// Returns true when it has dealt with an error, so the caller must stop. For a
        /// KillProcessException it shows a message sized to the number of names and re-shows the
        /// install button. For access denied it shows the administrator message and closes. Any
        /// other error is shown in full before closing. It returns false when there is no error.
        /// </summary>
        private bool HandleError(RunWorkerCompletedEventArgs e)
        {
            Log("HandleError - start");

            if (e.Error != null)
            {
                var killEx = e.Error as KillProcessException;
                if (killEx != null)
                {
                    string countKillMsg = null;

                    // With no names, the message falls back to the folder path from the install
                    // pass.
                    if (killEx.ProcesesNames == null || killEx.ProcesesNames.Count == 0)
                    {
                        countKillMsg = "Installer can not delete folder \"" + killEx.Path + "\", please close correspondent application to continue or restart operating system and retry installation.";
                    }
                    else if (killEx.ProcesesNames.Count == 1)
                    {
                        countKillMsg = "Installer requires " + killEx.ProcesesNames[0] + " application to be closed before processing the installation. Please close it to continue.";
                    }
                    else if (killEx.ProcesesNames.Count > 1)
                    {
                        countKillMsg = "Please close the following applications to continue:\n\n" + string.Join(",\n", killEx.ProcesesNames.ToArray()) + ".";
                    }

                    if (countKillMsg != null)
                    {
                        lblMsg.Visible = false;
                        picProgress.Visible = false;

                        Log($"HandleError - KillProcessException - {countKillMsg}");

                        MessageBox.Show(countKillMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        // Only this branch leaves the form open. Clicking install again starts a
                        // new search, so the user can retry after closing the named programs.
                        picInstall.Visible = true;
                        return true;
                    }
                }

                // Checked after the KillProcessException branch, so a wrapped access error from
                // extraction still gets the administrator message.
                if (e.Error.IsTypeOfOrInnerExceptionContains<UnauthorizedAccessException>())
                {
                    Log("HandleError - UnauthorizedAccessException");
                    lblMsg.Visible = false;
                    picProgress.Visible = false;

                    PleaseRunWithAdministratorRightMsg(e.Error);
                    Close();
                    return true;
                }

                lblMsg.Visible = false;
                picProgress.Visible = false;
                Log($"HandleError - Error - {e.Error.ToString()}");
                MessageBox.Show(e.Error.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                Log("HandleError - end - error");
                return true;
            }
            else
            {
                Log("HandleError - end - no error");
            }

            return false;
        }

        /// <summary>
        /// Lists the extensionless file names (ShowDialog true) that occur, in any case, anywhere
        /// inside a running process name. For example, "App" matches a process named "AppHelper".
        /// Each name is added once.
        /// </summary>
        private List<String> GetRunningProcesses()
        {
            Log("GetRunningProcesses - start");
            var result = new List<string>();
            foreach (var executableFileName in GetFileNamesToSearchWithoutExtensions(true))
            {
                var fileNameWithoutExe = IOHelper.PathGetFileNameWithoutExtension(executableFileName);
                // A fresh process snapshot is taken for each name.
                var processes = Process.GetProcesses();
                if (processes != null && processes.Any(p => p.ProcessName.IndexOf(fileNameWithoutExe, StringComparison.InvariantCultureIgnoreCase) >= 0))
                {
                    if (!result.Contains(fileNameWithoutExe))
                    {
                        result.Add(fileNameWithoutExe);
                        Log($"GetRunningProcesses - result.Add(fileNameWithoutExe) - fileNameWithoutExe: {fileNameWithoutExe}");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Index of the next progress image, which ProgressChanged clamps by step and then
        /// increments. Retrying resets it only when nothing was found.
        /// </summary>
        public int ProgressStateInt { get; set; }
        private enum ProgresStep { Search, Copy, Completed }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChanged(e);
        }

        /// <summary>
        /// Clamps, draws and increments. Starting at 0, Search reports show progress1 and then
        /// progress2 repeatedly, because anything above 1 is clamped back to 1. Copy reports show
        /// progress3, since anything above 2 is clamped back to 2. Completed sets 3 and shows
        /// progress4. Copy also relabels the message while keeping the timer's dots.
        /// </summary>
        private void ProgressChanged(ProgressChangedEventArgs e)
        {
            var progressState = (ProgressState)e.UserState;

            Log("ProgressChanged - progressState.ProgresStep: " + progressState.ProgresStep);
            if (progressState.ProgresStep == ProgresStep.Copy)
            {
                if (lblMsg.Text.StartsWith("Search"))
                {
                    lblMsg.Text = lblMsg.Text.Replace("Searching", "Coping files");
                }

                if (ProgressStateInt > 2)
                {
                    ProgressStateInt = 2;  // co najwyżej 3
                }
            }
            else if (progressState.ProgresStep == ProgresStep.Completed)
            {
                ProgressStateInt = 3;
            }
            else
            {
                if (ProgressStateInt > 1)
                {
                    ProgressStateInt = 1; // co najwyżej 1
                }
            }

            switch (ProgressStateInt)
            {
                case 0: picProgress.Image = Properties.Resources.progress1; break;
                case 1: picProgress.Image = Properties.Resources.progress2; break;
                case 2: picProgress.Image = Properties.Resources.progress3; break;
                case 3: picProgress.Image = Properties.Resources.progress4; break;
                default: break;
            }

            ProgressStateInt++;
        }

        /// <summary>
        /// Cycles the trailing dots every 500 ms. "Searching..." becomes "Searching", then
        /// "Searching.", "Searching.." and "Searching..." again.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (lblMsg.Text.EndsWith("..."))
            {
                lblMsg.Text = lblMsg.Text.Replace("...", string.Empty);
            }
            else
            {
                lblMsg.Text = lblMsg.Text + ".";
            }
        }

        private void picInstall_MouseEnter(object sender, EventArgs e)
        {
            picInstall.Image = Properties.Resources.install_btn_hover;
        }

        private void picInstall_MouseLeave(object sender, EventArgs e)
        {
            picInstall.Image = Properties.Resources.install_btn_normal;
        }

        /// <summary>
        /// Carries the search outcome from the worker thread to the completion handler through
        /// e.Result.
        /// </summary>
        internal class InstallationResult
        {
            public bool NoInstallationFound { get; set; }
        }

        /// <summary>
        /// Runs the search on a worker thread. The result object is assigned to e.Result before
        /// searching, so the completion handler receives it even when no folder is found.
        /// </summary>
        private void backgroundWorkerSearcher_DoWork(object sender, DoWorkEventArgs e)
        {
            Log("backgroundWorkerSearcher_DoWork - start");

            var progressState = new ProgressState
            {
                ProgresStep = ProgresStep.Search
            };

            var result = new InstallationResult();
            e.Result = result;

            var worker = sender as BackgroundWorker;
            worker.ReportProgress(0, progressState);

            foldersForPluginInstalation = GetFoldersForPluginInstalation(worker, progressState);

            if (!foldersForPluginInstalation.Any())
            {
                Log("backgroundWorkerSearcher_DoWork - end - NoInstallationFound");
                result.NoInstallationFound = true;
            }

            foreach (var installation in foldersForPluginInstalation)
            {
                Log("backgroundWorkerSearcher_DoWork - end - InstallationFound: " + installation.ToString());
            }
        }

        private void backgroundWorkerSearcher_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChanged(e);
        }

        /// <summary>
        /// Runs on the UI thread after the search. When nothing is found, it sets the progress bar
        /// to the last image and shows the not-found dialog with the support address, then closes.
        /// For example, company " X" and names "A/B" produce "Can't find X A/B, ...". Otherwise it
        /// may run the debug mode check and then starts the install worker.
        /// </summary>
        private void backgroundWorkerSearcher_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Log("backgroundWorkerSearcher_RunWorkerCompleted - start");

            if (HandleError(e))
            {
                Log("backgroundWorkerSearcher_RunWorkerCompleted - isReturn");
                return;
            }

            var result = e.Result as InstallationResult;
            if (result.NoInstallationFound)
            {
                Log("backgroundWorkerSearcher_RunWorkerCompleted - NoInstallationFound");
                ProgressStateInt = 0;
                lblMsg.Visible = false;
                lblMsg.Text = "Searching...";
                picProgress.Image = Properties.Resources.progress4;
                picProgress.Visible = true;

                var names = string.Join("/", GetFileNamesToSearchWithoutExtensions(true));

                var companyName = string.IsNullOrEmpty(CompanyNameOfInstalledProducts) ? string.Empty : " " + CompanyNameOfInstalledProducts;
                var f = new FormCantFindAdobe();
                f.LinkLabelMail.Text = SupportEmail;
                var msg = string.Format("Can't find{0} {1}, please install and run installer again. If you need assistance please contact us at:", companyName, names);
                f.LabelCantFind.Text = msg;
                Log("backgroundWorkerSearcher_RunWorkerCompleted - " + msg);
                f.ShowDialog();
                Close();
                return;
            }

            // The debug mode check runs on the UI thread between search and install, at most once
            // per form, with the dot animation paused and the message hidden while the dialog may
            // show.
            if (!IsDebugModeChecked && CheckPlayerDebugMode)
            {
                timer.Stop();
                lblMsg.Visible = false;

                IsDebugModeChecked = true;
                ExecuteCheckPlayerDebugMode();

                lblMsg.Visible = true;
                timer.Start();
            }

            backgroundWorker.RunWorkerAsync();
            Log("backgroundWorkerSearcher_RunWorkerCompleted - end");
        }

        /// <summary>
        /// Disposes the designer's component container, which owns the timer, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. Both workers report progress to the handlers above. The message and
        /// progress bar start hidden until install is clicked. The timer ticks every 500 ms, and
        /// the form is fixed at 420 by 420.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.lblMsg = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.picProgress = new System.Windows.Forms.PictureBox();
            this.picInstall = new System.Windows.Forms.PictureBox();
            this.picBoxLogo = new System.Windows.Forms.PictureBox();
            this.lblName = new CustomLabel();
            this.backgroundWorkerSearcher = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.picProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInstall)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // lblMsg
            // 
            this.lblMsg.AutoSize = true;
            this.lblMsg.Location = new System.Drawing.Point(120, 301);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(64, 13);
            this.lblMsg.TabIndex = 4;
            this.lblMsg.Text = "Searching...";
            this.lblMsg.Visible = false;
            // 
            // timer
            // 
            this.timer.Interval = 500;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // picProgress
            // 
            this.picProgress.Image = ((System.Drawing.Image)(resources.GetObject("picProgress.Image")));
            this.picProgress.Location = new System.Drawing.Point(123, 320);
            this.picProgress.Margin = new System.Windows.Forms.Padding(0);
            this.picProgress.Name = "picProgress";
            this.picProgress.Size = new System.Drawing.Size(170, 10);
            this.picProgress.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picProgress.TabIndex = 6;
            this.picProgress.TabStop = false;
            this.picProgress.Visible = false;
            // 
            // picInstall
            // 
            this.picInstall.Image = global::PluginInstallerWinForms.Properties.Resources.install_btn_normal;
            this.picInstall.Location = new System.Drawing.Point(147, 301);
            this.picInstall.Name = "picInstall";
            this.picInstall.Size = new System.Drawing.Size(122, 45);
            this.picInstall.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picInstall.TabIndex = 5;
            this.picInstall.TabStop = false;
            this.picInstall.Click += new System.EventHandler(this.picInstall_Click);
            this.picInstall.MouseEnter += new System.EventHandler(this.picInstall_MouseEnter);
            this.picInstall.MouseLeave += new System.EventHandler(this.picInstall_MouseLeave);
            // 
            // picBoxLogo
            // 
            this.picBoxLogo.BackColor = System.Drawing.Color.Transparent;
            this.picBoxLogo.Image = ((System.Drawing.Image)(resources.GetObject("picBoxLogo.Image")));
            this.picBoxLogo.Location = new System.Drawing.Point(127, 119);
            this.picBoxLogo.Margin = new System.Windows.Forms.Padding(5);
            this.picBoxLogo.Name = "picBoxLogo";
            this.picBoxLogo.Size = new System.Drawing.Size(158, 156);
            this.picBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picBoxLogo.TabIndex = 0;
            this.picBoxLogo.TabStop = false;
            // 
            // lblName
            // 
            this.lblName.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblName.Font = new System.Drawing.Font("Segoe UI", 26F);
            this.lblName.Location = new System.Drawing.Point(11, 35);
            this.lblName.Margin = new System.Windows.Forms.Padding(0);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(397, 53);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "Some Installer";
            this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblName.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            // 
            // backgroundWorkerSearcher
            // 
            this.backgroundWorkerSearcher.WorkerReportsProgress = true;
            this.backgroundWorkerSearcher.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerSearcher_DoWork);
            this.backgroundWorkerSearcher.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerSearcher_ProgressChanged);
            this.backgroundWorkerSearcher.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerSearcher_RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(404, 381);
            this.Controls.Add(this.picProgress);
            this.Controls.Add(this.picInstall);
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.picBoxLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(420, 420);
            this.MinimumSize = new System.Drawing.Size(420, 420);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInstall)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The step is read by ProgressChanged on the UI thread after each report.
        /// </summary>
        private class ProgressState
        {
            public ProgresStep ProgresStep { get; set; }
        }

        /// <summary>
        /// Pairs a configured target with the directory where its file was found. ToString needs
        /// FileNameToSearch to be set.
        /// </summary>
        public class FileNameToSearchAndDirPair
        {
            public FileNameToSearch FileNameToSearch { get; set; }

            public string Directory { get; set; }

            public override string ToString()
            {
                return $"FileNameToSearchAndDirPair: Directory: {Directory}, FileNameToSearch: {FileNameToSearch.ToString()}";
            }
        }

        /// <summary>
        /// Static, so it is shared by every caller of Log; it serializes changes to tmpLog and
        /// writes to the log file.
        /// </summary>
        private static object logLock = new object();
    }
}
