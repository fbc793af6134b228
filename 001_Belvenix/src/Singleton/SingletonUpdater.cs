/*
 * Checks a server for a newer add-in version, downloads the packaged setup and runs it, and
 * reports progress and results through three events. CheckUpdateExist fetches version info and
 * compares it part by part with the running version. GetVersionInfo caches what it fetches in
 * _versionInfo, which CheckCriticalUpdate and GetVersionDetails read. UpdateToLatestVersion gets
 * the download link, clears old setups and starts an asynchronous download; Completed then hands
 * unzipping and running the setup to a new thread. flagCheckVersion blocks a second update until
 * the download ends or fails, and two static helpers search sibling version folders of the
 * settings store for an older user.config.
 */
using Newtonsoft.Json;
using Belvenix.Models;
using Belvenix.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Belvenix.Singleton
{
    /// <summary>
    /// One shared instance through Instance. Its fields carry state from UpdateToLatestVersion to
    /// Completed and WorkThreadFunction, so only one update is tracked at a time.
    /// </summary>
    public class SingletonUpdater
    {
        private static SingletonUpdater instance = null;

        static readonly object padlock = new object();

        /// <summary>
        /// True while an update is under way; UpdateToLatestVersion ignores calls while it is set
        /// unless Force is passed.
        /// </summary>
        bool flagCheckVersion = false;
        /// <summary>
        /// Set together with flagCheckVersion, so Completed clears both once the download ends;
        /// each failure path also clears both.
        /// </summary>
        bool lockWasTaken = false;

        /// <summary>
        /// Set by UpdateToLatestVersion and read later on the worker thread by WorkThreadFunction.
        /// </summary>
        string localAddressDownload = "";
        string localAddressUnzip = "";
        string exeName = "";
        string updateArg = "";

        /// <summary>
        /// Uses the shared client, so these GET requests go to its BaseAddress and carry whatever
        /// Authorization header the last Post, Put or Delete left in place.
        /// </summary>
        static SingletonNetwork httpClient = SingletonNetwork.Instance;
        private AppVersion _versionInfo;

        public delegate void ProgressChangedHandler(int progressPercentage, long bytesReceived, long totalBytesToReceive);
        public delegate void DownloadCompletedHandler(bool success, string errorMessage);
        public delegate void SetupCompletedHandler(bool success);

        public event ProgressChangedHandler ProgressChanged;
        public event DownloadCompletedHandler DownloadCompleted;
        /// <summary>
        /// SetupCompleted is raised on the worker thread that Completed starts, not on the caller's
        /// thread.
        /// </summary>
        public event SetupCompletedHandler SetupCompleted;

        public static SingletonUpdater Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new SingletonUpdater();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Returns true only when the server asks to inform the user and its version is higher.
        /// Versions are compared as integers, major, then minor, then patch: client 1.9.3 against
        /// server 1.10.0 has equal majors and 10 &gt; 9, so the result is true. Fewer than three
        /// parts, or a non-numeric part, throws to the caller.
        /// </summary>
        public async Task<bool> CheckUpdateExist()
        {
            var versionInfo =  await GetVersionInfo();
            if (versionInfo == null || !versionInfo.Inform_user)
                return false;

            var partsClient = ProjectUtils.AppVersion.Split('.');
            var partsServer = versionInfo.Version_no.Split('.');

            var clientPart0 = Convert.ToInt32(partsClient[0]);
            var clientPart1 = Convert.ToInt32(partsClient[1]);
            var clientPart2 = Convert.ToInt32(partsClient[2]);

            var serverPart0 = Convert.ToInt32(partsServer[0]);
            var serverPart1 = Convert.ToInt32(partsServer[1]);
            var serverPart2 = Convert.ToInt32(partsServer[2]);

            var updateExist = false;
            if (serverPart0 > clientPart0)
            {
                updateExist = true;
            }
            else if (serverPart0 == clientPart0 && serverPart1 > clientPart1)
            {
                updateExist = true;
            }
            else if (serverPart0 == clientPart0 && serverPart1 == clientPart1 && serverPart2 > clientPart2)
            {
                updateExist = true;
            }
            return updateExist;
        }

        /// <summary>
        /// Returns null on any failure. The status code is not checked, so an error body that does
        /// not deserialize, or that lacks Version_no, ends in the catch, and the raw text is added
        /// to the log tag.
        /// </summary>
        private async Task<AppVersion> GetVersionInfo()
        {
            var responseString = "";
            try
            {
                HttpResponseMessage response = await httpClient.GetAsync("/api/update-info/");
                responseString = await response.Content.ReadAsStringAsync();
                _versionInfo = JsonConvert.DeserializeObject<AppVersion>(responseString);
                // The -f marker is removed wherever it appears, so 2.4.1-f becomes 2.4.1 and can
                // be parsed by the numeric comparison.
                if (_versionInfo.Version_no.Contains("-f"))
                {
                    _versionInfo.Version_no = _versionInfo.Version_no.Replace("-f", "");
                }
                return _versionInfo;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonUpdater:GetVersionInfo:"+ responseString, ex,"","",true);
                return null;
            }
        }

        //Checks if new version is critical and requires user to update
        public bool CheckCriticalUpdate()
        {
            // False until a version has been fetched.
            return _versionInfo?.Is_critical ?? false;
        }

        //Get a list of version details
        public List<string> GetVersionDetails()
        {
            // Never returns null: it returns an empty list when nothing was fetched or the server
            // sent no list.
            return _versionInfo?.version_details_list ?? new List<string>();
        }


        /// <summary>
        /// Runs when the WebClient download ends. It disposes the client and reports the outcome;
        /// on success it starts a separate thread, so the blocking wait on the installer does not
        /// hold this callback. The finally clears the flags on both paths, so a new update can
        /// start while the setup is still running.
        /// </summary>
        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                (sender as WebClient)?.Dispose();
                if (e.Error != null)
                {
                    DownloadCompleted?.Invoke(false, e.Error.Message);
                    return;
                }
                DownloadCompleted?.Invoke(true, null); // تأیید دانلود فایل
                System.Threading.Thread thdWork = new System.Threading.Thread(WorkThreadFunction);
                thdWork.Start();
            }
            finally
            {
                if (lockWasTaken)
                {
                    flagCheckVersion = false;
                    lockWasTaken = false;
                }
            }
        }
        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions; results
        /// arrive only through DownloadCompleted, ProgressChanged and SetupCompleted.
        /// </summary>
        public async void UpdateToLatestVersion(bool Force=false, bool userClick=false)
        {
            var responseString = "";
            try
            {

                if (!flagCheckVersion || Force)
                {
                    // An update the user clicked runs the setup without arguments; otherwise the
                    // setup receives the fixed argument string below.
                    if (userClick)
                    {
                        updateArg = "";
                    }
                    else
                    {
                        updateArg = "/exenoui /qn";
                    }

                    flagCheckVersion = true;
                    lockWasTaken = true;
                    HttpResponseMessage response = await httpClient.GetAsync("/api/download-link/");
                    responseString = await response.Content.ReadAsStringAsync();
                    // The link is taken by splitting the text rather than parsing JSON: everything
                    // after the link-last-version key, with braces and quotes removed. The value
                    // therefore has to be the last field, and a missing key throws into the catch
                    // at index 1.
                    responseString = responseString.Split(new string[] { "\"link-last-version\":" }, StringSplitOptions.None)[1];
                    var newVersionLink = responseString.Replace("}", "").Replace("\"", "");
                    // An https service hands out its setup only over https, so it cannot be swapped on the way.
                    if (httpClient.BaseAddress.Scheme == Uri.UriSchemeHttps && new Uri(newVersionLink).Scheme != Uri.UriSchemeHttps)
                        throw new InvalidOperationException("The download link is not https: " + newVersionLink);

                    // The WebClient is disposed in Completed once the download ends, or below when
                    // no version info is found.
                    WebClient webClient = new WebClient();
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                    webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                    var parts = newVersionLink.Split('/');
                    var BelvenixAddin = System.Reflection.Assembly.GetExecutingAssembly();
                    string cb = BelvenixAddin.CodeBase;

                    var uri = new Uri(cb);
                    string updateFolder = Path.GetDirectoryName(uri.LocalPath);
                    var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    updateFolder = Directory.GetParent(updateFolder).FullName;
                    // Setups are kept in a fixed folder under roaming application data, which is
                    // created if missing.
                    updateFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PELRATRO\\BelvenixPlus\\Update";
                    if (!Directory.Exists(updateFolder))
                        Directory.CreateDirectory(updateFolder);
                    string[] exeFiles = Directory.GetFiles(updateFolder, "*.exe");
                    //Delete all update setup
                    string[] zipFiles = Directory.GetFiles(updateFolder, "*.zip");

                    // Leftover exe and zip files from earlier updates are removed, and any file
                    // that cannot be deleted is skipped.
                    foreach (var f in exeFiles)
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch
                        {

                        }
                    }
                    foreach (var f in zipFiles)
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch
                        {

                        }
                    }

                    // Version info is fetched again so the exe name expected inside the archive
                    // follows the server's version; version 2.4.1 expects belvenix_2.4.1.exe.
                    var version = await GetVersionInfo();
                    if (version != null)
                    {
                        var parts2 = newVersionLink.Split('/');

                        exeName = "belvenix_" + version.Version_no + ".exe";
                        localAddressDownload = updateFolder + "\\" + parts2[parts2.Length - 1];
                        localAddressUnzip = updateFolder + "\\";
                        // Both the link and the local path switch from .exe to .zip, so a link
                        // ending in setup_2.exe is fetched and saved as setup_2.zip, which must
                        // hold the exe at its root.
                        newVersionLink = newVersionLink.Replace(".exe", ".zip");
                        localAddressDownload = localAddressDownload.Replace(".exe", ".zip");
                        // Returns immediately, and the method ends with both flags still set;
                        // Completed clears them.
                        webClient.DownloadFileAsync(new Uri(newVersionLink), localAddressDownload);

                    }
                    else
                    {
                        // With no version info, the client and the flags are released and failure
                        // is reported without a message.
                        webClient.Dispose();
                        flagCheckVersion = false;
                        lockWasTaken = false;
                        DownloadCompleted?.Invoke(false, null);
                    }
               }

            }
            catch (Exception ex)
            {
                // Any failure before the download starts clears both flags, so a later call can
                // try again.
                flagCheckVersion = false;
                lockWasTaken = false;
                ServiceAddInReporter.Instance.makeLog("SingletonUpdater:UpdateToLatestVersion:" + responseString, ex,"","",true);
                DownloadCompleted?.Invoke(false, ex.Message);

            }
            finally
            {
            }

        }
        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // متدهایی که پروگرس بار رو در فرم اصلی بروزرسانی می کنند

            ProgressChanged?.Invoke(e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive);
        }

        /// <summary>
        /// An async void method with no awaits, run on the thread that Completed starts.
        /// </summary>
        async void WorkThreadFunction()
        {
            try
            {
                // ExtractToDirectory throws if a file of the same name already exists in the
                // folder; the cleanup before the download removes earlier exe files.
                ZipFile.ExtractToDirectory(localAddressDownload, localAddressUnzip);

                // Blocks this thread until the setup exits. Exit code 0 counts as success; any
                // other code is logged and reported as failure.
                var P = System.Diagnostics.Process.Start(localAddressUnzip + exeName, updateArg);
                P.WaitForExit();
                if (P.ExitCode == 0)
                {
                    SetupCompleted?.Invoke(true);
                }
                else
                {
                    ServiceAddInReporter.Instance.makeLog($"SingletonUpdater:WorkThreadFunction: {P.ExitCode}", new Exception(""), "", "",true);
                    SetupCompleted?.Invoke(false);
                }
            }
            catch (Exception ex)
            {
                SetupCompleted?.Invoke(false);
                ServiceAddInReporter.Instance.makeLog("SingletonUpdater:WorkThreadFunction", ex, "", "",true);
            }
        }

        // را انجام می دهد Migration این متد وضعیت
        public static bool IsUserUpgradedFromOldVersion()
        {
            try
            {
                // The per-user config sits in a folder named after the version, and the parent of
                // that folder holds sibling version folders, which are scanned for an older
                // user.config.
                var currentConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                var currentPath = currentConfig.FilePath;
                var currentDir = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(currentPath));
                var parentDir = currentDir.Parent;
                if (parentDir == null || !parentDir.Exists) return false;

                var currentVersion = ParseVersion(currentDir.Name);
                var versionDirs = parentDir.GetDirectories();

                foreach (var dir in versionDirs)
                {
                    if (string.Equals(dir.Name, currentDir.Name, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var dirVersion = ParseVersion(dir.Name);
                    if (dirVersion != null && currentVersion != null && dirVersion >= currentVersion)
                        continue;

                    // بررسی وجود فایل تنظیمات قدیمی با کلیدهای شاخص
                    var oldConfigPath = System.IO.Path.Combine(dir.FullName, "user.config");
                    if (System.IO.File.Exists(oldConfigPath))
                    {
                        var content = System.IO.File.ReadAllText(oldConfigPath);
                        // A plain, case-sensitive text search, so any of these four strings
                        // anywhere in the file is enough.
                        if (content.Contains("showRibbonHelp") ||
                        content.Contains("Notification") ||
                        content.Contains("jwtToken") ||
                        content.Contains("showErrorDetectionHelp"))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }

            // Also the result when any IO or config error was swallowed above.
            return false;
        }

        // متد جدید برای خواندن مقادیر ذخیره شده از نسخه های قدیمی
        public static string ReadValueFromOldConfig(string settingName)
        {
            try
            {
                // Unlike the check above, every sibling folder is searched regardless of its
                // version, in GetDirectories order, and the first match wins.
                var currentConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                var currentDir = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(currentConfig.FilePath));
                var parentDir = currentDir.Parent;
                if (parentDir == null) return null;

                var versionDirs = parentDir.GetDirectories();
                foreach (var dir in versionDirs)
                {
                    if (string.Equals(dir.Name, currentDir.Name, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var oldConfigPath = System.IO.Path.Combine(dir.FullName, "user.config");
                    if (System.IO.File.Exists(oldConfigPath))
                    {
                        // خواندن فایل XML
                        var doc = System.Xml.Linq.XDocument.Load(oldConfigPath);
                        // Takes the first setting element whose name attribute equals settingName
                        // exactly; the text of its value element is returned even when empty.
                        var setting = doc.Descendants("setting")
                                        .FirstOrDefault(x => (string)x.Attribute("name") == settingName);

                        if (setting != null && setting.Element("value") != null)
                        {
                            return setting.Element("value").Value;
                        }
                    }
                }
            }
            catch { }
            // Null when nothing is found or any read or XML error occurred.
            return null;
        }

        /// <summary>
        /// Returns null for names that are not versions, such as a folder named backup, so callers
        /// treat those folders as having an unknown version.
        /// </summary>
        private static Version ParseVersion(string folderName)
        {
            if (Version.TryParse(folderName, out Version version))
                return version;
            return null;
        }

        /// <summary>
        /// Target of the update-info JSON; Newtonsoft matches property names without regard to
        /// case.
        /// </summary>
        public class AppVersion
        {
            public string Version_no { get; set; }
            public List<string> version_details_list { get; set; }
            public bool Is_critical { get; set; }
            public bool Inform_user { get; set; }
            public DateTime Created_at { get; set; }
        }

    }
}
