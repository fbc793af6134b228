/*
 * Answers Office ribbon callbacks for the add-in class: one stores the ribbon object, one runs
 * button actions, and two report whether controls are enabled or pressed. The action, enabled and
 * pressed callbacks share one pattern: read the dynamic context from the control, get a document
 * id through TryGetDocumentUniqueId, then switch on the control id. Each of them catches every
 * exception, logs it through ServiceAddInReporter with a method tag, and returns a fixed fallback
 * instead of letting the error reach Office.
 */
using System;
using System.Security.Principal;
using System.Windows.Forms;
using System.Windows.Input;
using Extensibility;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Newtonsoft.Json;
using Belvenix.Services;
using Belvenix.Utils;
using System.Runtime.CompilerServices;
using MessageBox = System.Windows.MessageBox;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;

namespace Belvenix
{
    public partial class BelvenixAddin : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Handlers for the About, SendMsg and Feedback buttons receive the raw context object,
        /// HelpWeb receives nothing, and the rest receive the document id. Ids not listed, or a
        /// null context, do nothing.
        /// </summary>
        public void OnAction(IRibbonControl control)
        {
            try
            {
                // Context is dynamic, so Body.Document is bound at run time. If the member is
                // missing, the binder throws, and the exception is caught and logged below.
                dynamic Body = control.Context;
                if (Body != null)
                {
                    // Only the out value is used here; the method's boolean result does not change
                    // which handler runs.
                    TryGetDocumentUniqueId(Body.Document, out string DocumentId);
                    switch (control.Id)
                    {
                        default:
                            break;
                        case "SettingBtn":
                            SettingBtn_Click(DocumentId);
                            break;
                        case "NotifBtn":
                            NotifBtn_Click(DocumentId);
                            break;
                        case "AboutUsBtn":
                            AboutUsBtn_Click(Body);
                            break;
                        case "HelpWebBtn":
                            HelpWebBtn_Click();
                            break;
                        case "HelpBtn":
                            HelpBtn_Click(DocumentId);
                            break;
                        case "IgnoresBtn":
                            IgnoresBtn_Click(DocumentId);
                            break;
                        case "SendMsgBtn":
                            SendMsgBtn_Click(Body);
                            break;
                        case "FeedBackBtn":
                            FeedBackBtn_Click(Body);
                            break;
                        case "PrimaryCorrectionBtn":
                            PrimaryCorrectionBtn_Click(DocumentId);
                            break;
                        case "SignOutBtn":
                            SignOutBtn_Click(DocumentId);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Swallowing the exception keeps a failed click from surfacing as an error inside
                // Word.
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:OnAction", ex);
            }
        }

        public void OnLoadRibbonUI(IRibbonUI ribbonUI)
        {
            // Kept in the class's ribbon field; this is the only place that field is set in this
            // code.
            ribbon = ribbonUI;
        }

        /// <summary>
        /// HomeTabButton, ActivateBtn and any id not listed are always enabled. The listed feature
        /// buttons follow CheckBelvenixIsRunning for the document. A null context gives false.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            try
            {
                if (control == null)
                {
                    // This throw is caught by the handler below, so a null control ends up enabled
                    // (true) rather than failing.
                    throw new ArgumentNullException("control");
                }
                dynamic Body = control.Context;
                if (Body != null)
                {
                    TryGetDocumentUniqueId(Body.Document, out string DocumentId);
                    switch (control.Id)
                    {
                        case "HomeTabButton":
                            return true;
                        case "ActivateBtn":
                            return true;
                        case "PrimaryCorrectionBtn":
                        case "EmlayiBtn":
                        case "NeviseBtn":
                        case "NeshaneBtn":
                        case "VirayeshiBtn":
                        case "NumberBtn":
                        case "FarhangBtn":
                        case "IgnoresBtn":
                        case "HelpBtn":
                        case "SignOutBtn":
                        case "SettingBtn":
                        case "NotifBtn":
                            // Example: with the checker stopped for a document, all twelve of
                            // these buttons grey out while ActivateBtn stays enabled.
                            return CheckBelvenixIsRunning(DocumentId);
                        default:
                            return true;
                    } //switch
                } //if (Body != null)
                return false;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:GetEnabled", ex);
                // On any error the control is left enabled.
                return true;
            }
        }

        public bool GetPressed(IRibbonControl control)
        {
            try
            {
                if (control == null)
                {
                    throw new ArgumentNullException("control");
                }
                dynamic Body = control.Context;
                if (Body != null)
                {
                    TryGetDocumentUniqueId(Body.Document, out string DocumentId);
                    switch (control.Id)
                    {
                        case "HomeTabButton":
                            // HomeTabButton and ActivateBtn show as pressed exactly while the
                            // checker runs for this document.
                            return CheckBelvenixIsRunning(DocumentId);

                        case "ActivateBtn":
                            return CheckBelvenixIsRunning(DocumentId);

                        case "EmlayiBtn":
                            // Each category's state is read per document under the ErrorType
                            // member's name. Note the keys that differ from the button names:
                            // VirayeshiBtn uses Edit, NumberBtn uses NUM, and FarhangBtn uses
                            // MSVB.
                            return ReadProperty(ErrorType.Emlayi.ToString(), typeof(bool), DocumentId);

                        case "VirayeshiBtn":
                            return ReadProperty(ErrorType.Edit.ToString(), typeof(bool), DocumentId);

                        case "NeshaneBtn":
                            return ReadProperty(ErrorType.Neshane.ToString(), typeof(bool), DocumentId);

                        case "NeviseBtn":
                            return ReadProperty(ErrorType.Nevise.ToString(), typeof(bool), DocumentId);

                        case "NumberBtn":
                            return ReadProperty(ErrorType.NUM.ToString(), typeof(bool), DocumentId);

                        case "FarhangBtn":
                            return ReadProperty(ErrorType.MSVB.ToString(), typeof(bool), DocumentId);

                    } //switch
                }//     if (Body != null)
                // Ids with no case here, such as PrimaryCorrectionBtn, and a null context fall
                // through to unpressed.
                return false;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:GetPressed", ex);
                // An error while reading a state also shows the toggle as unpressed.
                return false;
            }
        }
    }
}
