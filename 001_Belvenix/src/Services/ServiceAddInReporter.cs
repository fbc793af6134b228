/*
 * Collects diagnostics for the add-in. makeLog formats an error entry, optionally appends it to a
 * daily local file, and hands it to SubmitLog. SubmitLog builds a one-entry logs payload and posts
 * it through the shared network client. Both skip their work according to flags on BelvenixAddin
 * unless forceLog is set. zipFiles compresses local log files to .gz and removes the originals.
 * LogSystemInfo and LogAddinVersion pass forceLog as true with values from SystemInf and
 * ProjectUtils. ResolutionIdentifier turns the screen width and DPI factor held on BelvenixAddin
 * into a size label and a font-size increment, and SystemInf reads operating-system details
 * through WMI queries.
 */
using NetOffice.WordApi;
using Newtonsoft.Json;
using Belvenix.Classes;
using Belvenix.Models;
using Belvenix.Properties;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;

namespace Belvenix.Services
{
    public class ServiceAddInReporter
    {
        #region SingletonSection
        private static ServiceAddInReporter instance = null;
        private static readonly object padlock = new object();

        public static ServiceAddInReporter Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new ServiceAddInReporter();
                    }
                    return instance;
                }
            }
        }
        #endregion SingletonSection

        public ServiceAddInReporter()
        {
        }

        public bool zipFiles(string userName)
        {
            try
            {
                // The userName argument is overwritten with the current Windows account name,
                // taking the part after the last backslash, so archive names always use the
                // logged-in account.
                userName = WindowsIdentity.GetCurrent().Name.Split('\\').Last();
                // The same folder that makeLog writes to.
                string addressLog = LogFolder();

                DirectoryInfo d = new DirectoryInfo(addressLog);
                bool isNotEmptyFlag = false;
                // GetFiles returns a fixed array, so the .gz files created inside this loop are
                // not visited again in the same call.
                foreach (var file in d.GetFiles())
                {
                    isNotEmptyFlag = true;
                    // Archives made by an earlier call are kept as they are.
                    if (file.Extension == ".gz")
                        continue;
                    // Archives are named user-ddMMyyyy-HHmmssfff.gz; one made in the same
                    // millisecond as an earlier one gets a -1, -2, ... suffix.
                    string rndString = DateTime.Now.ToString("-ddMMyyyy-HHmmssfff");
                    string resFileName = userName + rndString + ".gz";
                    for (int n = 1; File.Exists(addressLog + resFileName); n++)
                        resFileName = userName + rndString + "-" + n + ".gz";
                    using (FileStream fileToCompress = file.OpenRead())
                    {
                        // Hidden files are not compressed, but they still reach the delete step
                        // below.
                        if ((File.GetAttributes(file.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden)
                            using (FileStream zippedFile = File.Create(addressLog + resFileName))
                                using (GZipStream zipStream = new GZipStream(zippedFile, CompressionMode.Compress))
                                    fileToCompress.CopyTo(zipStream);
                    }
                    try
                    {
                        File.Delete(file.FullName);
                    }
                    catch
                    {
                        // When deletion fails, the file's extension becomes .bad; for example,
                        // ...\log1.txt becomes ...\log1.bad.
                        File.Move(file.FullName, Path.ChangeExtension(file.FullName, ".bad"));
                    }
                    finally
                    {
                    }
                }
                // True when the folder held at least one file; false when it was empty or any
                // exception escaped.
                return isNotEmptyFlag;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The folder the logs are written to: logLocalAddress under the assembly's folder, or
        /// under LogErrorAddress when that is set. logLocalAddress is joined by plain
        /// concatenation, so it must carry its own separators.
        /// </summary>
        private static string LogFolder()
        {
            Assembly exe = Assembly.GetExecutingAssembly();
            string codeBase = exe.CodeBase;
            Uri uri = new Uri(codeBase);
            string path = Path.GetDirectoryName(uri.LocalPath);
            if (BelvenixAddin.LogErrorAddress != "")
            {
                path = BelvenixAddin.LogErrorAddress;
            }
            return path + Settings.Default.logLocalAddress;
        }

        /// <summary>
        /// When logging is off and forceLog is false, returns true without doing anything.
        /// Otherwise it builds one text entry, writes it locally if LogLocal is set, and always
        /// passes it to SubmitLog. It returns false only when an exception escapes.
        /// </summary>
        public bool makeLog(string errorAddress, Exception ex = null, string stacktrace = "", string moreDetails = "", bool forceLog = false)
        {
            try
            {
                if (!forceLog && !BelvenixAddin.FlagIsOnSendLog)
                    return true;

                string addressLog = LogFolder();
                if (!Directory.Exists(addressLog))
                    Directory.CreateDirectory(addressLog);

                // One file per local calendar day, named yyyyMMdd.txt.
                string logFilename = addressLog + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                var logFileContent = DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss:fff") + "---LO---" + errorAddress;

                if (ex != null)
                {
                    // With an exception, the timestamp prefix is dropped. The entry becomes
                    // errorAddress followed by the message, the inner message, the full exception
                    // text, the supplied stack trace (or the exception's own when none is given)
                    // and the extra details when given, each after its own marker.
                    logFileContent = errorAddress + "---ME---" + ex.Message + "---IN---" + (ex.InnerException != null ? ex.InnerException.Message : "") + "---FL---" + ex.ToString() + (stacktrace != "" ? "---ST---:" + stacktrace : "---SC---:" + ex.StackTrace) + (moreDetails != "" ? "---DT---:" + moreDetails : "");
                }
                try
                {
                    // Kept in its own try, so a failure to read the version still lets the entry
                    // be written and sent.
                    logFileContent += " ---Version---" + ProjectUtils.AppVersion;
                }
                catch
                {
                }
                if (BelvenixAddin.LogLocal)
                {
                    File.AppendAllText(logFilename, logFileContent + Environment.NewLine);
                }

                List<object> temPList = new List<object>();
                temPList.Add(logFileContent);
                // Sent remotely whether or not LogLocal is set. Passing forceLog keeps SubmitLog's
                // gate consistent with the one above.
                SubmitLog(LogMessageType.DebugInfo, temPList, null, forceLog);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// async void: callers cannot await it, and every exception is swallowed inside. forceLog
        /// bypasses both flags; otherwise FlagIsOnSendLog must be set and FlagBelvenixOff clear.
        /// For example, with forceLog false, FlagIsOnSendLog true and FlagBelvenixOff true, nothing
        /// is sent. Each case reads inp1 (and sometimes inp2) by fixed positions, so callers must
        /// match that layout.
        /// </summary>
        public async void SubmitLog(Utils.LogMessageType logMsg, List<object> inp1, List<object> inp2, bool forceLog = false)
        {
            try
            {
                if ((forceLog || BelvenixAddin.FlagIsOnSendLog) && (forceLog || !BelvenixAddin.FlagBelvenixOff))
                {
                    string responseString = "";

                    List<logs> logs = new List<logs>();
                    logs tempLog = new logs();
                    tempLog.message = logMsg.GetDescription();
                    string logLevel = "";
                    switch (logMsg)
                    {
                        case LogMessageType.UsersSuggestion:
                            // inp1 must hold five items with an int first. A non-negative index is
                            // shifted to 1-based, so 0 gives "1", while a negative one is kept, so
                            // -1 stays "-1". inp2 is sent as the suggestions list.
                            var selectedIndex = (int)inp1[0] >= 0 ? ((int)inp1[0] + 1).ToString() : inp1[0].ToString();
                            var errorWord = inp1[1].ToString();
                            var selectedWord = inp1[2].ToString();
                            var errorCode = inp1[3].ToString();
                            var correctnessType = inp1[4].ToString();
                            tempLog.extra_fields.Add("rank", selectedIndex);
                            tempLog.extra_fields.Add("error", errorWord);
                            tempLog.extra_fields.Add("choosedWord", selectedWord);
                            tempLog.extra_fields.Add("suggestions", inp2);
                            tempLog.extra_fields.Add("errorCode", errorCode);
                            tempLog.extra_fields.Add("correctnessType", correctnessType);
                            logLevel = "INFO";
                            break;
                        // Reads nothing from inp1, which is why LogAddinVersion can pass null.
                        case LogMessageType.Version:
                            tempLog.extra_fields.Add("Word-Addin-Version", ProjectUtils.AppVersion);
                            logLevel = "INFO";
                            break;
                        case LogMessageType.SysInfo:
                            tempLog.extra_fields.Add("oName", inp1[0].ToString());
                            tempLog.extra_fields.Add("architecture", inp1[1].ToString());
                            tempLog.extra_fields.Add("manufacturer", inp1[2].ToString());
                            tempLog.extra_fields.Add("oVersion", inp1[3].ToString());
                            tempLog.extra_fields.Add("wVersion", inp1[4].ToString());
                            logLevel = "INFO";
                            break;
                        case LogMessageType.DebugInfo:
                            var messageInfo = inp1[0].ToString();
                            tempLog.extra_fields.Add("info", messageInfo);
                            logLevel = "DEBUG";
                            break;
                        case LogMessageType.AddinSpeed:
                            // An empty list sends nothing; otherwise the keys are speed1, speed2
                            // and so on, in list order.
                            if (inp1.Count == 0)
                                return;
                            for (int i = 0; i < inp1.Count; i++)
                            {
                                tempLog.extra_fields.Add("speed" + (i + 1).ToString(), inp1[i].ToString());
                            }
                            logLevel = "DEBUG";
                            break;
                        case LogMessageType.CountNames:
                            // Pairs inp1[i] as key with inp2[i] as value, so inp2 needs at least
                            // as many items. A repeated key throws in Add, which the outer catch
                            // swallows, so nothing is sent.
                            for (int i = 0; i < inp1.Count; i++)
                            {
                                tempLog.extra_fields.Add(inp1[i].ToString(), inp2[i].ToString());
                            }
                            logLevel = "INFO";
                            break;
                        default:
                            tempLog.extra_fields.Add("mode", "Test");
                            logLevel = "INFO";
                            break;
                    }
                    tempLog.level = logLevel;
                    logs.Add(tempLog);

                    var data = new
                    {
                        logs = logs
                    };

                    try
                    {
                        // A non-success status or an HttpRequestException ends the call quietly;
                        // the response body is read but used only for that check.
                        var response = await SingletonNetwork.instance.Post("/logs/logs/", data);
                        responseString = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            return;
                        }
                    }
                    catch (HttpRequestException)
                    {
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// One entry of the posted logs list. message comes from the LogMessageType description and
        /// level from the switch above.
        /// </summary>
        private class logs
        {
            public string message = "";
            public string level = "";
            public Dictionary<string, object> extra_fields = new Dictionary<string, object>();
        }

        /// <summary>
        /// The order matters: the SysInfo case reads positions 0 to 4 as oName, architecture,
        /// manufacturer, oVersion and wVersion.
        /// </summary>
        public void LogSystemInfo()
        {
            List<object> temPList = new List<object>();
            temPList.Add(SystemInf.Instance.GetOSName());
            temPList.Add(SystemInf.Instance.GetOSArchitecture());
            temPList.Add(SystemInf.Instance.GetManufacturer());
            temPList.Add(SystemInf.Instance.GetOSVersion());
            temPList.Add(SystemInf.Instance.GetWordVersion());
            SubmitLog(LogMessageType.SysInfo, temPList, null, true);
        }

        public void LogAddinVersion()
        {
            SubmitLog(LogMessageType.Version, null, null, true);
        }

    }

    public static class ResolutionIdentifier
    {
        /// <summary>
        /// Buckets the width as at most 1400, 1401 to 1600, or above 1600, combined with a DPI
        /// factor of exactly 1 or above 1. For example, 1920 at 1.25 gives "1900Scaled" and 1920 at
        /// 1.5 gives "1900Scaled+". A factor below 1 matches no branch and gives
        /// "UnknownDisplaySize".
        /// </summary>
        public static string GetDisplaySize()
        {
            if (BelvenixAddin.screenWidth <= 1400 && BelvenixAddin.dpiFactor == 1)
            {
                return "1400Normal";
            }
            else if (BelvenixAddin.screenWidth <= 1400 && BelvenixAddin.dpiFactor > 1)
            {
                return "1400Scaled";
            }
            else if (BelvenixAddin.screenWidth > 1400 && BelvenixAddin.screenWidth <= 1600 && BelvenixAddin.dpiFactor == 1)
            {
                return "1600Normal";
            }
            else if (BelvenixAddin.screenWidth > 1400 && BelvenixAddin.screenWidth <= 1600 && BelvenixAddin.dpiFactor > 1)
            {
                return "1600Scaled";
            }
            else if (BelvenixAddin.screenWidth > 1600 && BelvenixAddin.dpiFactor == 1)
            {
                return "1900Normal";
            }
            else if (BelvenixAddin.screenWidth > 1600 && BelvenixAddin.dpiFactor > 1 && BelvenixAddin.dpiFactor < 1.5)
            {
                return "1900Scaled";
            }
            else if (BelvenixAddin.screenWidth > 1600 && BelvenixAddin.dpiFactor >= 1.5)
            {
                return "1900Scaled+";
            }
            else
            {
                return "UnknownDisplaySize";
            }
        }

        /// <summary>
        /// Above 1900 pixels it returns 1.5 when the DPI factor exceeds 1.3 and 1 otherwise; from
        /// 1401 to 1900 it returns 1, and at 1400 or below it returns 0. For example, 1920 at 1.25
        /// gives 1.
        /// </summary>
        public static double GetOptimalFontSizeIncrement()
        {
            if (BelvenixAddin.screenWidth > 1900)
            {
                if (BelvenixAddin.dpiFactor > 1.3)
                {
                    return 1.5;
                }
                else
                {
                    return 1;
                }
            }
            else if (BelvenixAddin.screenWidth > 1400)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }

    internal class SystemInf
    {
        #region SingletonSection
        private static SystemInf instance = null;
        private static readonly object padlock = new object();

        public static SystemInf Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new SystemInf();
                    }
                    return instance;
                }
            }
        }
        #endregion SingletonSection

        /// <summary>
        /// Keeps the Caption of the last row the query returns, returns null when there are no
        /// rows, and returns a fixed text on any error.
        /// </summary>
        public string GetOSName()
        {
            try
            {
                string name = null;
                using var mOs = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                using var results = mOs.Get();

                foreach (var item in results)
                {
                    name = item["Caption"].ToString();
                }
                return name;
            }
            catch
            {
                return "cannot be found!";
            }
        }

        public string GetWordVersion()
        {
            try
            {
                // Any failure, such as Application not being set or the cast failing, returns
                // "nothing" instead of throwing.
                return ((_Application)BelvenixAddin.Application).Version.ToString();
            }
            catch
            {
                return "nothing";
            }
        }

        public string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// Same query pattern as GetOSName: the last row's Manufacturer, null for no rows, or fixed
        /// text on error.
        /// </summary>
        public string GetManufacturer()
        {
            try
            {
                string name = null;
                using var mOs = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                using var results = mOs.Get();

                foreach (var item in results)
                {
                    name = item["Manufacturer"].ToString();
                }
                return name;
            }
            catch
            {
                return "cannot be found!";
            }
        }

        /// <summary>
        /// Same pattern again for OSArchitecture; its error text starts with a capital letter,
        /// unlike the other two.
        /// </summary>
        public string GetOSArchitecture()
        {
            try
            {
                string name = null;
                using var mOs = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                using var results = mOs.Get();

                foreach (var item in results)
                {
                    name = item["OSArchitecture"].ToString();
                }
                return name;
            }
            catch
            {
                return "Cannot be found!";
            }
        }

    }
}
