/*
 * Keeps a pane's error list in step with its document by diffing the live text against the last
 * checked snapshot (the panel's Prev_doc). CheckDiffAsync is the entry point. It waits until two
 * consecutive reads match and the 300 ms timer is idle, then turns the diff into DiffInfo entries.
 * PrepareAndGroupDiffs groups nearby entries with surrounding context, and
 * FindAndManageErrorsAsync fetches errors, removes and shifts stale ones, inserts new ones and
 * commits the new snapshot. Dismissed errors are shifted separately against their own baseline,
 * oldPrevDoc, and bracket errors (PUC49, PUC50) are computed locally by FindErrors over the whole
 * text once edits touching brackets have settled.
 */
namespace Belvenix.Models
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using NetOffice.WordApi;
    using NetOffice.WordApi.Enums;
    using DiffMatchPatch;
    using Belvenix.Panels;
    using Belvenix.Services;
    using Belvenix.Singleton;
    using Belvenix.Utils;
    using static Belvenix.Utils.ExtensionMethods;
    using System;


    public class DiffChecker
    {
        /// <summary>
        /// Key into SingletonGlobal.DicsTaskPane; it is also passed to ErrorDetection so fetches
        /// run for the same pane.
        /// </summary>
        private readonly string uniquePanelId;
        private MainPanel mainPanel;
        private Document curDoc;
        /// <summary>
        /// Text read on the previous CheckDiffAsync pass, compared with the next read to tell
        /// whether typing has paused. It starts empty, so the first pass over a non-empty document
        /// counts as changed.
        /// </summary>
        private string prevComparedText = "";
        /// <summary>
        /// Accumulated time spent awaiting FetchErrorsSparrow across all batches.
        /// </summary>
        public TimeSpan serverTimeElapsed;
        /// <summary>
        /// Accumulated time from the first pass that finds differences until a pass finds none,
        /// added once per such span.
        /// </summary>
        public TimeSpan totalTimeElapsed;
        private Stopwatch totalWatch;
        /// <summary>
        /// One-shot debounce timer: it is restarted whenever the text changed between passes, and
        /// no batch is sent while it runs.
        /// </summary>
        private System.Timers.Timer textUpdatorTimer = new System.Timers.Timer();
        /// <summary>
        /// Set while CheckDiffAsync or AddToDictionaryAsync is working. CheckDiffAsync returns at
        /// once when it is set, and AddToDictionaryAsync polls until it clears.
        /// </summary>
        private bool isRunningOperation = false;
        /// <summary>
        /// Set when a processed change inserted or deleted a bracket character. While set,
        /// RemoveErrorAndRelations also removes PUC49 and PUC50 errors in the edited range. The
        /// next pass with no differences clears it and runs UpdateInvolverErrors over the whole
        /// text.
        /// </summary>
        private bool hasInvolver = false;
        /// <summary>
        /// True from the first pass that finds differences until a pass finds none; it drives the
        /// ProcessingStart and ProcessingEnd pane states and the total stopwatch.
        /// </summary>
        private bool startProcess = false;
        /// <summary>
        /// Characters processed by earlier passes of the current span, so progress can be reported
        /// across several partial batches.
        /// </summary>
        private long totalProcessedSoFar = 0;
        /// <summary>
        /// Cut points for TruncateToMaxLength; the cut keeps the delimiter itself.
        /// </summary>
        private char[] delimiters = new char[] { ' ', '\r', '\n' };
        /// <summary>
        /// Reads the panel and document once from the shared pane registry, so the id must already
        /// be registered when the checker is constructed.
        /// </summary>
        public DiffChecker(string uniquePanelIdInit)
        {

            textUpdatorTimer.Interval = 300;
            textUpdatorTimer.Elapsed += TextUpdatorTimer_Tick;
            // With AutoReset false the timer fires once per Start, and the Elapsed handler then
            // disables it.
            textUpdatorTimer.AutoReset = false;

            uniquePanelId = uniquePanelIdInit;
            this.mainPanel = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;
            this.curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
        }

        /// <summary>
        /// Runs one pass. It returns without work while another pass, pre-processing or correct-all
        /// is running, or while the add-in is off, and it swallows exceptions. A pass does one of
        /// four things: performs a requested reset, sends a batch of changes, arms the debounce
        /// timer, or, with no differences left, closes the processing span.
        /// </summary>
        public async Task CheckDiffAsync()
        {
            try
            {
                if (!isRunningOperation && !mainPanel.IsInPreProcess && !mainPanel.IsInCorrectAll && !BelvenixAddin.FlagBelvenixOff)
                {
                    try
                    {
                        // Set inside the inner try so the finally clears it even after a failed
                        // pass.
                        isRunningOperation = true;

                        // A reset request is consumed here and replaces normal processing for this
                        // pass. ResetAll runs on the panel's dispatcher, and only when there is a
                        // snapshot or errors to clear.
                        if (mainPanel.ResetRequested)
                        {
                            mainPanel.ResetRequested = false;
                            if (mainPanel.Prev_doc != "" || mainPanel.TotalErrors.Count > 0)
                                mainPanel.Dispatcher.Invoke(new Action(() => { mainPanel.ResetAll(); }));
                        }
                        else
                        {

                            bool isSameContent = false;
                            Stopwatch st1 = Stopwatch.StartNew();
                            string current = "";
                            using (var contentRange = curDoc.Content)
                                current = contentRange.Text;

                            // An ordinal match with the previous read means the text did not
                            // change since the last pass, which is required before a batch is
                            // sent.
                            if (string.Equals(prevComparedText, current, StringComparison.Ordinal))
                                isSameContent = true;
                            // Updated before diffing, so the next pass compares against this read
                            // whatever happens below.
                            prevComparedText = current;

                            diff_match_patch compareText = new diff_match_patch();
                            string txtprev = mainPanel.Prev_doc;
                            // Diff from the last checked snapshot to the live text; the efficiency
                            // cleanup merges small fragments so fewer, larger changes are sent.
                            List<Diff> diffs = compareText.diff_main(txtprev, current);
                            compareText.diff_cleanupEfficiency(diffs);
                            // Total inserted plus deleted characters still pending, used as the
                            // denominator of progress.
                            long totalInThisCall = diffs
                                                    .Where(d => d.operation != Operation.EQUAL)
                                                    .Sum(d => d.text.Length);

                            int diffIndex = 0;
                            long processedInThisCall = 0;
                            if (diffs.Any(x => x.operation != Operation.EQUAL))
                            {
                                mainPanel.ParagIdxChanged = true;
                                if (!startProcess)
                                {
                                    startProcess = true;
                                    if (!mainPanel.ContinueServerErrorChecking)
                                        mainPanel.SetPaneState(PaneState.ProcessingStart);
                                    totalWatch = Stopwatch.StartNew();
                                }
                                // A batch is sent only when the timer has stopped and the text
                                // matched the previous read. Example: a pass reads new text X and
                                // restarts the timer; a later pass, after the timer fired, reads X
                                // again and sends the batch.
                                if (!textUpdatorTimer.Enabled & isSameContent)
                                {
                                    // Length of the unchanged prefix, which is where the first
                                    // change begins in the live text; it later becomes the
                                    // position up to which this pass checked.
                                    int scrollIndex = diffs[0].operation == Operation.EQUAL ? diffs[0].text.Length : 0;

                                    // Entries use live-text coordinates. diffIndex advances over
                                    // equal and inserted text but not over deleted text, because
                                    // deleted text no longer occupies space in the live text.
                                    List<DiffInfo> diffListToServer = new List<DiffInfo>();
                                    for (int i = 0; i < diffs.Count; i++)
                                    {
                                        // A DELETE followed by an INSERT becomes one replacement
                                        // entry at a single position and consumes both diffs.
                                        if (diffs[i].operation == Operation.DELETE)
                                        {
                                            if (i + 1 < diffs.Count && diffs[i + 1].operation == Operation.INSERT)
                                            {
                                                string text = TruncateToMaxLength(diffs[i + 1].text);
                                                diffListToServer.Add(new DiffInfo(text, diffIndex, diffs[i].text));
                                                diffIndex += text.Length;
                                                // An insert longer than MaxLength was truncated, so
                                                // the loop stops. The remainder stays different from
                                                // the new snapshot and is picked up by a later pass.
                                                if (diffs[i + 1].text.Length > BelvenixAddin.MaxLength)
                                                    break;
                                                i++;
                                            }
                                            else
                                            {
                                                // A pure deletion gets empty inserted text and does
                                                // not advance diffIndex.
                                                diffListToServer.Add(new DiffInfo("", diffIndex, diffs[i].text));
                                            }
                                        }
                                        else if (diffs[i].operation == Operation.INSERT)
                                        {
                                            string text = TruncateToMaxLength(diffs[i].text);
                                            diffListToServer.Add(new DiffInfo(text, diffIndex, ""));
                                            diffIndex += text.Length;
                                            if (diffs[i].text.Length > BelvenixAddin.MaxLength)
                                                break;

                                        }
                                        else
                                        {
                                            // Equal text between changes is recorded with index -1
                                            // so PrepareAndGroupDiffs can bridge two changes with
                                            // it. Equal text before the first change is skipped
                                            // because no entry exists yet.
                                            if (diffListToServer.Count > 0)
                                                diffListToServer.Add(new DiffInfo(diffs[i].text, -1, ""));
                                            diffIndex += diffs[i].text.Length;
                                        }
                                    }

                                    // Dismissed errors track against oldPrevDoc, so they are
                                    // shifted here for the full change set, however much of it
                                    // this batch sends.
                                    CalculateDismissedDiffs(current);

                                    // Example: old 'abc x end' and new 'abc yz end' give EQUAL
                                    // 'abc ', DELETE 'x', INSERT 'yz' and EQUAL ' end'.
                                    // scrollIndex is 4 and the entries are ('yz', 4, 'x') and ('
                                    // end', -1, ''). lastProessedTextIndex comes back as 6, so
                                    // scrollIndex becomes 10, the live-text length.
                                    if (diffListToServer.Count > 0)
                                    {
                                        var (processedDiffs, expandedTexts, totalProcessedCount, newPrevDoc, lastProessedTextIndex) = PrepareAndGroupDiffs(diffListToServer, mainPanel.Prev_doc);
                                        // scrollIndex plus lastProessedTextIndex is the live-text
                                        // position this batch reaches; errors beyond it are not
                                        // sync-checked.
                                        var result = await FindAndManageErrorsAsync(processedDiffs, expandedTexts, newPrevDoc, scrollIndex + lastProessedTextIndex);
                                        // When the fetch count mismatches or the sync check fails,
                                        // Prev_doc has not yet been replaced. The same changes
                                        // then reappear next pass, and progress is not advanced.
                                        if (result)
                                        {
                                            processedInThisCall = totalProcessedCount;
                                            scrollIndex += lastProessedTextIndex;
                                            mainPanel.ReportProgress(totalProcessedSoFar + processedInThisCall, totalProcessedSoFar + totalInThisCall);
                                        }
                                    }

                                    Stopwatch watch = Stopwatch.StartNew();

                                    // Marks how far the live text has been checked; after a failed
                                    // batch this is only the unchanged prefix.
                                    mainPanel.lastValidTextErrorDetected = scrollIndex;
                                    // Scrolling uses the word processor's selection, so it runs on
                                    // the panel's dispatcher, and only when the active selection
                                    // belongs to this pane's document.
                                    mainPanel.Dispatcher.Invoke(new Action(() =>
                                    {
                                        using (var app = BelvenixAddin.Application.Selection)
                                            if (app.Document.FullName == curDoc.FullName)
                                            {
                                                using (var rangeNew = app.Range)
                                                    mainPanel.ScrollIfNeeded(rangeNew, scrollIndex, false, current);
                                            }
                                    }));
                                    mainPanel.ReloadLines();
                                    // Once a pass covers everything that was pending in it, the
                                    // running total restarts for the next span of edits.
                                    totalProcessedSoFar += processedInThisCall;
                                    if (processedInThisCall >= totalInThisCall)
                                        totalProcessedSoFar = 0;
                                }
                                else
                                {
                                    // The text changed since the last read, so the debounce window
                                    // restarts. When the text is unchanged but the timer is still
                                    // running, the pass just waits.
                                    if (!isSameContent)
                                    {
                                        textUpdatorTimer.Stop();
                                        textUpdatorTimer.Start();
                                        textUpdatorTimer.Enabled = true;
                                    }
                                }
                            }
                            else
                            {
                                // With no differences, the whole live text counts as checked.
                                mainPanel.lastValidTextErrorDetected = current.Length;
                                try
                                {
                                    // Bracket errors are recomputed only after edits have settled,
                                    // and once per flagged edit because the flag is cleared first.
                                    // Failures here are logged.
                                    if (hasInvolver)
                                    {
                                        hasInvolver = false;
                                        UpdateInvolverErrors(current);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ServiceAddInReporter.Instance.makeLog("DiffChecker:UpdateInvolverErrors", ex);
                                }

                                // Ends the processing span. DismissedErrors is cleared only here,
                                // once the document matches the snapshot.
                                if (startProcess || mainPanel.ReadFromXML)
                                {
                                    mainPanel.ReadFromXML = false;
                                    startProcess = false;
                                    mainPanel.DismissedErrors.Clear();
                                    if (!mainPanel.ContinueServerErrorChecking)
                                        mainPanel.SetPaneState(PaneState.ProcessingEnd);
                                    // A panel read from its saved file may end a span that never
                                    // started the stopwatch.
                                    totalWatch?.Stop();
                                    totalTimeElapsed += totalWatch?.Elapsed ?? TimeSpan.Zero;
                                }
                                // Spaces out idle passes; the flag stays set during the wait, so
                                // no other pass starts.
                                await Task.Delay(500);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        isRunningOperation = false;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally { }
        }

        /// <summary>
        /// Applies the diff from oldPrevDoc to the live text onto DismissedErrors. It walks the
        /// diff in live-text coordinates like CheckDiffAsync, but with no cleanup or truncation. It
        /// does nothing when no errors are dismissed or the baseline already matches. The baseline
        /// moves to the live text only after the whole walk succeeds, and failures are logged.
        /// </summary>
        private void CalculateDismissedDiffs(string current)
        {
            try
            {
                if (mainPanel.DismissedErrors.Count > 0 && mainPanel.oldPrevDoc != current)
                {
                    diff_match_patch compareText2 = new diff_match_patch();
                    int indexStart = 0;
                    List<Diff> diffs2 = compareText2.diff_main(mainPanel.oldPrevDoc, current);
                    for (int i = 0; i < diffs2.Count; i++)
                    {
                        if (diffs2[i].operation == Operation.DELETE)
                        {

                            if (i + 1 < diffs2.Count() && diffs2[i + 1].operation == Operation.INSERT)
                            {
                                int insertLength = diffs2[i + 1].text.Length;
                                // A replacement removes dismissed errors that overlap the deleted
                                // span and shifts those from indexStart on by the length
                                // difference.
                                ManageDismissedErrors(indexStart, insertLength, diffs2[i].text.Length);
                                indexStart += insertLength;
                                i++;
                            }
                            else
                            {
                                ManageDismissedErrors(indexStart, 0, diffs2[i].text.Length);
                            }
                        }
                        else if (diffs2[i].operation == Operation.INSERT)
                        {
                            int insertLength = diffs2[i].text.Length;
                            ManageDismissedErrors(indexStart, insertLength, 0);
                            indexStart += insertLength;
                        }
                        else
                        {
                            indexStart += diffs2[i].text.Length;
                        }

                    }
                    mainPanel.oldPrevDoc = current;

                }

            }
            catch (Exception e)
            {
                ServiceAddInReporter.Instance.makeLog("DiffChecker:CalculateDismissedDiffs", e, "", "", false);

            }
        }
        /// <summary>
        /// Example: replacing 3 characters with 5 at indexStart 10 removes dismissed errors
        /// starting before 13 and ending after 9. ChangeDismissedErrorsRange then gets the index
        /// found for position 10 and a delta of +2.
        /// </summary>
        private void ManageDismissedErrors(int indexStart, int textLength, int deletedTextLength)
        {
            RemoveDismissedErrorAndRelations(indexStart, deletedTextLength);
            int index = mainPanel.GetDismissedErrorIndex(indexStart);
            int changedRangeLength = textLength - deletedTextLength;
            if (changedRangeLength != 0)
                mainPanel.ChangeDismissedErrorsRange(index, changedRangeLength);
        }
        /// <summary>
        /// Rebuilds the bracket errors by comparing a fresh whole-text FindErrors result with the
        /// panel's PUC49 and PUC50 errors, keyed by start, bad word and code. Panel errors with no
        /// match are removed and matched ones are left untouched. Only results with no panel
        /// counterpart are inserted at their sorted position.
        /// </summary>
        private void UpdateInvolverErrors(string text)
        {

            Stopwatch watch = Stopwatch.StartNew();

            var relevantCodes = new HashSet<string> { "PUC49", "PUC50" };

            // 1. Current structural errors
            var currentErrors = FindErrors(text);
            // Duplicate keys keep the first index, and later ones are dropped.
            var calculatedLookup = new Dictionary<(int Start, string Word, string Code), int>(currentErrors.Count);

            for (int i = 0; i < currentErrors.Count; i++)
            {
                var e = currentErrors[i];
                var key = (e.Start, e.BadWord, e.Code);

                // Use ContainsKey to check existence without overwriting
                if (!calculatedLookup.ContainsKey(key))
                {
                    calculatedLookup.Add(key, i);
                }
            }

            // 2. Snapshot of relevant UI errors (avoid concurrent modification)
            var relevantUI = mainPanel.TotalErrors
                .Where(e => relevantCodes.Contains(e.Model.Code))
                .ToList();

            // 3. Remove UI errors not found in current structure
            foreach (var error in relevantUI)
            {
                // Create temporary tuple for Dictionary check
                var matchKey = (error.Model.Start, error.Model.BadWord, error.Model.Code);

                // Removal from TotalErrors is marshalled to the panel's dispatcher.
                if (!calculatedLookup.ContainsKey(matchKey))
                {
                    mainPanel.Dispatcher.Invoke(new Action(() => { mainPanel.TotalErrors.Remove(error); }));
                }
                else
                {
                    // Dropping the matched key leaves in calculatedLookup only the errors the
                    // panel does not already show.
                    calculatedLookup.Remove(matchKey);
                }
            }

            // 4. Insert new errors into sorted position
            int insertIdx = 0;
            mainPanel.ResetPrevParag(false, text);

            // The flag stays set while the loop inserts and is cleared before a single
            // UpdateCountManually call.
            mainPanel.ManualCountUpdate = true;
            // Iterating over remaining values is fine as the loop doesn't modify the dictionary itself
            foreach (int idx in calculatedLookup.Values)
            {
                var err = currentErrors[idx];
                // The position is looked up for each error, since every insertion moves later
                // indices.
                insertIdx = mainPanel.GetErrorIndex(err.Start);
                mainPanel.InsertIntoErrors(insertIdx, err, true);
            }
            mainPanel.ManualCountUpdate = false;
            mainPanel.UpdateCountManually();
        }

        /// <summary>
        /// Keeps text within MaxLength characters by cutting after the last space or line break at
        /// or before index MaxLength - 1, so words are not split. With no such delimiter the cut
        /// falls exactly at MaxLength. Example: MaxLength 10 and 'hello world again' cut after the
        /// space at index 5, giving 'hello '.
        /// </summary>
        private string TruncateToMaxLength(string text)
        {
            var maxLength = BelvenixAddin.MaxLength;
            if (text.Length > maxLength)
            {
                int lastSpace = text.LastIndexOfAny(delimiters, maxLength - 1); // -1 Because the index starts at 0.

                int cutIndex = (lastSpace == -1) ? maxLength : lastSpace + 1;
                text = text.Substring(0, cutIndex);

            }
            return text;
        }
        /// <summary>
        /// Collapses each run of changes whose separating equal blocks are shorter than threshold
        /// into one DELETE and one INSERT through MergeBuffer. Equal blocks of at least threshold
        /// characters, and equal blocks before any change, are copied through. Example with
        /// threshold 9000: DELETE 'b', EQUAL 'c', INSERT 'd' and a 9000-character EQUAL give DELETE
        /// 'bc', INSERT 'cd', then the long EQUAL.
        /// </summary>
        public List<Diff> MergeLargeBlocks(List<Diff> diffs, int threshold = 9000)
        {
            List<Diff> finalResult = new List<Diff>();
            List<Diff> buffer = new List<Diff>();
            int equalTextLength = 0;
            bool hasChange = false;

            for (int i = 0; i < diffs.Count; i++)
            {
                var currentDiff = diffs[i];

                // If currentDiff is EQUAL
                if (currentDiff.operation == Operation.EQUAL)
                {
                    if (hasChange)
                    {
                        if (currentDiff.text.Length < threshold)
                        {
                            equalTextLength += currentDiff.text.Length;
                            //Equal blocks between two Del/Ins
                            if (i < diffs.Count - 1 && diffs[i + 1].operation != Operation.EQUAL)
                            {
                                buffer.Add(currentDiff);
                                continue;
                            }
                            else
                            {
                                finalResult.AddRange(MergeBuffer(buffer));
                                finalResult.Add(currentDiff);
                                buffer.Clear();
                                equalTextLength = 0;
                                hasChange = false;
                                continue;
                            }
                        }
                        else
                        {
                            if (buffer.Count > 0)
                            {
                                finalResult.AddRange(MergeBuffer(buffer));
                                buffer.Clear();
                                equalTextLength = 0;
                                hasChange = false;
                            }
                            finalResult.Add(currentDiff);
                        }

                    }
                    else
                    {
                        finalResult.Add(currentDiff);
                    }
                }
                else
                {
                    hasChange = true;
                    buffer.Add(currentDiff);
                    if (currentDiff.operation == Operation.INSERT)
                        equalTextLength += currentDiff.text.Length;
                }
            }

            // flushing the last buffer
            if (buffer.Count > 0)
            {
                finalResult.AddRange(MergeBuffer(buffer));
            }

            return finalResult;
        }

        /// <summary>
        /// Rebuilds a run as one replacement. Deleted text is the old side (deletes plus equal
        /// text) and inserted text is the new side (inserts plus equal text), both in order, so
        /// positions outside the run are unchanged. An empty side is omitted.
        /// </summary>
        private List<Diff> MergeBuffer(List<Diff> buffer)
        {
            StringBuilder deleted = new StringBuilder();
            StringBuilder inserted = new StringBuilder();

            foreach (var diff in buffer)
            {
                if (diff.operation == Operation.DELETE)
                    deleted.Append(diff.text);
                else if (diff.operation == Operation.INSERT)
                    inserted.Append(diff.text);
                else
                {
                    deleted.Append(diff.text);
                    inserted.Append(diff.text);
                }
            }

            var result = new List<Diff>();
            if (deleted.Length > 0) result.Add(new Diff(Operation.DELETE, deleted.ToString()));
            if (inserted.Length > 0) result.Add(new Diff(Operation.INSERT, inserted.ToString()));

            return result;
        }

        /// <summary>
        /// Elapsed handler, raised on a thread-pool thread; disabling the timer ends the debounce
        /// window, so the next CheckDiffAsync may send.
        /// </summary>
        private void TextUpdatorTimer_Tick(object sender, EventArgs e)
        {
            textUpdatorTimer.Enabled = false;
        }

        /// <summary>
        /// Marks the spans of errors affected by a newly ignored word or code as changed in the
        /// snapshot, so the next CheckDiffAsync diff treats them as edits and rechecks them. It
        /// waits in 10 ms steps for any running pass, then masks each character from Start to End
        /// inclusive, clamped to the snapshot. Example: snapshot 'abcdef' and an error spanning 1
        /// to 3 give 'ajjjef'. Exceptions are swallowed, and the finally clears the flag.
        /// </summary>
        public async void AddToDictionaryAsync(string addedIgnore, bool addedCode)
        {
            while (isRunningOperation)
                await Task.Delay(10);
            try
            {
                isRunningOperation = true;

                List<Error> affectedList = FindExistingErrors(addedIgnore, addedCode);
                bool[] mask = Enumerable.Repeat(true, mainPanel.Prev_doc.Length).ToArray();
                foreach (Error error in affectedList)
                {
                    int start = Math.Max(0, error.Start);
                    int end = Math.Min(mainPanel.Prev_doc.Length - 1, error.End);
                    for (int i = start; i <= end; i++)
                        mask[i] = false;
                }
                StringBuilder result = new StringBuilder();
                for (int i = 0; i < mainPanel.Prev_doc.Length; i++)
                {
                    if (mask[i])
                        result.Append(mainPanel.Prev_doc[i]);
                    else
                        result.Append('j');
                }
                mainPanel.Prev_doc = result.ToString();


            }
            catch { }
            finally { isRunningOperation = false; }
        }
        /// <summary>
        /// With addedCode the argument is an error code matched exactly. Otherwise it is a word,
        /// and errors whose cleaned bad word starts with the cleaned word, ignoring case, are
        /// affected.
        /// </summary>
        private List<Error> FindExistingErrors(string addedIgnore, bool addedCode)
        {
            IEnumerable<ErrorViewModel> errorsWithSameCode;
            if (addedCode)
                errorsWithSameCode = mainPanel.TotalErrors.Where(x => x.Model.Code == addedIgnore).ToList();
            else
            {
                string cleanAddedWord = addedIgnore.CleanWord();
                errorsWithSameCode = mainPanel.TotalErrors.Where(x => x.Model.BadWord.CleanWord().StartsWith(cleanAddedWord, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }
            return errorsWithSameCode.Select(x => x.Model).ToList();
        }

        /// <summary>
        /// Binary search on Start, which requires TotalErrors to be ordered by Start. On finding
        /// the start it scans both ways through all errors with that start for the same end and bad
        /// word.
        /// </summary>
        private bool IsErrorDuplicate(int start, int end, string badWord)
        {
            var collection = mainPanel.TotalErrors;

            int low = 0;
            int high = collection.Count - 1;
            while (low <= high)
            {
                int middle = low + (high - low) / 2;
                var model = collection[middle];

                if (model.Model.Start == start)
                {
                    int left = middle;
                    while (left >= 0 && collection[left].Model.Start == start)
                    {
                        if (collection[left].Model.End == end && collection[left].Model.BadWord == badWord)
                            return true;
                        left--;
                    }
                    int right = middle + 1;
                    while (right < collection.Count && collection[right].Model.Start == start)
                    {
                        if (collection[right].Model.End == end && collection[right].Model.BadWord == badWord)
                            return true;
                        right++;
                    }
                    return false;
                }
                else if (model.Model.Start < start)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the whole update on the panel's dispatcher and awaits the inner task. It fetches
        /// one error list per expanded text and returns false before touching the snapshot on a
        /// count mismatch or a failed sync check. Otherwise it commits newPrevDoc and, group by
        /// group, removes and shifts old errors and inserts the translated new ones. It returns
        /// false if a later step throws and refreshes the count on every exit.
        /// </summary>
        private async Task<bool> FindAndManageErrorsAsync(
                                                          List<ProcessedDiff> processedDiffs,
                                                          List<string> expandedTexts,
                                                          string newPrevDoc,
                                                          int lastValidTextIndex)
        {
            return await mainPanel.Dispatcher.Invoke(async () =>
            {
                try
                {

                    ErrorDetection errDetection = new ErrorDetection(uniquePanelId);
                    int index = 0;
                    Stopwatch stopWatch = Stopwatch.StartNew();
                    List<List<Error>> new_errorsList = await errDetection.FetchErrorsSparrow(expandedTexts);
                    stopWatch.Stop();
                    serverTimeElapsed += stopWatch.Elapsed;

                    // Each group must get exactly one error list; a mismatch is logged and the
                    // batch is abandoned.
                    if (new_errorsList == null || processedDiffs.Count != new_errorsList.Count)
                    {
                        if (new_errorsList != null)
                            ServiceAddInReporter.Instance.makeLog("DiffCheckr:FindAndManageErrorsAsync:CountBug", null, "", $"processedDiffsCount:{processedDiffs.Count}-new_errorsListCount:{new_errorsList.Count}", false);

                        return false;
                    }
                    mainPanel.ResetPrevParag();
                    // Sync check on the last group that has errors. Its errors are walked from
                    // last to first, and those at or before lastValidTextIndex are converted to
                    // document positions and checked against newPrevDoc. Any mismatch abandons the
                    // batch.
                    if (!mainPanel.IsInPreProcess && new_errorsList.Count > 0)
                    {
                        var lastErrorListIndex = new_errorsList.FindLastIndex(x => x.Count > 0);
                        var tempLastErrors = lastErrorListIndex >= 0 ? new_errorsList[lastErrorListIndex] : null;
                        if (tempLastErrors != null)
                        {
                            for (int i = tempLastErrors.Count - 1; i >= 0; i--)
                            {
                                int lastErrorStart = tempLastErrors[i].Start;
                                // Server offsets are relative to the expanded text, which starts
                                // at the group's outer before-context index stored in
                                // ExtraBeforeWords.Item2.
                                lastErrorStart += processedDiffs[lastErrorListIndex].DetectionInfo.ExtraBeforeWords.Item2;
                                if (lastErrorStart > lastValidTextIndex)
                                    continue;
                                if (!mainPanel.IsErrorIndexSync(lastErrorStart, newPrevDoc))
                                    return false;
                            }
                        }
                    }
                    // From here on the snapshot is committed, even if a later step fails.
                    mainPanel.Prev_doc = newPrevDoc;
                    // Lookup of dismissed errors by span and bad word; the first entry wins for
                    // duplicate keys.
                    var dismissedDict = mainPanel.DismissedErrors
                                               .GroupBy(x => (x.Model.Start, x.Model.End, x.Model.BadWord))
                                               .ToDictionary(m => m.Key, o => o.First());
                    for (int diffIdx = 0; diffIdx < processedDiffs.Count; diffIdx++)
                    {
                        var excludedList = new List<Error>();
                        var curItem = processedDiffs[diffIdx];
                        var curDiff = curItem.OriginalDiff;

                        var new_errors = new_errorsList[diffIdx];

                        // Any bracket character in the inserted or deleted text flags the bracket
                        // errors for a full recheck once edits settle.
                        if (!hasInvolver && (curDiff.Item1.Any(c => openers.Contains(c) || closers.Contains(c))
                            || curDiff.Item3.Any(c => openers.Contains(c) || closers.Contains(c))))
                        {
                            hasInvolver = true;
                        }

                        // For each change in the group, old errors around it are dropped, then the
                        // errors after it are shifted by the net length change.
                        foreach (var diffInfo in curItem.diffInfos)
                        {
                            var tempExcludedList = RemoveErrorAndRelations(diffInfo.indexStart, diffInfo.deletedText.Length);

                            int changedRangeLength = diffInfo.text.Length - diffInfo.deletedText.Length;

                            index = mainPanel.GetErrorIndex(diffInfo.indexStart);

                            if (changedRangeLength != 0)
                            {
                                mainPanel.ChangeErrorsRange(index, changedRangeLength);
                                // Dismissed errors returned by RemoveErrorAndRelations that
                                // started right after the deleted span were not shifted by
                                // ChangeErrorsRange, so they are shifted here to line up with the
                                // re-fetched errors. Example: replacing 2 characters at 10 with 5
                                // moves a returned error at 12 to 15.
                                int targetStart = diffInfo.indexStart + diffInfo.deletedText.Length;
                                foreach (var ex in tempExcludedList)
                                {
                                    if (ex.Start == targetStart)
                                    {
                                        ex.Start += changedRangeLength;
                                        ex.End += changedRangeLength;
                                    }
                                }
                            }
                            excludedList.AddRange(tempExcludedList);
                        }

                        if (new_errors != null && new_errors.Count > 0)
                        {
                            // Net length change of the whole group: merged inserted text length
                            // minus merged deleted text length.
                            var newChangedRangeLength = curItem.OriginalDiff.Item1.Length - curItem.OriginalDiff.Item3.Length;
                            // Offsets are translated from the outer context start when the inner
                            // before-context index is not -1, and otherwise from the group's start
                            // index.
                            var neededPlusIndex = curDiff.Item2;
                            if (curItem.DetectionInfo.BeforeWords.Item2 != -1)
                                neededPlusIndex = curItem.DetectionInfo.ExtraBeforeWords.Item2;
                            foreach (var error in new_errors.ToList())
                            {
                                error.Start += neededPlusIndex;
                                error.End += neededPlusIndex;
                                // Bracket errors from the server are discarded, because FindErrors
                                // produces them locally.
                                if (error.Code == "PUC49" || error.Code == "PUC50")
                                {
                                    new_errors.Remove(error);
                                    continue;
                                }

                                // An error is kept only when it ends at or after the inner
                                // before-context index, and either its start minus the net change
                                // lies before the after-context index or its start is below the
                                // group text length; other errors are dropped.
                                if (
                                    !(error.Start - curItem.DetectionInfo.Text.Length < 0
                                    || error.Start - newChangedRangeLength < curItem.DetectionInfo.AfterWords.Item2)
                                    || (error.End - curItem.DetectionInfo.BeforeWords.Item2 < 0)
                                    )
                                {
                                    new_errors.Remove(error);
                                }

                                else
                                {
                                    // An error matching a dismissed one by span and bad word comes
                                    // back dismissed, and that dismissal is consumed so it applies
                                    // only once.
                                    if (mainPanel.DismissedErrors.Count > 0)
                                    {
                                        var dismissedkey = (error.Start, error.End, error.BadWord);
                                        if (dismissedDict.TryGetValue(dismissedkey, out var tempDismiss))
                                        {
                                            error.IsDismissed = true;
                                            mainPanel.DismissedErrors.Remove(tempDismiss);
                                            dismissedDict.Remove(dismissedkey);
                                        }
                                    }
                                    // Errors already listed with the same span and bad word are
                                    // not inserted again. Errors matching one that was dismissed
                                    // at a change boundary stay dismissed.
                                    if (IsErrorDuplicate(error.Start, error.End, error.BadWord))
                                    {
                                        new_errors.Remove(error);
                                    }
                                    else if (excludedList.Any(x => x.Start == error.Start && x.End == error.End && x.BadWord == error.BadWord))
                                        error.IsDismissed = true;

                                }
                            }
                        }


                        // Skipped when a reset was requested meanwhile; the next pass performs the
                        // reset.
                        if (!mainPanel.ResetRequested)
                        {
                            try
                            {
                                mainPanel.ManualCountUpdate = true;
                                if (new_errors.Count > 0)
                                {
                                    var diffInfos = curItem.diffInfos;
                                    var diffCount = diffInfos.Count;
                                    index = 0;
                                    for (int i = 0; i < new_errors.Count; i++)
                                    {
                                        var error = new_errors[i];
                                        // The insertion index is looked up for the first error. In
                                        // groups with more than one change it is looked up again
                                        // whenever the error starts at or after the entry at the
                                        // current index. Otherwise each successful insert advances
                                        // it by one.
                                        if (i == 0 || diffCount > 1 && index < mainPanel.TotalErrors.Count && error.Start >= mainPanel.TotalErrors[index].Model.Start)
                                            index = mainPanel.GetErrorIndex(error.Start);

                                        var result = mainPanel.InsertIntoErrors(index, error, true);
                                        if (result)
                                            index++;
                                    }
                                }
                            }
                            catch
                            {
                                // A failed insertion abandons the rest of the batch and reports
                                // failure.
                                return false;
                            }
                        }

                    }
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    // Runs on every exit from the try, including the early returns.
                    mainPanel.ManualCountUpdate = false;
                    mainPanel.UpdateCountManually();
                }
                return true;
            });
        }
        /// <summary>
        /// Removes errors that overlap the edited span with one character of slack on each side:
        /// Start at or before indexStart + textLength and End at or after indexStart - 1. It first
        /// walks back from GetErrorIndex(indexStart - 1) to the earliest overlapping error,
        /// stopping once starts fall more than MaxErrorLength before indexStart. It then removes
        /// forward. Bracket errors are kept unless hasInvolver is set, and dismissed errors
        /// touching exactly an edge are returned.
        /// </summary>
        public List<Error> RemoveErrorAndRelations(int indexStart, int textLength)
        {
            List<Error> excludedList = new List<Error>();
            int index = mainPanel.GetErrorIndex(indexStart - 1);
            int nowIndex = Math.Max(0, indexStart - mainPanel.MaxErrorLength);
            for (int i = index; i >= 0 ; i--)
            {
                if (i >= mainPanel.TotalErrors.Count) continue;
                if (mainPanel.TotalErrors[i].Model.Start <= indexStart + textLength && mainPanel.TotalErrors[i].Model.End >= indexStart - 1)
                    index = i;
                if (mainPanel.TotalErrors[i].Model.Start < nowIndex)
                    break;
            }
            mainPanel.ManualCountUpdate = true;
            int maxIndex = indexStart + textLength + mainPanel.MaxErrorLength;
            for (int i = index; i < mainPanel.TotalErrors.Count; i++)
            {
                try
                {
                    Error error = mainPanel.TotalErrors[i].Model;

                    if (error.Start <= indexStart + textLength && error.End >= indexStart - 1 && ((hasInvolver) || (error.Code != "PUC49" && error.Code != "PUC50")))
                    {
                        // Example: with indexStart 10 and textLength 3, a dismissed error starting
                        // at 13 or ending at 9 is returned, while one inside the span is only
                        // removed.
                        if (error.IsDismissed && (error.Start == indexStart + textLength || error.End == indexStart - 1))
                            excludedList.Add(error);
                        mainPanel.TotalErrors.RemoveAt(i);
                        // Stepping back makes the loop revisit the slot the removal shifted into.
                        i--;
                    }
                    else
                    {
                        // The forward walk ends once a non-overlapping error starts past the span
                        // end plus MaxErrorLength.
                        if (error.Start > maxIndex) break;
                    }
                    if (i < 0) i = -1;
                }
                catch (Exception) { if (i < 0) i = -1; }
            }
            mainPanel.ManualCountUpdate = false;
            return excludedList;
        }

        /// <summary>
        /// Uses the same two-phase search as RemoveErrorAndRelations over DismissedErrors, but with
        /// strict bounds: an error is removed when it starts before indexStart + textLength and
        /// ends after indexStart - 1. Example: indexStart 10 and textLength 3 remove errors
        /// starting before 13 and ending after 9, so one ending exactly at 9 survives. Nothing is
        /// returned.
        /// </summary>
        public void RemoveDismissedErrorAndRelations(int indexStart, int textLength)
        {
            if (mainPanel.DismissedErrors.Count == 0) return;
            int index = mainPanel.GetDismissedErrorIndex(indexStart - 1);
            int nowIndex = Math.Max(0, indexStart - mainPanel.MaxErrorLength);
            for (int i = index; i >= 0; i--)
            {
                if (i >= mainPanel.DismissedErrors.Count) continue;
                if (mainPanel.DismissedErrors[i].Model.Start <= indexStart + textLength && mainPanel.DismissedErrors[i].Model.End >= indexStart - 1)
                    index = i;
                if (mainPanel.DismissedErrors[i].Model.Start < nowIndex)
                    break;
            }
            int maxIndex = indexStart + textLength + mainPanel.MaxErrorLength;
            for (int i = index; i < mainPanel.DismissedErrors.Count; i++)
            {
                try
                {
                    Error error = mainPanel.DismissedErrors[i].Model;
                    if (error.Start < indexStart + textLength && error.End > indexStart - 1)
                    {
                        mainPanel.DismissedErrors.RemoveAt(i);
                        i--;
                    }
                    else
                    {

                        if (error.Start > maxIndex) return;
                    }
                    if (i < 0) i = -1;
                }

                catch (Exception) { if (i < 0) i = -1; }
            }

        }

        /// <summary>
        /// Context of a group as (text, index) pairs. ExtraBeforeWords holds the outer run before
        /// the change and BeforeWords the inner run. AfterWords and ExtraAfterWords hold the inner
        /// and outer runs after the change, and Text holds the inserted text merged so far.
        /// </summary>
        private class ErrorDetectionItem
        {
            public (string, int) ExtraBeforeWords { get; set; }
            public (string, int) BeforeWords { get; set; }
            public (string, int) AfterWords { get; set; }
            public (string, int) ExtraAfterWords { get; set; }
            public string Text { get; set; }
        }
        /// <summary>
        /// One group of nearby changes, sent as a single expanded text; diffInfos keeps the
        /// individual changes for removal and shifting.
        /// </summary>
        private class ProcessedDiff
        {
            // Tuple structure: (using Item1, Item2, Item3 access).
            // Item1: The inserted text
            // Item2: The start index
            // Item3: The deleted text
            public (string, int, string) OriginalDiff;

            public ErrorDetectionItem DetectionInfo;
            public List<DiffInfo> diffInfos = new List<DiffInfo>();
        }

        /// <summary>
        /// One change in live-text coordinates; an indexStart of -1 marks the equal text between
        /// two changes.
        /// </summary>
        private struct DiffInfo
        {
            public string text;
            public int indexStart;
            public string deletedText;
            public DiffInfo(string text, int indexStart, string deletedText)
            {
                this.text = text;
                this.indexStart = indexStart;
                this.deletedText = deletedText;
            }
        }


        /// <summary>
        /// Replays the changes in order on a copy of the snapshot, so each context lookup sees text
        /// already updated up to that point: before a change positions follow the live text, and
        /// after it the snapshot. A change whose context starts inside the previous group's span
        /// joins that group; otherwise it starts a new one. Processing stops at 500 groups or when
        /// the expanded texts would exceed 9999 characters, and unapplied changes reappear next
        /// pass.
        /// </summary>
        private (List<ProcessedDiff> processedDiffs, List<string> expandedTexts, int totalProcessedCount, string newPrevDoc, int lastValidTextIndex) PrepareAndGroupDiffs(
                                                                      List<DiffInfo> originalDiffs, string initialDocument)
        {
            var processedDiffs = new List<ProcessedDiff>();
            var expandedTexts = new List<string>();
            var simulatedDoc = new StringBuilder(initialDocument);

            int totalTextLenghts = 0;
            int totalProcessedCount = 0;
            int processedIndex = 0;

            string sampleInsert = "";

            foreach (var diff in originalDiffs)
            {
                if (diff.indexStart == -1)
                {
                    // Equal text is kept as the bridge for a possible merge and counted toward the
                    // position reached.
                    sampleInsert = diff.text;
                    processedIndex += diff.text.Length;
                    continue;
                }
                if (processedDiffs.Count >= 500)
                    break; // Batch limit hit
                var currentItem = processedDiffs.LastOrDefault();

                var deletedTextLength = diff.deletedText.Length;

                // Two lookups give two runs of preceding words, the second starting from the index
                // the first returned. The same is done after the change, skipping the deleted
                // text.
                var (ExtraBeforeWordsStr, ExtraBeforeWordsIndex) = ProjectUtils.GetBeforWords(simulatedDoc, diff.indexStart, int.MaxValue);

                var (beforeWordsStr, beforeWordsIndex) = ProjectUtils.GetBeforWords(simulatedDoc, ExtraBeforeWordsIndex, int.MaxValue);
                var (afterWordsText, afterWordsIndex) = ProjectUtils.GetAfterWords(simulatedDoc, diff.indexStart, deletedTextLength, int.MaxValue);
                var (ExtraAfterWordsStr, ExtraAfterWordsIndex) = ProjectUtils.GetAfterWords(simulatedDoc, afterWordsIndex, 0, int.MaxValue);

                var updtStr = "";
                // Merge when the new outer context index falls between the group's outer
                // before-context index and its outer after-context index shifted by the group's
                // net length change.
                bool merge = currentItem != null && beforeWordsIndex >= currentItem.DetectionInfo.ExtraBeforeWords.Item2 &&
                          beforeWordsIndex < (currentItem.DetectionInfo.ExtraAfterWords.Item2 + (currentItem.OriginalDiff.Item1.Length - currentItem.OriginalDiff.Item3.Length));

                if (merge)
                {

                    // Take last merged element
                    updtStr = currentItem.DetectionInfo.ExtraBeforeWords.Item1 + currentItem.DetectionInfo.BeforeWords.Item1 + currentItem.DetectionInfo.Text + sampleInsert + diff.text + afterWordsText + ExtraAfterWordsStr;
                    // The group's old expanded text is replaced, so only the growth counts toward
                    // the 9999 limit; exceeding it drops this change and stops the batch.
                    totalTextLenghts -= expandedTexts.Last().Length;
                    totalTextLenghts += updtStr.Length;
                    if (totalTextLenghts > 9999)
                    {
                        break;
                    }
                    // Merge the text and deleted_text
                    currentItem.OriginalDiff = (currentItem.OriginalDiff.Item1 + sampleInsert + diff.text, currentItem.OriginalDiff.Item2, currentItem.OriginalDiff.Item3 + sampleInsert + diff.deletedText);

                    // Update detection info
                    currentItem.DetectionInfo.Text = currentItem.DetectionInfo.Text + sampleInsert + diff.text;
                    currentItem.DetectionInfo.AfterWords = (afterWordsText, afterWordsIndex);
                    currentItem.DetectionInfo.ExtraAfterWords = (ExtraAfterWordsStr, ExtraAfterWordsIndex);
                    currentItem.diffInfos.Add(diff);

                    expandedTexts[expandedTexts.Count - 1] = updtStr;
                }
                else
                {
                    // Expanded text is the outer and inner before-context, the inserted text, then
                    // the inner and outer after-context; deleted text is not sent.
                    updtStr = beforeWordsStr + ExtraBeforeWordsStr + diff.text + afterWordsText + ExtraAfterWordsStr;

                    totalTextLenghts += updtStr.Length;

                    if (totalTextLenghts > 9999)
                        break;

                    DiffChecker.ErrorDetectionItem detectionItem = new DiffChecker.ErrorDetectionItem()
                    {
                        ExtraBeforeWords = (beforeWordsStr, beforeWordsIndex),
                        BeforeWords = (ExtraBeforeWordsStr, ExtraBeforeWordsIndex),
                        AfterWords = (afterWordsText, afterWordsIndex),
                        ExtraAfterWords = (ExtraAfterWordsStr, ExtraAfterWordsIndex),
                        Text = diff.text,
                    };

                    var processedItem = new DiffChecker.ProcessedDiff()
                    {
                        OriginalDiff = (diff.text, diff.indexStart, diff.deletedText),
                        DetectionInfo = detectionItem
                    };
                    processedItem.diffInfos.Add(diff);
                    processedDiffs.Add(processedItem);
                    expandedTexts.Add(updtStr);
                }

                // The change is applied to the copy after its context was read, so the next change
                // sees it.
                if (deletedTextLength > 0)
                    simulatedDoc.Remove(diff.indexStart, deletedTextLength);
                if (diff.text.Length > 0)
                    simulatedDoc.Insert(diff.indexStart, diff.text);

                // Progress counts inserted plus deleted characters, matching totalInThisCall;
                // processedIndex counts only text present in the live document.
                totalProcessedCount += diff.text.Length;
                totalProcessedCount += diff.deletedText.Length;
                processedIndex += diff.text.Length;


            }
            return (processedDiffs, expandedTexts, totalProcessedCount, simulatedDoc.ToString(), processedIndex);
        }

        #region Involver

        /// <summary>
        /// Finds unbalanced brackets with a stack. Each closer pops its matching opener, and if the
        /// match is deeper, the openers above it are reported as unclosed. A closer with no match
        /// is reported unless it belongs to a list-label pattern, and openers left at the end are
        /// reported. Results are sorted by start. Example: '(a[b)' reports the '[' at index 2 as an
        /// unclosed opener.
        /// </summary>
        public static List<Error> FindErrors(string text)
        {
            var errors = new List<Error>();
            var stack = new Stack<(char Char, int Index)>();
            var ignoredIndices = GetIgnoredIndices(text);

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (openers.Contains(c))
                {
                    stack.Push((c, i));
                }
                else if (closers.Contains(c))
                {
                    if (stack.Count == 0)
                    {
                        // Ignored indices excuse only stray closers; openers are pushed
                        // regardless.
                        if (ignoredIndices.Contains(i)) continue;
                        errors.Add(CreateInvolverError(i, c.ToString(), false));
                        continue;
                    }

                    // TOP match
                    if (stack.Peek().Char == pairs[c])
                    {
                        stack.Pop();
                        continue;
                    }

                    // stray inside?
                    bool existsInside = stack.Any(item => item.Char == pairs[c]);

                    if (existsInside)
                    {
                        // close everything above until match
                        while (stack.Peek().Char != pairs[c])
                        {
                            bool isOpp = openers.Contains(stack.Peek().Char);
                            var popped = stack.Pop();
                            errors.Add(CreateInvolverError(popped.Index, popped.Char.ToString(), isOpp));
                        }
                        stack.Pop(); // match pair
                        continue;
                    }

                    // not found anywhere = stray anyway
                    if (ignoredIndices.Contains(i)) continue;
                    errors.Add(CreateInvolverError(i, c.ToString(), false));
                }
            }

            while (stack.Count > 0)
            {
                bool isOpp = openers.Contains(stack.Peek().Char);
                var remaining = stack.Pop();
                errors.Add(CreateInvolverError(remaining.Index, remaining.Char.ToString(), isOpp));
            }

            return errors.OrderBy(e => e.Start).ToList();
        }

        /// <summary>
        /// Collects the positions of bracket characters inside list-style labels, so a parenthesis
        /// closing such a label is not reported. The anchor accepts the start of the text, a single
        /// line break or tab, or two or more whitespace characters. The patterns cover a letter
        /// from the listed set or digits followed by ')', forms combining the fixed literal label
        /// with digits and a dot or hyphen, and some of these forms wrapped in parentheses.
        /// Example: in '\n2) item' the ')' at index 2 is ignored.
        /// </summary>
        private static HashSet<int> GetIgnoredIndices(string text)
        {
            var indices = new HashSet<int>();
            string persian = "آابپتثجچحخدذرزژسشصضطظعغفقکگلمنوهیئ";
            string anchor = @"(^|[\r\n\t]|\s{2,})";

            List<string> patterns = new List<string>
            {
                $@"{anchor}([{persian}]|\d+)\)",
                $@"{anchor}(الف[-\.])\d+\)",
                @"\((الف[-\.])\d+\)",
                $@"{anchor}(\d+)([\.-])(الف)\)",
                @"\(\d+([\.-])(الف)\)",
                $@"{anchor}([{persian}])([\.-])\d+\)",
                $@"\(([{persian}])([\.-])\d+\)",
                $@"{anchor}(الف\))"
            };

            foreach (var pattern in patterns)
            {
                var matches = Regex.Matches(text, pattern);
                foreach (Match m in matches)
                {
                    // Every bracket inside a match is ignored, including the opening parenthesis
                    // of the wrapped forms.
                    for (int j = m.Index; j < m.Index + m.Length; j++)
                    {
                        char ch = text[j];
                        if (openers.Contains(ch) || closers.Contains(ch))
                            indices.Add(j);
                    }
                }
            }
            return indices;
        }

        /// <summary>
        /// Builds a one-character bracket error at start. Openers get code PUC50 and category 90,
        /// and closers get PUC49 and category 89, each with a single suggestion whose replacement
        /// is empty.
        /// </summary>
        public static Error CreateInvolverError(int start, string badWord, bool isOpenere)
        {
            int categoryId = isOpenere ? 90 : 89; // 90 for Opening parentheses
            string errorMessage = isOpenere
                ? "از علامت باز، بدون علامت بسته استفاده شده است."
                : "از علامت بسته، بدون علامت باز استفاده شده است.";
            string errorCode = isOpenere ? "PUC50" : "PUC49";
            ObservableCollection<Suggestion> suggestions = new ObservableCollection<Suggestion>
                        {
                            new Suggestion {
                                Code = errorCode,
                                Replace = "",
                                Label = "حذف علامت",
                                Tooltip = "",
                                Level = "ERR",
                            }
                        };
            var involverError = new Error
            {
                ID = ProjectUtils.GetUniqId(),
                Start = start,
                End = start + 1,
                BadWord = badWord,
                Word = errorMessage,
                Title = errorMessage,
                Replace = string.Empty,
                CorrectPhrase = null,
                Category = new Category
                {
                    id = categoryId,
                    title = errorMessage,
                    base_category = "PNC",
                    base_category_title = "نشانه\u200Cگذاری",

                },
                Suggestions = suggestions,
                FirstSuggestion = suggestions[0],
                Code = errorCode,

            };
            return involverError;
        }

        /// <summary>
        /// Maps each closer to its opener; FindErrors uses it to test the stack top.
        /// </summary>
        private static readonly Dictionary<char, char> pairs = new Dictionary<char, char>
        {
            { ')', '(' },
            { '}', '{' },
            { ']', '[' },
            { '»', '«' }
        };

        /// <summary>
        /// These bracket sets are also used by FindAndManageErrorsAsync to flag changes that need
        /// the bracket recheck.
        /// </summary>
        private static readonly HashSet<char> openers = new HashSet<char> { '(', '{', '[', '«' };
        private static readonly HashSet<char> closers = new HashSet<char> { ')', '}', ']', '»' };

        #endregion
    }
}
