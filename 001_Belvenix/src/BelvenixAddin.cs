/*
 * Ties the ribbon to one proofreading task pane per Word document and routes each pane between
 * sign-in and its views. A document gets a GUID when its pane is first built, and that GUID keys
 * SingletonGlobal.DicsTaskPane. Every handler here uses that entry to reach the pane, its settings
 * and its navigation. The activation button either toggles an existing pane, routing it first, or
 * builds a new pane and loads the document's stored settings into it. Static flags re-render the
 * ribbon through the instance kept by the constructor, and clicks are tallied in RibbonCount.
 */
using Extensibility;
using NetOffice.OfficeApi;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Belvenix.Services;
using Belvenix.Models;
using Belvenix.Panels;
using NetOffice.OfficeApi.Enums;
using Office = NetOffice.OfficeApi;
using Word = NetOffice.WordApi;
using NetOffice;
using NetOffice.WordApi.Enums;
using Belvenix.Exceptions;
using NetOffice.Tools;
using System.Windows.Media;
using Belvenix.Singleton;
using Belvenix.Utils;
using Belvenix.Classes;
using System.Windows;
using System.Linq;
using Belvenix.Classes.ClassInit;

namespace Belvenix
{
    [ComVisible(true), GuidAttribute("65E09829-E3FE-4E27-89D9-AA3D7408B736"), ProgIdAttribute("BelvenixPlus.Addin")]
    public partial class BelvenixAddin : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {

        #region Static Properties
        private const string UniqueDocIdVarName = "UniquePanelId";
        /// <summary>
        /// Holds the last value computed by GetRootFontSize and keeps its default until that method
        /// runs.
        /// </summary>
        public static double RootFontSize;
        static private Word.Application _wordApplication;
        IRibbonUI ribbon;
        private object comProxyLocal;
        /// <summary>
        /// Set by the constructor so static members such as RenderRibbon can reach the instance's
        /// ribbon; RenderRibbon throws a NullReferenceException if called before construction or
        /// before ribbon is assigned.
        /// </summary>
        static private BelvenixAddin _BelvenixAddin;

        /// <summary>
        /// Setting it also sets FlagBelvenixOff to the opposite value and invalidates the ribbon
        /// every time, even when the value is unchanged.
        /// </summary>
        public static bool FlagRibbon
        {
            get { return _flagRibbon; }
            set
            {
                _flagRibbon = value;
                FlagBelvenixOff = !value;
                RenderRibbon();
            }
        }
        /// <summary>
        /// Unlike FlagRibbon, it invalidates the ribbon only on an actual change, so assigning the
        /// same value again does nothing.
        /// </summary>
        public static bool FlagNotification
        {
            get { return _flagNotification; }
            set
            {
                if (_flagNotification != value)
                {
                    _flagNotification = value;
                    RenderRibbon();
                }
            }
        }
        public static Word.Application Application
        {
            get { return _wordApplication; }
        }


        static public event RibbonBtnChanged RibbonBtnChange;

        #endregion
        public BelvenixAddin()
        {
            _BelvenixAddin = this;
        }
        /// <summary>
        /// For each open document that has a pane, it sends the pane to sign-in, clears FlagRibbon
        /// and ends the main panel's processing state. temp records progress: 1 means no pane was
        /// found, 2 to 5 mark steps of the reset, and 6 means an exception. It is logged once per
        /// document as the message of an HttpResponseException; with no open documents it stays 0
        /// and one log is written.
        /// </summary>
        private void SingletonUser_HandleEmptyToken()
        {
            int temp = 0;
            foreach (Word.Document item in Application.Documents)
            {
                temp = 1;
                try
                {
                    string uniqueID;
                    TryGetDocumentUniqueId(item, out uniqueID);
                    if (SingletonGlobal.DicsTaskPane.ContainsKey(uniqueID))
                    {
                        temp = 2;
                        Router.NavigateTo(PanelType.Login, uniqueID);
                        temp = 3;
                        // Because this runs inside the loop, the ribbon is invalidated once for
                        // each document that has a pane.
                        FlagRibbon = false;
                        MainPanel mainPanel = SingletonGlobal.DicsTaskPane[uniqueID].MainPanel;
                        if (mainPanel != null)
                        {
                            temp = 4;
                            mainPanel.SetProcessingState(false);
                            temp = 5;
                        }
                    }
                }
                catch
                {
                    temp = 6;
                }
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SingletonUser_HandleEmptyToken", new HttpResponseException(temp.ToString()), "", "", true);
            }
            if (temp == 0)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SingletonUser_HandleEmptyToken", new HttpResponseException(temp.ToString()), "", "", true);
            }

        }

        #region Ribbon Elements
        public static void RenderRibbon()
        {
            _BelvenixAddin.ribbon.Invalidate();
        }
        #endregion
        #region XSMT Ribbon Responses
        /// <summary>
        /// Stores and returns rootFontSizeInit plus the increment from
        /// ResolutionIdentifier.GetOptimalFontSizeIncrement.
        /// </summary>
        public static double GetRootFontSize()
        {
            RootFontSize = rootFontSizeInit * ProjectUtils.getScalingFactor();
            RootFontSize = rootFontSizeInit + ResolutionIdentifier.GetOptimalFontSizeIncrement();
            return RootFontSize;
        }

        /// <summary>
        /// Toggles the clicked document's pane, or builds one when the document has none, then
        /// counts the click as ON or OFF by the pane's resulting state. Any exception is logged and
        /// the click is not counted.
        /// </summary>
        [STAThread]
        public void ActivationBtn_Click(IRibbonControl control, bool pressed)
        {
            bool flagNewCreatePanel = false;
            try
            {
                dynamic dynamicContext = control.Context;
                // Stays empty when the control has no context, so the lookup below misses and
                // CreateCustomPanel is called.
                string uniquePanelId = "";
                if (dynamicContext != null)
                {
                    TryGetDocumentUniqueId(dynamicContext.Document, out uniquePanelId);
                }
                ClassWordProperties taskPaneInformation;
                if (SingletonGlobal.DicsTaskPane.TryGetValue(uniquePanelId, out taskPaneInformation))
                {
                    // Routing happens only while the pane is hidden, so it opens on the right
                    // view; hiding a pane leaves its view as it was.
                    if (!taskPaneInformation.Ctp.Visible)
                    {
                        // The main view needs both a signed-in user (ID above 0) and a document ID
                        // above 0; for example, user 12 with ActiveDocID -1 is sent to sign-in.
                        if (SingletonUser.Instance.ID > 0 && taskPaneInformation.ActiveDocID > 0)
                            Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
                        else
                            Router.NavigateTo(PanelType.Login, uniquePanelId);

                    }
                    taskPaneInformation.Ctp.Visible = !taskPaneInformation.Ctp.Visible;

                }
                else
                {
                    uniquePanelId = CreateCustomPanel(dynamicContext);
                    // A pane that could not be built is logged there and the click is not counted.
                    if (uniquePanelId == "")
                        return;
                    flagNewCreatePanel = true;
                }
                // A newly created pane counts as ON whatever its visibility; otherwise the toggled
                // state decides, e.g. a pane just hidden counts as btnClickOFF.
                bool custumPanelIsVisiable = SingletonGlobal.DicsTaskPane.ContainsKey(uniquePanelId) ? SingletonGlobal.DicsTaskPane[uniquePanelId].Ctp.Visible : false;
                // The home-tab button also switches to the add-in's tab and is tallied under its
                // own pane counters.
                if (control.Id == "HomeTabButton")
                {
                    ribbon.ActivateTab("Belvenix_Id");
                    RibbonCount[custumPanelIsVisiable || flagNewCreatePanel ? enumRibbonCountNames.paneClickON : enumRibbonCountNames.paneClickOFF]++;
                }
                else
                {
                    RibbonCount[custumPanelIsVisiable || flagNewCreatePanel ? enumRibbonCountNames.btnClickON : enumRibbonCountNames.btnClickOFF]++;
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:ActivationBtn_Click", ex, "", "", false);
            }
        }
        /// <summary>
        /// Builds the pane for the context's document, tags the document with a new GUID and
        /// registers the pane under that key. It returns the GUID, or an empty string after logging
        /// any failure.
        /// </summary>
        private string CreateCustomPanel(dynamic dynamicContext, PanelType navSource = PanelType.None)
        {
            try
            {
                string proggid = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".PanelControllerWindow";
                // The factory is given the active window's document, while the pane's DocumentInfo
                // and GUID come from the document in the click context.
                ICTPFactory objICTPFactory = new ICTPFactory((COMObject)Application.ActiveWindow.Document, comProxyLocal);
                ClassWordProperties taskpane = new ClassWordProperties();

                Word.Document clickedDocument = new Word.Document(null, dynamicContext.Document);

                taskpane.CurDocInfo = new DocumentInfo(clickedDocument);
                taskpane.Ctp = objICTPFactory.CreateCTP(proggid, "پاک‌نویس") as CustomTaskPane;
                PanelControllerWindow panelControllerWindow = (PanelControllerWindow)taskpane.Ctp.ContentControl;
                dynamic dynamicrefrence = dynamicContext.Document;
                string uniquePanelId = Guid.NewGuid().ToString();
                // The GUID is written into the document so later clicks on it resolve to this same
                // pane.
                SetDocumentUniqueId(dynamicrefrence, uniquePanelId);
                panelControllerWindow.SetDocInfo(uniquePanelId);
                if (navSource != PanelType.None)
                    panelControllerWindow.SetNavigationSource(navSource);
                taskpane.MainNavigation = panelControllerWindow.SetNavigationService();

                taskpane.Ctp.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                taskpane.Ctp.Width = taskpaneWidth;
                taskpane.Ctp.VisibleStateChangeEvent += new CustomTaskPane_VisibleStateChangeEventHandler(Ctp_VisibleStateChangeEventAsync);
                taskpane.IsRunning = true;
                taskpane.DocProperties = dynamicrefrence.CustomDocumentProperties;
                // Registration must come before InitializeSetting, which looks the pane up by this
                // key.
                SingletonGlobal.DicsTaskPane.Add(uniquePanelId, taskpane);
                InitializeSetting(uniquePanelId);
                // Invalidating makes the ribbon callbacks run again now that the pane exists.
                ribbon.Invalidate();
                return uniquePanelId;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:CreateCustomPanel", ex, "", "", false);
                return "";
            }

        }


        /// <summary>
        /// Loads the document's stored checking options into the pane's FileSettings. An exception
        /// from any step is logged, and the steps after it are skipped.
        /// </summary>
        private void InitializeSetting(string uniquePanelId)
        {
            try
            {
                ClassWordProperties wordInf = SingletonGlobal.DicsTaskPane[uniquePanelId];
                FileSettings settings = wordInf.Settings;

                ErrorType[] errorTypes = new[] { ErrorType.Emlayi, ErrorType.Neshane, ErrorType.Nevise, ErrorType.Edit, ErrorType.NUM, ErrorType.MSVB };

                foreach (ErrorType errorType in errorTypes)
                {
                    // Each error type is read as a bool under its enum name and passed to
                    // AddorRemoveErrTypes, which turns that kind of check on or off for this pane.
                    dynamic settingErrorType = ReadProperty(errorType.ToString(), typeof(bool), uniquePanelId);
                    AddorRemoveErrTypes(errorType, settingErrorType, uniquePanelId);
                }

                FileSettings fs = settings;
                // The cast throws if the stored value is not a bool, ending the method through the
                // catch.
                fs.SaveErrorList = (bool)(ReadProperty(AppConstants.CP_SaveErrors, typeof(bool), uniquePanelId, settings));

                // Comma-separated names become a list with empty entries dropped, e.g. "A,,B"
                // gives ["A", "B"]; a null result makes Split throw.
                settings.Fonts = (ReadProperty(AppConstants.CP_ListFont, typeof(string), uniquePanelId, settings) as string).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                settings.Styles = (ReadProperty(AppConstants.CP_ListStyle, typeof(string), uniquePanelId, settings) as string).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // The document ID is read only while it is negative, so an ID already set is kept.
                if (wordInf.ActiveDocID < 0)
                    wordInf.ActiveDocID = ReadProperty(AppConstants.CP_DocumentID, typeof(int), uniquePanelId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:InitializeSetting", ex, "", "", false);
            }
        }
        #endregion
        #region Menu Ribbon Event
        /// <summary>
        /// The counter is raised before navigating, so the click is counted even if navigation
        /// throws.
        /// </summary>
        public void PrimaryCorrectionBtn_Click(string uniquePanelId)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.pish]++;
                Router.NavigateTo(PanelType.PrimaryCorrection, uniquePanelId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:PrimaryCorrectionBtn_Click", ex, "", "", false);
            }
        }
        /// <summary>
        /// As with the primary correction button, the count is raised before navigating to the
        /// ignores view.
        /// </summary>
        public void IgnoresBtn_Click(string uniquePanelId)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.ignore]++;
                Router.NavigateTo(PanelType.Ignores, uniquePanelId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:IgnoresBtn_Click", ex, "", "", false);
            }
        }

        #endregion
    }
}
