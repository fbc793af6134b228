/*
 * Keeps per-document add-in state in SingletonGlobal.DicsTaskPane, keyed by an id read from a
 * document variable through TryGetDocumentUniqueId, which almost every method here calls first.
 * Error-category toggles edit the ErrTypes list of that entry, and task pane visibility events
 * push the visible state into the entry's panel, its IsRunning flag, the activate button and the
 * ribbon. The two save routines turn the panel's errors into JSON and store them as custom XML
 * parts, first deleting older parts in the same namespace. They save the document only when
 * several conditions hold.
 */
using Extensibility;
using Newtonsoft.Json;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Behind;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Events;
using Microsoft.Win32;
using Belvenix.Classes.ClassInit;
using Belvenix.Panels;
using Belvenix.Services;
using Belvenix.Models;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.IfaceIDs;
using System.Data;
using System.Web;
using System.Windows;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Linq;
using Application = System.Windows.Forms.Application;
using Button = NetOffice.OfficeApi.Button;
using System.Windows.Forms;

namespace Belvenix
{
    public partial class BelvenixAddin : ICustomTaskPaneConsumer, IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Turns one category on or off in the entry's ErrTypes list. Adding checks Exists first,
        /// so calling it twice leaves one tuple, and removal uses RemoveAll, so every copy goes. An
        /// ErrorType value with no case here leaves the list unchanged.
        /// </summary>
        private void AddorRemoveErrTypes(ErrorType errType, bool bVal, string uniquePanelId)
        {
            try
            {
                // The indexer throws KeyNotFoundException for an unknown id, and the catch below
                // only logs it, so no list is changed.
                var errTypes = SingletonGlobal.DicsTaskPane[uniquePanelId].ErrTypes;
                switch (errType)
                {
                    case ErrorType.Emlayi:
                        if (bVal)
                        {
                            if (!errTypes.Exists(st => st.Item1 == ErrorType.Emlayi))
                            {
                                errTypes.Add(new Tuple<ErrorType, int>(ErrorType.Emlayi, 0));
                            }
                        }
                        else
                        {
                            if (errTypes.Exists(st => st.Item1 == ErrorType.Emlayi))
                            {
                                errTypes.RemoveAll(item => item.Item1 == ErrorType.Emlayi);
                            }
                        }
                        break;
                    case ErrorType.Nevise:
                        if (bVal) { if (!errTypes.Exists(st => st.Item1 == ErrorType.Nevise)) errTypes.Add(new Tuple<ErrorType, int>(ErrorType.Nevise, 0)); }
                        else { if (errTypes.Exists(st => st.Item1 == ErrorType.Nevise)) errTypes.RemoveAll(item => item.Item1 == ErrorType.Nevise); }
                        break;
                    case ErrorType.Neshane:
                        if (bVal) { if (!errTypes.Exists(st => st.Item1 == ErrorType.Neshane)) errTypes.Add(new Tuple<ErrorType, int>(ErrorType.Neshane, 0)); } else { if (errTypes.Exists(st => st.Item1 == ErrorType.Neshane)) errTypes.RemoveAll(item => item.Item1 == ErrorType.Neshane); }
                        break;
                    case ErrorType.Edit:
                        if (bVal) { if (!errTypes.Exists(st => st.Item1 == ErrorType.Edit)) errTypes.Add(new Tuple<ErrorType, int>(ErrorType.Edit, 0)); } else { if (errTypes.Exists(st => st.Item1 == ErrorType.Edit)) errTypes.RemoveAll(item => item.Item1 == ErrorType.Edit); }
                        break;
                    case ErrorType.NUM:
                        // NUM and MSVB are stored with 1 as the second tuple item, while Emlayi,
                        // Nevise, Neshane and Edit get 0.
                        if (bVal) { if (!errTypes.Exists(st => st.Item1 == ErrorType.NUM)) errTypes.Add(new Tuple<ErrorType, int>(ErrorType.NUM, 1)); }
                        else { if (errTypes.Exists(st => st.Item1 == ErrorType.NUM)) errTypes.RemoveAll(item => item.Item1 == ErrorType.NUM); }
                        break;
                    case ErrorType.MSVB:
                        if (bVal) { if (!errTypes.Exists(st => st.Item1 == ErrorType.MSVB)) errTypes.Add(new Tuple<ErrorType, int>(ErrorType.MSVB, 1)); }
                        else { if (errTypes.Exists(st => st.Item1 == ErrorType.MSVB)) errTypes.RemoveAll(item => item.Item1 == ErrorType.MSVB); }
                        break;
                }
            }
            catch (Exception ev) { ServiceAddInReporter.Instance.makeLog("BelvenixAddin:AddorRemoveErrTypes", ev, "", "", false); }
        }
        /// <summary>
        /// Invalidating makes the ribbon query its callbacks again, so controls reflect the newly
        /// active document.
        /// </summary>
        private void BelvenixAddin_DocumentChangeEvent()
        {
            this.ribbon.Invalidate();
        }

        /// <summary>
        /// Although async void, it awaits nothing and runs to completion on the event thread. The
        /// pane's Visible value is read once up front so every branch acts on the same value.
        /// </summary>
        private async void Ctp_VisibleStateChangeEventAsync(_CustomTaskPane CustomTaskPaneInst)
        {
            bool bVisible = CustomTaskPaneInst.Visible;
            try
            {
                // With no window, the document cannot be reached, so the entry is found through
                // the id held by the panel's content control instead.
                if (CustomTaskPaneInst.Window == null)
                {
                    try
                    {
                        // If the content is not a PanelControllerWindow, panel is null and the
                        // next line throws; the inner catch then returns without any cleanup.
                        var panel = CustomTaskPaneInst.ContentControl as PanelControllerWindow;
                        string tempId = panel.UniquePanelId;
                        // For a known id it detaches this handler, passes the visible state to the
                        // panel, drops the dictionary entry and deletes the pane, so the pane is
                        // no longer tracked afterward.
                        if (SingletonGlobal.DicsTaskPane.TryGetValue(tempId, out ClassWordProperties tempTaskPane))
                        {
                            (CustomTaskPaneInst as NetOffice.OfficeApi.CustomTaskPane).VisibleStateChangeEvent -= Ctp_VisibleStateChangeEventAsync;
                            tempTaskPane.MainPanel?.SetProcessingState(bVisible);
                            SingletonGlobal.DicsTaskPane.Remove(tempId);
                            CustomTaskPaneInst.Delete();
                        }
                        return;
                    }
                    catch { return; }
                }

                // The pane's window is cast to a Word window to reach its document and read the id
                // variable.
                Document doc = ((NetOffice.WordApi.Window)CustomTaskPaneInst.Window).Document;
                TryGetDocumentUniqueId(doc, out string uniquePanelId);

                // A tracked document keeps its pane. Its panel, IsRunning flag, activate button
                // and ribbon all follow the new visibility.
                if (SingletonGlobal.DicsTaskPane.TryGetValue(uniquePanelId, out ClassWordProperties taskPane))
                {
                    taskPane.MainPanel?.SetProcessingState(bVisible);
                    taskPane.IsRunning = bVisible;
                    SetActivateBtnState(uniquePanelId);
                    this.ribbon.Invalidate();
                }
                else
                {
                    // An untracked pane is hidden and deleted. A failure while hiding is ignored
                    // so that Delete still runs.
                    try { CustomTaskPaneInst.Visible = false; } catch { }
                    CustomTaskPaneInst.Delete();
                    SetActivateBtnState(uniquePanelId);
                    this.ribbon.Invalidate();
                }
            }
            catch (Exception ex) { ServiceAddInReporter.Instance.makeLog("BelvenixAddin:VisibleStateChangeEvent", ex, "", "", false); }
        }

        /// <summary>
        /// Read before this method adds a custom XML part, so the save test at the end sees the
        /// document's state from before these edits.
        /// </summary>
        private void SaveDismissedErrors(Document doc, bool saveManually = false)
        {
            try
            {
                bool DocIsSaved = doc.Saved;
                TryGetDocumentUniqueId(doc, out string uniquePanelId);
                // Without a dictionary entry or a MainPanel, nothing is cleared or written.
                if (!SingletonGlobal.DicsTaskPane.TryGetValue(uniquePanelId, out ClassWordProperties taskPane) || taskPane.MainPanel == null) return;
                MainPanel panel = taskPane.MainPanel;
                string CurrLoadedDocHash = panel.Prev_doc;
                XNamespace cusNS = AppConstants.NS_Dismissed;
                // Old parts are deleted first, so the document ends up with only the part added
                // below in this namespace.
                ClearCustomXMLPart_Dismissed(doc);

                // Only dismissed errors are kept, as Start, End and BadWord. For example, if three
                // errors exist and one at 10 to 15 is dismissed, the list holds one item with
                // Start 10 and End 15. If TotalErrors is null, DismissedErrors is null.
                var savedErrorData = new
                {
                    PrevDoc = CurrLoadedDocHash,
                    DismissedErrors = panel.TotalErrors?.Select(vm => vm.Model)
                                                .Where(m => m.IsDismissed)
                                                .Select(m => new { Start = m.Start, End = m.End, BadWord = m.BadWord })
                                                .ToList()
                };

                string json = JsonConvert.SerializeObject(savedErrorData);

                //Save Part
                XElement pluginXML =
                        new XElement(cusNS + "PluginData",
                        new XElement(cusNS + AppConstants.NS_Element, json)
                        );
                // The panel's ShowDismissed setting is stored along with the errors.
                ModifyProperty(AppConstants.CP_DismissCheckBox, panel.ShowDismissed, uniquePanelId);
                doc.CustomXMLParts.Add(pluginXML.ToString());

                // Saving needs all four: a path on disk, a document that was clean beforehand, a
                // caller that asked for it, and write access.
                if ((!String.IsNullOrEmpty(doc.Path) && DocIsSaved) && saveManually && !doc.ReadOnly)
                    doc.Save();
            }
            catch (Exception ev) { ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SaveDismissedErrors", ev, "", "", true); }
        }
        /// <summary>
        /// Follows the same steps as SaveDismissedErrors, but it stores the complete error models
        /// in its own namespace and adds a SavedDate attribute.
        /// </summary>
        private void SaveErrorList(Document doc, bool saveManually = false)
        {
            try
            {
                bool DocIsSaved = doc.Saved;
                TryGetDocumentUniqueId(doc, out string uniquePanelId);
                if (!SingletonGlobal.DicsTaskPane.TryGetValue(uniquePanelId, out ClassWordProperties taskPane) || taskPane.MainPanel == null) return;
                MainPanel panel = taskPane.MainPanel;
                string CurrLoadedDocHash = panel.Prev_doc;
                XNamespace cusNS = AppConstants.NS_Errors;
                ClearCustomXMLPart_Errors(doc);

                var errorList = new
                {
                    PrevDoc = CurrLoadedDocHash,
                    TotalError = panel.TotalErrors?.Select(vm => vm.Model).ToList()
                };
                // Null and default-valued members are left out, so, for example, a model with
                // IsDismissed false or Start 0 has no such key. Code that reads this back must
                // treat a missing key as the default.
                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                };

                string finalJson = JsonConvert.SerializeObject(errorList, settings);
                // The timestamp goes into an attribute, so it sits outside the JSON payload.
                string savedDateStr = Belvenix.Services.SafeTimeProvider.UtcNowString;

                XElement pluginXML =
                    new XElement(cusNS + "PluginData",
                        new XAttribute(AppConstants.NS_SavedDate, savedDateStr),
                        new XElement(cusNS + AppConstants.NS_Element, finalJson)
                    );
                ModifyProperty(AppConstants.CP_DismissCheckBox, panel.ShowDismissed, uniquePanelId);
                doc.CustomXMLParts.Add(pluginXML.ToString());
                if ((!String.IsNullOrEmpty(doc.Path) && DocIsSaved) && saveManually && !doc.ReadOnly)
                    doc.Save();
            }
            catch (Exception ev) { ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SaveErrorList", ev, "", "", true); }
        }
        /// <summary>
        /// Deletes every custom XML part in the errors namespace. Errors are logged and do not stop
        /// the caller.
        /// </summary>
        private void ClearCustomXMLPart_Errors(Document doc)
        {
            try
            {
                XNamespace cusNS = AppConstants.NS_Errors;
                CustomXMLParts cusXMLParts = doc.CustomXMLParts.SelectByNamespace(cusNS.NamespaceName);
                // Runs backward over the 1-based collection so that each index still refers to a
                // part if deleting one shrinks the collection.
                for (int i = cusXMLParts.Count; i >= 1; i--)
                {
                    cusXMLParts[i].Delete();
                }
            }
            catch (Exception ev) { ServiceAddInReporter.Instance.makeLog("BelvenixAddin:ClearCustomXMLPart_Errors", ev, "", "", true); }
        }
        /// <summary>
        /// Deletes every part in the dismissed namespace, looping backward for the same reason as
        /// the errors version.
        /// </summary>
        private void ClearCustomXMLPart_Dismissed(Document doc)
        {
            try
            {
                XNamespace cusNS = AppConstants.NS_Dismissed;
                CustomXMLParts cusXMLParts = doc.CustomXMLParts.SelectByNamespace(cusNS.NamespaceName);

                for (int i = cusXMLParts.Count; i >= 1; i--)
                {
                    cusXMLParts[i].Delete();
                }
            }
            catch (Exception ev) { ServiceAddInReporter.Instance.makeLog("BelvenixAddin:ClearCustomXMLPart_Dismissed", ev, "", "", true); }
        }
        private void ActiveDocument_CloseEvent()
        {
        }

        #region Helper Methods
        /// <summary>
        /// Returns the first document variable named UniqueDocIdVarName whose value is not blank.
        /// It returns false for a null document, for no match, or after a logged exception. The out
        /// value is set before any check, so it is assigned on every return.
        /// </summary>
        public static bool TryGetDocumentUniqueId(NetOffice.WordApi.Document document, out string uniqueId)
        {
            uniqueId = "";
            if (document == null) return false;

            try
            {
                NetOffice.WordApi.Variables variables = document.Variables;
                int count = variables.Count;
                for (int i = 1; i <= count; i++)
                {
                    // Each Variable wrapper is disposed after use. For the match, its Value is
                    // copied into uniqueId before disposal.
                    using (Variable variable = variables[i])
                    {
                        // A variable with the right name but a blank value is skipped, and the
                        // scan goes on to later variables.
                        if (variable.Name == UniqueDocIdVarName && !string.IsNullOrWhiteSpace(variable.Value))
                        {
                            uniqueId = variable.Value;
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:TryGetDocumentUniqueId_Typed", ex, "", "", true);
                return false;
            }
        }

        #endregion
    }
}
