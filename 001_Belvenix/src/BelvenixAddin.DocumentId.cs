/*
 * Reads and writes a document variable whose name is held in UniqueDocIdVarName and whose value is
 * an identifier. The reader takes any object: Document instances go to a call with a typed
 * argument, and anything else has its Variables read late-bound. The writer updates the first
 * variable with that name or adds one. Both log exceptions through the shared reporter instead of
 * throwing, and the writer puts back the document's Saved flag afterward.
 */
using Extensibility;
using Microsoft.Win32;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools.Utils;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Belvenix.Utils;
using System;
using System.Windows;
using System.Windows.Forms;
using Belvenix.Services;

namespace Belvenix
{
    public partial class BelvenixAddin : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        public static bool TryGetDocumentUniqueId(dynamic document, out string uniqueId)
        {
            // Every false result leaves uniqueId as an empty string, so callers never see null.
            uniqueId = "";
            if (document == null) return false;

            // Try WordApi.Document first (typed)
            if (document is Document typedDoc)
            {
                return TryGetDocumentUniqueId(typedDoc, out uniqueId);
            }

            // Fallback: dynamic access to the document's variables
            try
            {
                var vars = document.Variables;
                int count = vars.Count;
                // Word collections are 1-based, so indexes run from 1 to Count inclusive.
                for (int i = 1; i <= count; i++)
                {
                    var v = vars[i];
                    // A variable with the right name but a blank value is passed over, so the
                    // result is false unless a later match holds text.
                    if (v.Name == UniqueDocIdVarName && !string.IsNullOrWhiteSpace(v.Value))
                    {
                        uniqueId = v.Value;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure, including a late-bound member the object lacks, is logged and
                // treated as not found.
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:TryGetDocumentUniqueId_Dynamic", ex);
                return false;
            }
        }

        public static void SetDocumentUniqueId(Document document, string uniqueId)
        {
            if (document == null) return;
            // Saved is read before any variable changes, since editing variables would clear it.
            bool wasSaved = document.Saved;
            try
            {
                // Try to find existing
                foreach (Variable v in document.Variables)
                {
                    if (v.Name == UniqueDocIdVarName)
                    {
                        v.Value = uniqueId;
                        // Returning here skips the Add, but the finally block still runs and
                        // restores Saved.
                        return;
                    }
                }
                // Not found, add new
                document.Variables.Add(UniqueDocIdVarName, uniqueId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("BelvenixAddin:SetDocumentUniqueId_Typed", ex);
            }
            finally
            {
                // Saved is set back to true only if it was true at the start, so unsaved edits the
                // user already made stay flagged.
                if (wasSaved)
                    document.Saved = true;
            }
        }
    }
}
