/*
 * Ribbon toggle-button callbacks turn one category of Persian text errors on or off for the
 * document the click came from. Each handler counts the click in RibbonCount and reads the
 * document's unique id from the control's context. It then acts only if
 * SingletonGlobal.DicsTaskPane has a task pane for that id. In that case it updates the stored
 * property, the set of active error types and the pane's total display, in that order. Any
 * exception is logged rather than passed back to Word.
 */
using Microsoft.Win32;
using System;
using Belvenix.Singleton;
using Extensibility;
using NetOffice;
using NetOffice.OfficeApi;
using System.Windows.Forms;
using wordApp = NetOffice.WordApi.Application;
using wordPane = NetOffice.WordApi.CustomTaskPane;
using Belvenix.Services;
using Belvenix.Utils;

namespace Belvenix
{
    public partial class BelvenixAddin : Extensibility.IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        public void EmlayiBtn_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                // The count goes up before the task-pane check, so a click is counted even when
                // nothing else happens.
                RibbonCount[enumRibbonCountNames.emla]++;
                // Context is dynamic, so d.Document is bound at runtime; if it fails, the catch
                // below logs the exception.
                dynamic d = control.Context;
                string uniqueDocId = "";
                if (d != null)
                {
                    // The return value is ignored, so the ContainsKey check below decides whether
                    // the toggle is applied.
                    TryGetDocumentUniqueId(d.Document, out uniqueDocId);
                }
                // The property, the error-type set and the panel are changed only for a document
                // that has a registered task pane.
                if (SingletonGlobal.DicsTaskPane.ContainsKey(uniqueDocId))
                {
                    // The enum member's name is the property key; for example, ErrorType.Emlayi
                    // gives "Emlayi".
                    ModifyProperty(ErrorType.Emlayi.ToString(), pressed, uniqueDocId);
                    AddorRemoveErrTypes(ErrorType.Emlayi, pressed, uniqueDocId);
                    // Of the four handlers, only this one raises RibbonBtnChange, and ?. skips the
                    // call when nothing is subscribed.
                    RibbonBtnChange?.Invoke(ErrorType.Emlayi, pressed);
                    SingletonGlobal.DicsTaskPane[uniqueDocId].MainPanel.UpdateTotalErrorVisibility(ErrorType.Emlayi, pressed);
                }
            }
            catch (Exception error)
            {
                // The error is logged under this method's name and not rethrown, so Word does not
                // receive it.
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:EmlayiBtn_Click", error, "", "", false);
            }
        }
        public void NeviseBtn_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                // The Nevise button uses the nevise counter and ErrorType.Nevise.
                RibbonCount[enumRibbonCountNames.nevise]++;
                dynamic d = control.Context;
                string uniqueDocId = "";
                if (d != null)
                {
                    TryGetDocumentUniqueId(d.Document, out uniqueDocId);
                }
                if (SingletonGlobal.DicsTaskPane.ContainsKey(uniqueDocId))
                {
                    ModifyProperty(ErrorType.Nevise.ToString(), pressed, uniqueDocId);
                    AddorRemoveErrTypes(ErrorType.Nevise, pressed, uniqueDocId);
                    SingletonGlobal.DicsTaskPane[uniqueDocId].MainPanel.UpdateTotalErrorVisibility(ErrorType.Nevise, pressed);
                }
            }
            catch (Exception error)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:NeviseBtn_Click", error, "", "", false);
            }
        }
        public void VirayeshiBtn_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                RibbonCount[enumRibbonCountNames.virayesh]++;
                dynamic d = control.Context;
                string uniqueDocId = "";
                if (d != null)
                {
                    TryGetDocumentUniqueId(d.Document, out uniqueDocId);
                }
                if (SingletonGlobal.DicsTaskPane.ContainsKey(uniqueDocId))
                {
                    // The Virayeshi button maps to ErrorType.Edit for the property, the type set
                    // and the panel.
                    ModifyProperty(ErrorType.Edit.ToString(), pressed, uniqueDocId);
                    AddorRemoveErrTypes(ErrorType.Edit, pressed, uniqueDocId);
                    SingletonGlobal.DicsTaskPane[uniqueDocId].MainPanel.UpdateTotalErrorVisibility(ErrorType.Edit, pressed);
                }

            }
            catch (Exception error)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:VirayeshiBtn_Click", error, "", "", false);
            }
        }
        public void NeshaneBtn_Click(IRibbonControl control, bool pressed)
        {
            try
            {
                // The Neshane button increments the negaresh counter but uses ErrorType.Neshane
                // everywhere else.
                RibbonCount[enumRibbonCountNames.negaresh]++;
                dynamic d = control.Context;
                string uniqueDocId = "";
                if (d != null)
                {
                    TryGetDocumentUniqueId(d.Document, out uniqueDocId);
                }
                if (SingletonGlobal.DicsTaskPane.ContainsKey(uniqueDocId))
                {
                    ModifyProperty(ErrorType.Neshane.ToString(), pressed, uniqueDocId);
                    AddorRemoveErrTypes(ErrorType.Neshane, pressed, uniqueDocId);
                    SingletonGlobal.DicsTaskPane[uniqueDocId].MainPanel.UpdateTotalErrorVisibility(ErrorType.Neshane, pressed);
                }
            }
            catch (Exception error)
            {
                // Like the other handlers, a failure is only logged, so a click that fails leaves
                // its counter increment in place.
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:NeshaneBtn_Click", error, "", "", false);
            }
        }
    }

}
