/*
 * A modal window that applies corrections to the Word document on a BackgroundWorker, so that all
 * its edits form one custom undo record. The record is opened at the start of DoWork and closed on
 * completion, just before the window closes itself. A list of setting codes runs the primary pass,
 * which applies first suggestions to every enabled, undismissed error. A non-null error model runs
 * the replace-all pass, which corrects every repeat of that error. When both are given, the
 * primary pass runs first. For the two letter-variant codes, when no error of that code is
 * dismissed, the matching errors are dropped from the list, counted as corrected and fixed by one
 * document-wide Find/Replace.
 */
using Belvenix.Models;
using Belvenix.Panels;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NetOffice.WordApi.Enums;

namespace Belvenix.Windows
{
    public partial class ModalCorrection : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event CancelCorrectionHandler CorrectionCancel;
        public delegate void CancelCorrectionHandler(int remainCorrection);

        private string uniquePanelId;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private NetOffice.WordApi.Application _wordApplication = BelvenixAddin.Application;
        private List<string> SettingListCodes = new List<string>();
        private ErrorViewModel errReplacement;
        private NetOffice.WordApi.UndoRecord ur;
        /// <summary>
        /// Backing store for correctedError, the number of corrections made in this window's run
        /// only; correctedCount holds the ones made earlier.
        /// </summary>
        private int _correctedError { get; set; }
        private double _rootFontSize = BelvenixAddin.GetRootFontSize();
        private int correctedCount, totalCorrection;
        /// <summary>
        /// Raises PropertyChanged so that bindings on the DataContext refresh when the counter
        /// moves.
        /// </summary>
        public int correctedError
        {
            get { return _correctedError; }
            set
            {
                _correctedError = value;
                OnPropertyChanged("correctedError");
            }
        }

        public double RootFontSize
        {
            get { return _rootFontSize; }
            set
            {
                _rootFontSize = value;
                OnPropertyChanged("RootFontSize");
            }
        }

        /// <summary>
        /// Either optional argument selects a pass: SettingListCodesInit for the primary pass and
        /// errorInit for replace-all. totalCorrectionInit is the denominator for progress and for
        /// the remaining count on cancel.
        /// </summary>
        public ModalCorrection(string uniquePanelIdInit, int totalCorrectionInit, int correctedCountInit,
            ErrorViewModel errorInit = null,
            List<string> SettingListCodesInit = null)
        {
            uniquePanelId = uniquePanelIdInit;
            SettingListCodes = SettingListCodesInit;
            errReplacement = errorInit;
            correctedCount = correctedCountInit;
            totalCorrection = totalCorrectionInit;

            InitializeComponent();

            DataContext = this;

            totalTxtBlock.Text = totalCorrectionInit.ToString();

            // The undo record is fetched here and used from DoWork and from completion, so the two
            // calls bracket all edits.
            ur = _wordApplication.UndoRecord;

            // The worker starts only once the window is loaded, so the progress UI exists before
            // any progress is reported.
            Loaded += ModalCorrection_Loaded;

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            worker.ProgressChanged += Worker_ProgressChanged;
        }

        private void ModalCorrection_Loaded(object sender, RoutedEventArgs e)
        {
            worker.RunWorkerAsync();
        }

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Shows the total number corrected so far, counting the earlier ones: with 3 earlier
            // and 4 in this run, the text reads 7.
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = e.ProgressPercentage;
                CorrectedTxtBlock.Text = (correctedError + correctedCount).ToString();
            });
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Every edit made by either pass falls inside this custom record, so a single undo
            // reverts the whole batch.
            ur.StartCustomRecord("Belvenix CorrectAll " + DateTime.Now.ToString("HH:mm:ss"));
            if (SettingListCodes != null)
                StartPrimaryCorrection(worker, e);
            if (errReplacement != null)
                StartReplaceAll(worker, e);
        }

        /// <summary>
        /// This runs after DoWork ends by finishing, by cancellation or by an exception, so the
        /// undo record is always closed before the window closes.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ur.EndCustomRecord();
            Close();
        }

        private void StartReplaceAll(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // IsInPreProcess stays true for the whole batch and is cleared in the finally block.
            var mainPanel = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;
            mainPanel.IsInPreProcess = true;
            try
            {
                List<ErrorViewModel> tmpErrors = null;
                // Later errors are handled first, so an edit never shifts the positions of errors
                // still waiting, since those lie earlier in the document.
                tmpErrors = mainPanel.GetRepeatedError(errReplacement.Model).OrderByDescending(x => x.Model.Start).ToList();
                var curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
                var docTxt = "";
                // The document text and the paragraph start offsets are captured once, before any
                // edit, and passed to each DoCorrection call.
                using (var currentDocRangeOrig = curDoc.Content)
                {
                    docTxt = currentDocRangeOrig.Text;
                }
                List<int> paragsStart = null;
                // The paragraph collection is walked on the window's dispatcher thread rather than
                // on the worker thread.
                Dispatcher.Invoke(() =>
                {
                    using (var paragCol = curDoc.Paragraphs)
                    {
                        paragsStart = paragCol.Select(x =>
                        {
                            using (var xRange = x.Range) { return xRange.Start; }
                        }).ToList();
                    }
                });

                if (tmpErrors != null)
                {
                    // Progress counts earlier corrections too: with 3 earlier and 7 repeats the
                    // total is 10, so after 2 fixes here progress is 100*(2+3)/10 = 50.
                    var totalCorrectionCount = tmpErrors.Count + correctedCount;
                    // Turning ManualCountUpdate on makes the finally block run a single
                    // UpdateCountManually after the batch.
                    mainPanel.ManualCountUpdate = true;

                    mainPanel.SetPaneState(PaneState.ReplaceAllStart);
                    var errorCode = errReplacement.Model.Code.ToLowerInvariant();
                    // Only the two letter-variant codes can take the skip path, and only when no
                    // error with the same code has been dismissed.
                    bool isBatchReplaceAlternateFamilyByDismissedSkip = errorCode == "crv8" || errorCode == "crv9";
                    bool isAlternateFamilyDisabled = false;
                    if (isBatchReplaceAlternateFamilyByDismissedSkip)
                    {
                        isAlternateFamilyDisabled = mainPanel.TotalErrors.Any(x =>
                            x.Model.IsDismissed && x.Model.Code.Equals(errReplacement.Model.Code, StringComparison.OrdinalIgnoreCase));
                    }
                    bool skipAlternateFamilyByDismissed = isBatchReplaceAlternateFamilyByDismissedSkip && !isAlternateFamilyDisabled;
                    int skippedAlternateFamilyCount = 0;

                    for (var ei = 0; ei < tmpErrors.Count; ei++)
                    {
                        // After cancellation the loop keeps running but skips every remaining
                        // item, leaving them uncorrected.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            continue;
                        }

                        if (skipAlternateFamilyByDismissed)
                        {
                            // On the skip path an error is only removed from the list and counted,
                            // while the text itself is left for the document-wide replacement that
                            // follows the loop.
                            Dispatcher.Invoke(() => mainPanel.TotalErrors.Remove(tmpErrors[ei]));
                            skippedAlternateFamilyCount++;
                            correctedError++;
                            worker.ReportProgress((100 * (correctedError + correctedCount)) / totalCorrectionCount);
                            continue;
                        }

                        var detectFlag = mainPanel.GetMainCorrectnessType(errReplacement.State.ToString(), CorrectnessType.All);
                        mainPanel.SetErrorReplace(tmpErrors[ei], errReplacement);
                        // Only a correction that DoCorrection reports as made advances the counter
                        // and the progress bar.
                        bool isCorrected = mainPanel.DoCorrection(tmpErrors[ei], detectFlag, docTxt, paragsStart);
                        if (isCorrected)
                        {
                            correctedError++;
                            worker.ReportProgress((100 * (correctedError + correctedCount)) / totalCorrectionCount);
                        }
                    }

                    // Code crv9 maps its two variant letters to the single Persian form, and crv8
                    // does the same for its letters, in the whole document.
                    if (skipAlternateFamilyByDismissed && skippedAlternateFamilyCount > 0)
                    {
                        if (errorCode == "crv9")
                        {
                            ReplaceAllInText("ي", "ی");
                            ReplaceAllInText("ى", "ی");
                        }
                        else if (errorCode == "crv8")
                        {
                            ReplaceAllInText("ك", "ک");
                            ReplaceAllInText("ڪ", "ک");
                        }
                    }
                }
            }
            catch (Exception ex) { Belvenix.Services.ServiceAddInReporter.Instance.makeLog("ModalCorrection:StartReplaceAll", ex); }
            finally
            {
                // The flag is tested because an exception thrown before it was set should not lead
                // to a recount.
                if (mainPanel.ManualCountUpdate)
                {
                    mainPanel.ManualCountUpdate = false;
                    mainPanel.UpdateCountManually();
                }
                mainPanel.IsInPreProcess = false;
                mainPanel.SetPaneState(PaneState.ReplaceAllEnd);
            }
        }

        /// <summary>
        /// Errors come from the panel's TotalErrors list, filtered by the codes enabled in
        /// settings. Each one gets its first suggestion, or is skipped for the letter-variant
        /// codes.
        /// </summary>
        private void StartPrimaryCorrection(BackgroundWorker worker, DoWorkEventArgs e)
        {
            var mainPanel = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;
            string curDocText = "";
            List<int> paragsStart = null;
            var curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            using (var currentDocRangeOrig = curDoc.Content)
            {
                curDocText = currentDocRangeOrig.Text;
            }
            Dispatcher.Invoke(() =>
            {
                using (var paragCol = curDoc.Paragraphs)
                {
                    paragsStart = paragCol.Select(x =>
                    {
                        using (var xRange = x.Range) { return xRange.Start; }
                    }).ToList();
                }
            });
            int skippedAlternateFamily1Count = 0, skippedAlternateFamily2Count = 0;
            mainPanel.IsInPreProcess = true;
            try
            {
                var preProcessCount = mainPanel.TotalErrors.Count;
                // Codes are compared without regard to case, so "CRV8" in the settings matches
                // "crv8" on an error.
                var enabledCodes = new HashSet<string>(SettingListCodes, StringComparer.OrdinalIgnoreCase);
                bool hasAlternate1Selected = enabledCodes.Contains("crv8");
                bool hasAlternate2Selected = enabledCodes.Contains("crv9");
                bool alternate1FamilyHasDismissed = false;
                bool alternate2FamilyHasDismissed = false;
                if (hasAlternate1Selected)
                {
                    alternate1FamilyHasDismissed = mainPanel.TotalErrors.Any(x =>
                        x.Model.IsDismissed && x.Model.Code.Equals("crv8", StringComparison.OrdinalIgnoreCase));
                }
                if (hasAlternate2Selected)
                {
                    alternate2FamilyHasDismissed = mainPanel.TotalErrors.Any(x =>
                        x.Model.IsDismissed && x.Model.Code.Equals("crv9", StringComparison.OrdinalIgnoreCase));
                }
                // A family is skipped only when it is selected and none of its errors has been
                // dismissed, so a single dismissed error keeps each error of that family on the
                // one-by-one path.
                bool skipAlternate1Family = hasAlternate1Selected && !alternate1FamilyHasDismissed;
                bool skipAlternate2Family = hasAlternate2Selected && !alternate2FamilyHasDismissed;

                mainPanel.ManualCountUpdate = true;
                // Walking backwards lets RemoveAt(i) drop an item without moving the indices still
                // to be visited, which are all lower.
                for (var i = preProcessCount - 1; i >= 0; i--)
                {
                    var err = mainPanel.TotalErrors[i];
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    if (!enabledCodes.Contains(err.Model.Code))
                        continue;
                    var code = err.Model.Code.ToLower();
                    // Dismissed errors are never corrected, even when their code is enabled.
                    if (err.Model.IsDismissed) continue;

                    if (code == "crv8" && skipAlternate1Family)
                    {
                        Dispatcher.Invoke((Action)(() => mainPanel.TotalErrors.RemoveAt(i)));
                        correctedError++;
                        skippedAlternateFamily1Count++;
                    }
                    else if (code == "crv9" && skipAlternate2Family)
                    {
                        Dispatcher.Invoke((Action)(() => mainPanel.TotalErrors.RemoveAt(i)));
                        correctedError++;
                        skippedAlternateFamily2Count++;
                    }
                    else
                    {
                        err.Model.Replace = err.Model.FirstSuggestion.Replace;
                        // CorrectError returns a count that is added to the counter, which may be
                        // more than one.
                        correctedError += mainPanel.CorrectError(err, false, false, curDocText, paragsStart);
                        // Here progress uses only this run's corrections: with totalCorrection 20
                        // and 5 corrected, the bar shows 25. Skipped letter-variant errors raise
                        // the counter without reporting.
                        worker.ReportProgress((correctedError * 100) / totalCorrection);
                    }
                }

                // Each document-wide replacement runs only if at least one error of its family was
                // skipped above.
                if (skipAlternate2Family && skippedAlternateFamily2Count > 0)
                {
                    ReplaceAllInText("ي", "ی");
                    ReplaceAllInText("ى", "ی");
                }
                if (skipAlternate1Family && skippedAlternateFamily1Count > 0)
                {
                    ReplaceAllInText("ك", "ک");
                    ReplaceAllInText("ڪ", "ک");
                }
            }
            catch (Exception ex) { Belvenix.Services.ServiceAddInReporter.Instance.makeLog("ModalCorrection:StartPrimaryCorrection", ex); }
            finally
            {
                // The error count is always refreshed once here, whether the loop finished, was
                // cancelled or threw.
                mainPanel.ManualCountUpdate = false;
                mainPanel.UpdateCountManually();
                mainPanel.IsInPreProcess = false;
            }
        }

        private void ReplaceAllInText(string oldChar, string newChar)
        {
            var curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            using (var curDocRange = curDoc.Content)
            {
                using (var find = curDocRange.Find)
                {
                    // The arguments set a case-sensitive, forward, wrapping search for a literal
                    // string. This first call only tests whether the string occurs, and the second
                    // call replaces every occurrence.
                    var hasCharFound = find.Execute2007(oldChar,
                        true, false, false, false, false, true, WdFindWrap.wdFindContinue, false, newChar);
                    if (hasCharFound)
                        find.Execute2007(oldChar,
                        true, false, false, false, false, true, WdFindWrap.wdFindContinue, false, newChar, WdReplace.wdReplaceAll);
                }
            }
        }
        /// <summary>
        /// Cancelling only sets CancellationPending, so the worker stops at its next check and
        /// completion then closes the record.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (worker.WorkerSupportsCancellation)
                worker.CancelAsync();
            if (errReplacement != null)
            {
                // In replace-all mode the caller gets the count still left: with a total of 10, 3
                // earlier and 4 in this run, it receives 3.
                var tmpRemainResult = totalCorrection - (correctedError + correctedCount);
                CorrectionCancel?.Invoke(tmpRemainResult);
            }
            Close();
        }
    }
}
