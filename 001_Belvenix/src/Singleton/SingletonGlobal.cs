/*
 * Shared helpers for the add-in. They map single typed characters to names sent to the server,
 * open a URL in a browser, keep the JWT in persisted settings, and ask the server whether cached
 * error results for a document are still current. OpenUrl reads the user's default http handler
 * from the registry through findBrowser, then walks a fixed chain of browser executables, trying
 * each one only when the previous Process.Start threw. SaveJwtToken and GetJwtToken are the store
 * behind SingletonUser.Token. DicsTaskPane is a process-wide static dictionary keyed by string.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Belvenix.Classes;
using Belvenix.Classes.ClassInit;
using Belvenix.Models;
using Belvenix.Properties;
using Belvenix.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Belvenix.Singleton
{
    public class SingletonGlobal
    {
        #region SingletonSection
        public static SingletonGlobal instance = null;
        private static readonly object padlock = new object();

        public static SingletonGlobal Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new SingletonGlobal();
                    }
                    return instance;
                }
            }
        }
        #endregion SingletonSection

        /// <summary>
        /// Maps whitespace and control characters to fixed names; any other input, including
        /// multi-character text, comes back unchanged. For example, "\r" gives "Enter", a no-break
        /// space gives "SSpace", and "a" gives "a". A null input matches no case and falls to
        /// default, so null is returned.
        /// </summary>
        public string convertString4Server(string textInp)
        {
            string valueTemp = "NAN";
            try
            {
                switch (textInp)
                {

                    case "\r":
                        valueTemp = "Enter";
                        break;
                    case "\x000B":
                        valueTemp = "SEnter";
                        break;
                    case "\x0009":
                    // A run of spaces of exactly this length is reported as "Tab", the same as the
                    // tab character.
                    case "      ":
                        valueTemp = "Tab";
                        break;
                    case " ":
                        valueTemp = "Space";
                        break;
                    case "":
                        valueTemp = "Nothing";
                        break;
                    case "\x001E":
                        valueTemp = "Ctrl";
                        break;
                    case "\x00A0"://nbsp
                        valueTemp = "SSpace";
                        break;
                    default:
                        valueTemp = textInp;
                        break;
                }
                return valueTemp;
            }
            catch (Exception)
            {
                return valueTemp;
            }
        }

        /// <summary>
        /// Behaviour depends on findBrowser's answer. With null, the URL goes straight to the
        /// shell, outside any try, so a failure there reaches the caller. With "ie", named
        /// executables are tried before a final shell attempt. With any other recognised handler,
        /// the shell is tried first and the named executables follow. In the last two branches
        /// every failure is swallowed.
        /// </summary>
        public static void OpenUrl(string url)
        {
            string browsName = findBrowser();

            if (browsName == null)
                Process.Start(url);
            else if (browsName == "ie")
            {
                // Each attempt sits in the catch of the one before it, so the first executable
                // that starts stops the chain and later ones are never tried.
                try
                {
                    System.Diagnostics.Process.Start("Chrome", url);
                }
                catch//try to found chrome
                {
                    try
                    {
                        System.Diagnostics.Process.Start("Firefox", url);
                    }
                    catch (Exception)//try to found firefox
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("Opera", url);
                        }
                        catch (Exception)//try to found opera
                        {
                            try
                            {
                                System.Diagnostics.Process.Start("Safari", url);
                            }
                            catch (Exception)//try to found safari
                            {
                                try
                                {
                                    System.Diagnostics.Process.Start("msedge ", url);

                                }
                                catch (Exception)//try to found edge browser
                                {
                                    try
                                    {
                                        System.Diagnostics.Process.Start("IExplore ", url);

                                    }
                                    catch (Exception)//try to found internet explorer
                                    {
                                        try
                                        {
                                            // Last resort for the "ie" branch: the shell's own
                                            // association. An error here is dropped silently.
                                            System.Diagnostics.Process.Start(url);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The shell opens the URL with the registered default first; named executables are
                // tried only if that throws. This chain ends without a further shell attempt.
                try
                {
                    Process.Start(url);
                }
                catch (Exception)//try to found default broser
                {
                    try
                    {
                        System.Diagnostics.Process.Start("Chrome", url);

                    }
                    catch//try to found chrome
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("Firefox", url);

                        }
                        catch (Exception)//try to found firefox
                        {
                            try
                            {
                                System.Diagnostics.Process.Start("Opera", url);

                            }
                            catch (Exception)//try to found opera
                            {
                                try
                                {
                                    System.Diagnostics.Process.Start("Safari", url);

                                }
                                catch (Exception)//try to found safari
                                {
                                    try
                                    {
                                        System.Diagnostics.Process.Start("msedge ", url);

                                    }
                                    catch (Exception)//try to found edge browser
                                    {
                                        try
                                        {
                                            System.Diagnostics.Process.Start("IExplore ", url);

                                        }
                                        catch (Exception)//try to found internet explorer
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ProgId of the current user's http UserChoice association and classifies it by
        /// case-insensitive substring, in the order shown, with the first match winning. For
        /// example, a ProgId of "ChromeHTML" returns "chrome". It returns null when the key or
        /// value is missing or no substring matches.
        /// </summary>
        private static string findBrowser()
        {
            // The using block disposes the registry key on every return path inside it.
            using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                if (userChoiceKey != null)
                {
                    object progIdValue = userChoiceKey.GetValue("Progid");
                    if (progIdValue != null)
                    {
                        if (progIdValue.ToString().ToLower().Contains("chrome"))
                            return "chrome";
                        else if (progIdValue.ToString().ToLower().Contains("firefox"))
                            return "firefox";
                        else if (progIdValue.ToString().ToLower().Contains("safari"))
                            return "safari";
                        else if (progIdValue.ToString().ToLower().Contains("opera"))
                            return "opera";
                        else if (progIdValue.ToString().ToLower().Contains("msedge"))
                            return "edge";
                        else if (progIdValue.ToString().ToLower().Contains("ie.http"))
                            return "ie";
                        else
                            return null;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Persists the settings immediately, so GetJwtToken and later runs read the new value
        /// without waiting for an orderly shutdown.
        /// </summary>
        public static void SaveJwtToken(string token)
        {
            Settings.Default.jwtToken = token;
            Settings.Default.Save();
        }

        /// <summary>
        /// Returns whatever was last saved, which is null or empty when nothing has been stored
        /// yet.
        /// </summary>
        public static string GetJwtToken()
        {
            return Settings.Default.jwtToken;
        }

        /// <summary>
        /// Asks the sync-status endpoint whether the document changed after dateTime. It returns
        /// true only when the status is a success and has_changes is false or absent. The body is
        /// parsed before the status is checked, so a failing reply whose body is not JSON is logged
        /// as an exception. A failing reply with a JSON body returns false without a log entry. Any
        /// exception yields false, so a cache is trusted only on a positive answer.
        /// </summary>
        public async Task<bool> IsErrorCacheReliable(string dateTime, string docID)
        {
            try
            {
                var response = await SingletonNetwork.Instance.GetAsync("/api/sync-status/?document_id=" + docID + "&last_sync_at=" + dateTime);
                var responseString = await response.Content.ReadAsStringAsync();
                JObject json = JObject.Parse(responseString);
                // A reply without has_changes counts as no changes; for example, {} with status
                // 200 returns true.
                bool hasChanges = json["has_changes"]?.Value<bool>() ?? false;

                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                return !hasChanges;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonGlobal:IsErrorCacheReliable", ex, forceLog: true);
            }

            return false;
        }

        #region Dictionaries
        /// <summary>
        /// Static and shared by all code in the process, independent of Instance and not guarded by
        /// padlock.
        /// </summary>
        public static Dictionary<string, ClassWordProperties> DicsTaskPane = new Dictionary<string, ClassWordProperties>();
        #endregion Dictionaries
    }
}
