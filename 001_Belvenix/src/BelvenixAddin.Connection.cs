/*
 * Connects the add-in to the word processor and hooks its document open, change, save and close
 * events. Each side panel is stored in SingletonGlobal.DicsTaskPane under an id read from the
 * document through TryGetDocumentUniqueId. The save and close handlers use that id to find the
 * panel's settings, clear one stored kind of data from the document and write the other: the error
 * list or the dismissed errors. SetDocumentUniqueId writes that id into a document variable
 * without marking the document as changed. Ribbon XML and a check on whether a panel is running
 * finish the class.
 */
#region Imports
using Extensibility;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Belvenix.Panels;
using Belvenix.Services;
using Belvenix.Singleton;
using addInR = Belvenix.Properties.Resources;

#region NetOffice APIs
using Office = NetOffice.OfficeApi;
using RIB = NetOffice.OfficeApi.Tools;
using Word = NetOffice.WordApi;
#endregion

#region .Net APIs
using System;
using System.Collections.Generic;
using Belvenix.Classes;
using System.Windows.Forms;
using WordAPI = NetOffice.WordApi;

using static Belvenix.Properties.Settings;
using ClassInit = Belvenix.Classes.ClassInit;
#endregion
#endregion

namespace Belvenix
{
    public partial class BelvenixAddin : Office.IRibbonExtensibility, IDTExtensibility2, Office.ICustomTaskPaneConsumer
    {
        #region Methods
        /// <summary>
        /// Writes uniqueId into the document variable named UniqueDocIdVarName. It updates the
        /// variable if it exists and adds it otherwise; a null document is ignored.
        /// </summary>
        public static void SetDocumentUniqueId(dynamic document, string uniqueId)
        {
            if (document == null)
                return;
            // A typed Word.Document is passed on as such, so only other objects are handled
            // late-bound in the else branch.
            Word.Document wordDocument = document as Word.Document;
            if (wordDocument != null)
            {
                SetDocumentUniqueId(wordDocument, uniqueId);
            }
            else
            {
                // Setting a variable marks the document as changed. If the document counted as
                // saved before, the finally block sets Saved back to true, so the id never prompts
                // a save on close.
                bool temp = document.Saved;
                try
                {
                    foreach (var variable in document.Variables)
                    {
                        if (variable.Name == UniqueDocIdVarName)
                        {
                            variable.Value = uniqueId;
                            // Returning here still runs the finally block, so the Saved flag is
                            // restored on this path too.
                            return;
                        }
                    }
                    document.Variables.Add(UniqueDocIdVarName, uniqueId);
                }
                catch (Exception ex)
                {
                    ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SetDocumentUniqueId_Dynamic", ex, "", "", true);
                }
                finally
                {
                    if (temp)
                        document.Saved = true;
                }
            }
        }
        #endregion

        #region NetOffice.OfficeApi.IRibbonExtensibility
        #region NetOffice.OfficeApi.ICustomTaskPaneConsumer
        #region Extensibility.IDTExtensibility2
        #region OnConnection
        void IDTExtensibility2.OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            try
            {
                var card = typeof(Card);
                var colorPair = typeof(ColorPair);
                var packIcon = typeof(PackIcon);
                // Upgrade copies user settings from an earlier install. The flag is then cleared
                // and saved, so only the first start after an upgrade does this.
                if (Properties.Settings.Default.UpgradeRequired)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.UpgradeRequired = false;
                    Properties.Settings.Default.Save();
                }

                // Set Global Application
                _wordApplication = new Word.Application(null, Application);
                // All later per-document work runs from these handlers, so they must be attached
                // before any document event fires.
                _wordApplication.DocumentChangeEvent += BelvenixAddin_DocumentChangeEvent;
                _wordApplication.DocumentBeforeCloseEvent += _wordApplication_DocumentBeforeCloseEvent;
                _wordApplication.DocumentOpenEvent += _wordApplication_DocumentOpenEvent;
                _wordApplication.DocumentBeforeSaveEvent += _wordApplication_DocumentBeforeSaveEvent;
                SingletonUser.HandleEmptyToken += SingletonUser_HandleEmptyToken;
                
            }
            catch (Exception ex)
            { // Display Error Message
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:OnConnection", ex);
                string errorMessage = string.Format("An error occured.{0}{0}{1}", Environment.NewLine, ex.Message);
                MessageBox.Show(errorMessage, _prodId, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void _wordApplication_DocumentChangeEvent()
        {

        }

        /// <summary>
        /// Before a save, the panel restores the Word features it changed, so they are not stored
        /// in the file. The panel's settings then choose which data the document keeps.
        /// </summary>
        private void _wordApplication_DocumentBeforeSaveEvent(NetOffice.WordApi.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            try
            {
                string uniqueId;
                var saveErrorList = TryGetDocumentUniqueId(Doc, out uniqueId);
                // Documents without a panel entry are saved unchanged.
                if (SingletonGlobal.DicsTaskPane.ContainsKey(uniqueId))
                {
                    var mpanel = SingletonGlobal.DicsTaskPane[uniqueId].MainPanel;
                    if (mpanel != null) mpanel.RestoreWordFeatures();
                    // True only for the XML document format (.docx), so error lists are never
                    // written into other formats.
                    var WordCur = Doc.SaveFormat == (int)NetOffice.WordApi.Enums.WdSaveFormat.wdFormatXMLDocument;
                    // Example: with SaveErrorList on and a .docx file, dismissed errors are
                    // cleared and the error list is written. With the same setting and a .doc
                    // file, the else branch runs and dismissed errors are stored instead. Exactly
                    // one of the two kinds is written on every save.
                    if (SingletonGlobal.DicsTaskPane[uniqueId].Settings.SaveErrorList & WordCur)
                    {
                        ClearCustomXMLPart_Dismissed(Doc);
                        SaveErrorList(Doc);
                    }
                    else
                    {
                        ClearCustomXMLPart_Errors(Doc);
                        SaveDismissedErrors(Doc);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:_wordApplication_DocumentBeforeSaveEvent", ex);
            }
        }

        private void _wordApplication_DocumentOpenEvent(NetOffice.WordApi.Document Doc)
        {
            try
            {
                string uniqueId;
                var saveErrorList = TryGetDocumentUniqueId(Doc, out uniqueId);
                // An entry for this id left over from an earlier document is hidden and dropped,
                // so the id no longer maps to the old pane.
                if (SingletonGlobal.DicsTaskPane.ContainsKey(uniqueId))
                {
                    SingletonGlobal.DicsTaskPane[uniqueId].Ctp.Visible = false;
                    SingletonGlobal.DicsTaskPane.Remove(uniqueId);
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:_wordApplication_DocumentOpenEvent", ex);
            }
        }

        /// <summary>
        /// On close, data is written only when a main panel exists and the document has no unsaved
        /// changes (Doc.Saved). The pane is then hidden, but its entry stays in the dictionary.
        /// </summary>
        private void _wordApplication_DocumentBeforeCloseEvent(NetOffice.WordApi.Document Doc, ref bool Cancel)
        {
            try
            {
                string uniqueId;
                var saveErrorList = TryGetDocumentUniqueId(Doc, out uniqueId);
                ClassInit.ClassWordProperties t;

                if (SingletonGlobal.DicsTaskPane.TryGetValue(uniqueId, out t))
                {
                    if (t.MainPanel != null)
                    {
                        var WordCur = Doc.SaveFormat == (int) NetOffice.WordApi.Enums.WdSaveFormat.wdFormatXMLDocument;
                        // Unlike the save handler, there is no else branch here. With
                        // SaveErrorList on and a non-.docx file, neither block runs and nothing is
                        // written.
                        if ((SingletonGlobal.DicsTaskPane[uniqueId].Settings.SaveErrorList && Doc.Saved) & WordCur)
                        {
                            ClearCustomXMLPart_Dismissed(Doc);
                            SaveErrorList(Doc, true);
                        }
                        // The dismissed-errors branch does not check the save format, so it can
                        // write to any format.
                        if (!SingletonGlobal.DicsTaskPane[uniqueId].Settings.SaveErrorList && Doc.Saved)
                        {
                            ClearCustomXMLPart_Errors(Doc);
                            SaveDismissedErrors(Doc, true);
                        }
                        t.Ctp.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:_wordApplication_DocumentBeforeCloseEvent", ex);
            }
        }


        #endregion

        #region OnDisconnection
        /// <summary>
        /// Releases the wrapped application and drops the reference; Word itself keeps running.
        /// Failures are logged and shown in a message box rather than thrown.
        /// </summary>
        void IDTExtensibility2.OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            // Check if the Word Application Exists
            try
            {
                if (null != _wordApplication)
                {
                    // Free memory; Word stays open with its documents
                    _wordApplication.Dispose();
                    _wordApplication = null;
                }
            }
            catch (Exception ex)
            { // Display Error Message
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:OnDisconnection", ex);
                string errorMessage = string.Format("An error occured.{0}{0}{1}", Environment.NewLine, ex.Message);
                MessageBox.Show(errorMessage, _prodId, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region OnAddInsUpdate
        void IDTExtensibility2.OnAddInsUpdate(ref Array custom)
        {
        }
        #endregion

        #region OnBeginShutdown

        void IDTExtensibility2.OnBeginShutdown(ref Array custom)
        {
        }
        #endregion

        #region OnStartupComplete

        void IDTExtensibility2.OnStartupComplete(ref Array custom)
        {
        }
        #endregion
        #endregion

        #region GetCustomUI
        /// <summary>
        /// Returns the ribbon markup read from the RibbonUI.xml resource for every RibbonID. If
        /// reading fails, it logs the error, shows it and returns an empty string.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            try
            {
                // Assign the GUI to show
                return ReadString("RibbonUI.xml");
            }
            catch (Exception ex)
            { // Display Error Message
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:GetCustomUI", ex);
                // Argument 1 is the newline, so the text is two newlines, "Details:", two more
                // newlines, then the exception message.
                string errMsg = string.Format("{1}{1}Details:{1}{1}{0}", ex.Message, Environment.NewLine);
                MessageBox.Show("An error occured in GetCustomUI." + errMsg, _prodId, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }

        /// <summary>
        /// Returns true only if a panel entry exists for the id, that panel's IsRunning is set, the
        /// user ID is above zero and FlagRibbon is set. A missing entry or any exception gives
        /// false.
        /// </summary>
        private bool CheckBelvenixIsRunning(string uniquePanelId)
        {
            try
            {
                ClassInit.ClassWordProperties p;
                if (SingletonGlobal.DicsTaskPane.TryGetValue(uniquePanelId, out p))
                {
                    if (p.IsRunning)
                    {
                        // The single & evaluates both operands, so FlagRibbon is read even when
                        // the ID check fails. The result is the same as with &&.
                        if (SingletonUser.Instance.ID > 0 & FlagRibbon)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {

                return false;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
