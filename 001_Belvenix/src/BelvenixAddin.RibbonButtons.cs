/*
 * Handles the add-in's ribbon button callbacks. Each click handler first increments that button's
 * usage counter in RibbonCount, then works on the task pane registered in
 * SingletonGlobal.DicsTaskPane under the document's unique id. The number and dictionary toggles
 * store the choice as a document property, update the active error types and refresh the pane's
 * totals, but they stop if no pane exists. The page buttons create a pane when it is missing, show
 * it and route to a page. Each click handler logs its exceptions through ServiceAddInReporter
 * instead of letting them reach the host.
 */
using Extensibility;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using NetOffice.WordApi;
using Belvenix.Properties;
using Belvenix.Services;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.Security.Cryptography;
using Belvenix.Classes;


namespace Belvenix
{
    public partial class BelvenixAddin : Extensibility.IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region Ribbon Events

        public void NumberBtn_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                // The count goes up before any check, so a click is counted even when the handler
                // returns early for lack of a pane.
                RibbonCount[enumRibbonCountNames.number]++;
                dynamic context = control.Context;
                // If the context has no document, the id stays empty and the handler goes on only
                // if DicsTaskPane has an entry under an empty key.
                string uniquePanelId = "";

                if (context.Document != null)
                    TryGetDocumentUniqueId(context.Document, out uniquePanelId);

                // A toggle on a document without a pane is ignored, and unlike the page buttons it
                // does not create one.
                if (!SingletonGlobal.DicsTaskPane.ContainsKey(uniquePanelId)) return;

                // The steps run in this order: persist the choice under the error type's name,
                // change the active error-type set, then refresh the pane's error totals.
                ModifyProperty(ErrorType.NUM.ToString(), pressed, uniquePanelId);
                AddorRemoveErrTypes(ErrorType.NUM, pressed, uniquePanelId);
                SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.UpdateTotalErrorVisibility(ErrorType.NUM, pressed);
                
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:NumberBtn_Click", ex);
            }
        }

        public void FarhangBtn_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.farhang]++;
                dynamic context = control.Context;
                string uniquePanelId = "";

                if (context.Document != null)
                    TryGetDocumentUniqueId(context.Document, out uniquePanelId);
                if (!SingletonGlobal.DicsTaskPane.ContainsKey(uniquePanelId)) return;

                ModifyProperty(ErrorType.MSVB.ToString(), pressed, uniquePanelId);
                AddorRemoveErrTypes(ErrorType.MSVB, pressed, uniquePanelId);
                // Only the dictionary toggle raises RibbonBtnChange, so subscribers hear of MSVB
                // changes but not NUM ones; the null-conditional call does nothing when there are
                // no subscribers, as after ResetRibbonBtn.
                RibbonBtnChange?.Invoke(ErrorType.MSVB, pressed);
                SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.UpdateTotalErrorVisibility(ErrorType.MSVB, pressed);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:FarhangBtn_Click", ex);
            }
        }

        public void AboutUsBtn_Click(dynamic dynamicContext)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.info]++;
                NavigateToPanel(dynamicContext, PanelType.AboutUs);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:AboutUsBtn_Click", ex);
            }
        }

        void NavigateToPanel(dynamic dynamicContext, PanelType panel)
        {
            try
            {
                string uniquePanelId;
                // Document is not null-checked here, and any exception from the lookup or pane
                // creation ends in the log below, so the pane is not shown.
                TryGetDocumentUniqueId(dynamicContext.Document, out uniquePanelId);
                if (!SingletonGlobal.DicsTaskPane.ContainsKey(uniquePanelId))
                    uniquePanelId = CreateCustomPanel(dynamicContext, panel);

                // The pane is made visible before routing so that the chosen page appears in an
                // open pane.
                SingletonGlobal.DicsTaskPane[uniquePanelId].Ctp.Visible = true;
                Router.NavigateTo(panel, uniquePanelId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:NavigateToPanel", ex);
            }
        }

        public void SendMsgBtn_Click(dynamic dynamicContext)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.sendmsg]++;
                NavigateToPanel(dynamicContext, PanelType.SendMsg);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SendMsgBtn_Click", ex);
            }
        }

        void FeedBackBtn_Click(dynamic dynamicContext)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.feedback]++;
                NavigateToPanel(dynamicContext, PanelType.FeedBack);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:FeedBackBtn_Click", ex);
            }
        }

        /// <summary>
        /// Takes a pane id instead of a ribbon context, and neither checks DicsTaskPane nor creates
        /// a pane; the id goes to Router as given.
        /// </summary>
        public void SettingBtn_Click(string uniquePanelId)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.setting]++;
                Router.NavigateTo(PanelType.Setting, uniquePanelId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SettingBtn_Click", ex);
            }
        }

        public void NotifBtn_Click(string uniquePanelId)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.notification]++;
                Router.NavigateTo(PanelType.Notification, uniquePanelId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:NotifBtn_Click", ex);
            }
        }

        void SignOutBtn_Click(string uniquePanelId)
        {
            try
            {
                // Sign-out runs first so that the reloaded lines reflect the signed-out user. An
                // unknown id makes the indexer throw after sign-out has already happened, and that
                // is logged. This button is not counted in RibbonCount.
                SingletonUser.Instance.Signout();
                SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.ReloadLines();
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SignOutBtn_Click", ex);
            }
        }

        /// <summary>
        /// Drops every subscriber of the static RibbonBtnChange event, so later dictionary toggles
        /// notify no one.
        /// </summary>
        public static void ResetRibbonBtn()
        {
            RibbonBtnChange = null;
        }
        #endregion
    }
}
