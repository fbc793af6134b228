/*
 * Supplies the ribbon's callback answers: labels, screentips, supertips, icons and visibility for
 * the add-in's buttons. The text callbacks and GetImageIcon share one path. Each reads the
 * control's Context and resolves its Document at run time, then passes the id from
 * TryGetDocumentUniqueId to SetActivateBtnState and reads one key from the result. GetImageIcon
 * then maps that key's value through the string overload of GetImage, and visibility depends on
 * the static FlagNotification. GetLabel, the tip callbacks and both GetImage overloads log
 * failures through ServiceAddInReporter and return a placeholder or null; GetImageIcon logs and
 * rethrows, and GetVisible returns false without logging.
 */
#define COM_PUBLISH
#define MAKE_CONFIG_FILE
#define EN_LOG

using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Extensibility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NetOffice;
using NetOffice.Exceptions;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using NetOffice.OfficeApi.Tools.Utils;

using Belvenix.Properties;
using Belvenix.Services;
using Belvenix.Utils;

using stdole;

namespace Belvenix
{
    /// <summary>
    /// belvenix addin
    /// </summary>
    public partial class BelvenixAddin : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Retrieves the label of the control.
        /// </summary>
        /// <param name="control">    The parameter is defined in the schema as an ID of type IDREF.  It is required. (The control does not provide this parameter.) The control to which this callback procedure applies. (The control does not provide this parameter.)</param>
        /// <returns>String instance.</returns>
        public string GetLabel(IRibbonControl control)
        {
            // Stays null unless TryGetDocumentUniqueId writes it through its out parameter.
            string uniquePanelId = default;

            try
            {
                // The explicit throw sends a null control into the catch below, so the caller gets
                // the placeholder label and a log entry rather than an exception.
                if (control == null)
                {
                    throw new ArgumentNullException("control");
                }
                // Context is dynamic, so the later .Document lookup is bound at run time. If the
                // context object has no Document member, the binder throws and the catch returns
                // the placeholder.
                dynamic selection = control.Context;

                // With no context the label still comes from SetActivateBtnState, which is passed
                // null instead of a document id.
                if (selection == null)
                {
                   return SetActivateBtnState(null)["label"];
                }

                // The return value is not checked; uniquePanelId is passed on exactly as the out
                // parameter left it.
                TryGetDocumentUniqueId(selection.Document, out uniquePanelId);
                // Only these two ids take their text from the activation state; any other control
                // bound to this callback gets the fixed placeholder.
                if (control.Id == "HomeTabButton" || control.Id == "ActivateBtn")
                {
                    return SetActivateBtnState(uniquePanelId)["label"];
                }
                return "(Missing Label)";

            }
            catch (System.Exception proxyEx)
            {
                // Logs under a fixed tag and returns the placeholder, so a failure shows up as
                // visible text instead of propagating out of the callback.
                ServiceAddInReporter.Instance.makeLog($"BelvenixAddin:GetLabel",proxyEx);
                return "(Missing Label)";
            }
        }

        /// <summary>
        /// Retrieves the screentip (tooltip) for the control.
        /// </summary>
        /// <param name="control">    The parameter is defined in the schema as an ID of type IDREF.  It is required. (The control does not provide this parameter.) The control to which this callback procedure applies. (The control does not provide this parameter.)</param>
        /// <returns>String instance.</returns>
        public string GetScreentip(IRibbonControl control)
        {
            string uniquePanelId = default;

            try
            {
                if (control == null)
                {
                    throw new ArgumentNullException("control");
                }
                dynamic selection = control.Context;

                // Unlike GetLabel, a missing context yields an empty tip here, and
                // SetActivateBtnState is not consulted at all.
                if (selection == null)
                {
                    return "";
                }

                TryGetDocumentUniqueId(selection.Document, out uniquePanelId);
                if (control.Id == "HomeTabButton" || control.Id == "ActivateBtn")
                {
                    // The key is passed exactly as written, and its capitalisation differs from
                    // the "label" key used by GetLabel.
                    return SetActivateBtnState(uniquePanelId)["Screentip"];
                }
                return "(Missing Screentip)";

            }
            catch (System.Exception proxyEx)
            {
                // Same handling as GetLabel: log, then return the placeholder string.
                ServiceAddInReporter.Instance.makeLog($"BelvenixAddin:GetScreentip", proxyEx);
                return $"(Missing Screentip)";
            }
        }

        /// <summary>
        /// Retrieves the supertip (long text box tip) for the control.
        /// </summary>
        /// <param name="control">    The parameter is defined in the schema as an ID of type IDREF.  It is required. (The control does not provide this parameter.) The control to which this callback procedure applies. (The control does not provide this parameter.)</param>
        /// <returns>String instance.</returns>
        public string GetSupertip(IRibbonControl control)
        {
            string uniquePanelId = default;

            try
            {
                if (control == null)
                {
                    throw new ArgumentNullException("control");
                }
                // Same flow as GetScreentip, differing only in the key read and the placeholder
                // text; a missing context again gives an empty string.
                dynamic selection = control.Context;

                if (selection == null)
                {
                    return "";
                }

                TryGetDocumentUniqueId(selection.Document, out uniquePanelId);
                if (control.Id == "HomeTabButton" || control.Id == "ActivateBtn")
                {
                    // Reads the "Supertip" key of the same state object used for the label and
                    // screentip, so all three texts follow the same document id.
                    return SetActivateBtnState(uniquePanelId)["Supertip"];
                }
                return "(Missing Supertip)";

            }
            catch (System.Exception proxyEx)
            {
                ServiceAddInReporter.Instance.makeLog($"BelvenixAddin:GetSupertip", proxyEx);
                return $"(Missing Supertip)";
            }
        }

        /// <summary>
        /// Retrieves the icon of the control.
        /// </summary>
        /// <param name="imageName">    The parameter is defined in the schema as an NMTOKEN which indicates the namespace within which the identifier of type <see cref="!:CT_IdMso" /> below applies to the control. Default value is msStandard.</param>
        /// <returns>stdole.IPictureDisp instance (see http://msdn.microsoft.com/en-us/library/office/aa338228(v=office.14).aspx ).</returns>
        public IPictureDisp GetImage(string imageName)
        {
            try
            {
                // A C# switch on a string compares ordinally, so names must match exactly:
                // "help.png" resolves but "Help.png" falls to the default. Each matching case
                // builds a new picture from the resource on every call.
                switch (imageName)
                {

                    case "Ignores.png":
                        return PictureConverter.ImageToPictureDisp(Resources.Ignores);

                    case "SignOutImage.png":
                        return PictureConverter.ImageToPictureDisp(Resources.SignOutImage);
                    case "help.png":
                        return PictureConverter.ImageToPictureDisp(Resources.Help);

                    case "helpWeb.png":
                        return PictureConverter.ImageToPictureDisp(Resources.HelpWeb);


                    case "Belvenix.png":
                        return PictureConverter.ImageToPictureDisp(Resources.Belvenix);

                    case "primarycorrection.png":
                        return PictureConverter.ImageToPictureDisp(Resources.primarycorrection);

                    case "aboutUs.png":
                        return PictureConverter.ImageToPictureDisp(Resources.aboutUs);
                    case "setting.png":
                        return PictureConverter.ImageToPictureDisp(Resources.setting);
                    case "notification.png":
                        return PictureConverter.ImageToPictureDisp(Resources.notification);
                    case "Nevise.png":
                        return PictureConverter.ImageToPictureDisp(Resources.Nevise);
                    case "Neshane.png":
                        return PictureConverter.ImageToPictureDisp(Resources.Neshane);
                    case "Emla.png":
                        return PictureConverter.ImageToPictureDisp(Resources.Emla);
                    case "virastari.png":
                        return PictureConverter.ImageToPictureDisp(Resources.virastari);
                    case "numbers.png":
                        return PictureConverter.ImageToPictureDisp(Resources.numbers);

                    case "Farhang.png":
                        return PictureConverter.ImageToPictureDisp(Resources.Farhang);
                    case "sendMessage.png":
                        return PictureConverter.ImageToPictureDisp(Resources.sendMessage);
                    case "FeedBack.png":
                        return PictureConverter.ImageToPictureDisp(Resources.FeedBack);

                    // Unknown names give null, which GetImageIcon hands straight back to the
                    // ribbon. The control overload below instead falls back to the main icon.
                    default:
                        return null;

                }
            }
            catch (Exception ex)
            {
                // Conversion errors are logged and also produce null.
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:GetImage", ex);
                return null;
            }





        }


        /// <summary>
        /// Retrieves the icon of the control.
        /// </summary>
        /// <param name="control">    The parameter is defined in the schema as an ID of type IDREF.  It is required. (The control does not provide this parameter.) The control to which this callback procedure applies. (The control does not provide this parameter.)</param>
        /// <returns>stdole.IPictureDisp instance (see http://msdn.microsoft.com/en-us/library/office/aa338228(v=office.14).aspx ).</returns>
        public IPictureDisp GetImageIcon(IRibbonControl control)
        {
            string uniquePanelId = default;

            try
            {
                if (control == null)
                {
                    throw new ArgumentNullException("control");
                }
                // Dynamic as in GetLabel, so a context without a Document member fails at run time
                // and reaches the catch.
                dynamic selection = control.Context;

                if (selection == null)
                {
                    // Without a context, the icon name comes from
                    // SetActivateBtnState(null)["image"]. That value must equal one of the file
                    // names in GetImage(string), or the icon is null.
                    return GetImage(SetActivateBtnState(null)["image"]);
                }

                TryGetDocumentUniqueId(selection.Document, out uniquePanelId);

                // Unlike the text callbacks, the control id is not checked here, so every control
                // bound to this callback shows the activation-state icon.
                return GetImage(SetActivateBtnState(uniquePanelId)["image"]);

            }
            catch (System.Exception proxyEx)
            {
                ServiceAddInReporter.Instance.makeLog($"BelvenixAddin:GetImageIcon", proxyEx);
                // Rethrows after logging, so the exception reaches the ribbon host instead of a
                // fallback value; this is the only catch block here that does so.
                throw;
            }
        }

        /// <summary>
        /// Retrieves the icon of the control.
        /// </summary>
        /// <param name="control">    The parameter is defined in the schema as an ID of type IDREF.  It is required. (The control does not provide this parameter.) The control to which this callback procedure applies. (The control does not provide this parameter.)</param>
        /// <returns>stdole.IPictureDisp instance (see http://msdn.microsoft.com/en-us/library/office/aa338228(v=office.14).aspx ).</returns>
        public IPictureDisp GetImageSetting(IRibbonControl control)
        {
            // Ignores the control and builds the main Belvenix picture on every call, with no
            // exception handling.
            return PictureConverter.ImageToPictureDisp(Resources.Belvenix);
        }

        public bool GetVisible(IRibbonControl control)
        {
            try
            {
                // Only NotifBtn depends on FlagNotification; every other id is visible. A null
                // control makes control.Id throw, and the catch turns that into false.
                if (control.Id == "NotifBtn")
                {
                    if (!FlagNotification)
                        return false;

                }
                return true;

            }
            catch (System.Exception)
            {
                // Any failure hides the control and, unlike the other callbacks, is not logged.
                return false;
            }
        }

        private static string GetResourceText(string resourceName)
        {
            try
            {
                // Scans the manifest resource names one by one and compares them
                // case-insensitively. A request that differs from the stored name only in letter
                // case still matches, and the first match wins.
                Assembly asm = Assembly.GetExecutingAssembly();
                string[] resourceNames = asm.GetManifestResourceNames();
                for (int i = 0; i < resourceNames.Length; ++i)
                {
                    if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The stream is read to the end as text with StreamReader's default
                        // encoding handling (UTF-8 unless a byte order mark says otherwise) and is
                        // disposed by the using block.
                        using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                        {
                            if (resourceReader != null)
                            {
                                return resourceReader.ReadToEnd();
                            }
                        }
                    }
                }

                // No matching name gives null, as does any exception, which is logged first.
                return null;
            }
            catch (System.Exception proxyEx)
            {
                ServiceAddInReporter.Instance.makeLog($"BelvenixAddin:GetResourceText",proxyEx);
                return null;
            }

        }

        /// <summary>
        /// Retrieves the icon of the control.
        /// </summary>
        /// <param name="control">    The parameter is defined in the schema as an ID of type IDREF.  It is required. (The control does not provide this parameter.) The control to which this callback procedure applies. (The control does not provide this parameter.)</param>
        /// <returns>stdole.IPictureDisp instance (see http://msdn.microsoft.com/en-us/library/office/aa338228(v=office.14).aspx ).</returns>
        public IPictureDisp GetImage(IRibbonControl control)
        {
            try
            {
                // Maps ribbon control ids to embedded images, and several ids share one image. For
                // example, HomeTabButton and ActivateBtn both get the Belvenix icon, and
                // VirayeshiBtn and VirastariSettingBtn both get virastari.
                switch (control.Id)
                {

                    case "HomeTabButton":
                        return PictureConverter.ImageToPictureDisp(Resources.Belvenix);

                    case "ActivateBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.Belvenix);

                    case "IgnoresBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.Ignores);


                    case "EmlayiBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.Emla);



                    case "VirayeshiBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.virastari);


                    case "NeshaneBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.Neshane);


                    case "NeviseBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.Nevise);


                    case "NumericSettingBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.numbers);


                    case "FarhangBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.Farhang);




                    case "VirastariSettingBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.virastari);




                    case "AboutUsBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.aboutUs);



                    case "HelpBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.Help);


                    case "HelpWebBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.HelpWeb);


                    case "SendMsgBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.sendMessage);


                    case "PrimaryCorrectionBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.primarycorrection);


                    case "SignOutBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.SignOutImage);

                    case "FeedBackBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.FeedBack);

                    case "SettingBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.setting);
                    case "NotifBtn":
                        return PictureConverter.ImageToPictureDisp(Resources.notification);

                    // Unknown ids fall back to the main icon rather than null, so a button added
                    // without its own case shows the Belvenix picture.
                    default:
                        return PictureConverter.ImageToPictureDisp(Resources.Belvenix);

                }
            }
            catch (System.Exception proxyEx)
            {
                // The log tag carries the IRibbonControl suffix so entries from this overload can
                // be told apart from the string overload's.
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:GetImage:IRibbonControl", proxyEx);
             var selection = control.Context;
                return null;
            }

        }
    }
}
