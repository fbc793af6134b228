/*
 * Drives the proofreading side panel for one Word document. It holds the detected errors in
 * TotalErrors, ordered by text offset, and keeps those offsets and a table of paragraph start
 * offsets in step with the user's edits. It maps each error back to a live Word range, and it
 * applies, ignores or dismisses corrections. SetProcessingState starts two background threads that
 * poll every 200 ms. One asks DiffChecker for a detection pass. The other calls ManageParagIdxes,
 * which diffs the last seen text against the live text and feeds each change to SetParagsIndex.
 * GetErrorRange combines an error's offset, that paragraph table and Word's Paragraphs collection
 * to find the range to select, highlight or replace. Highlighting runs separately: the overlay
 * window calls UpdateHilightAsync, which works out the visible text span, the errors inside it and
 * the screen rectangles of each error's lines.
 */
using NetOffice.WordApi.Enums;
using Newtonsoft.Json;
using Belvenix.Classes;
using Belvenix.GraphicEngine;
using DiffMatchPatch;
using Belvenix.Models;
using Belvenix.Services;
using Belvenix.Singleton;
using Belvenix.Utils;
using Belvenix.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using MenuItem = System.Windows.Controls.MenuItem;
using Window = System.Windows.Window;

using _Font = NetOffice.WordApi.Font;
using NetOffice.WordApi;
using Style = NetOffice.WordApi.Style;
using Timer = System.Windows.Forms.Timer;
using TreeView = System.Windows.Controls.TreeView;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.ExceptionServices;

namespace Belvenix.Panels
{
    /// <summary>
    /// Interaction logic for MainPanel.xaml
    /// </summary>
    public partial class MainPanel : Page,INotifyPropertyChanged
    {
        #region Members
        /// <summary>
        /// Characters that send SetParagsIndex down its slow path, which walks Word paragraphs;
        /// text without any of them is treated as creating or removing no paragraph.
        /// </summary>
        private static readonly char[] _invalidChars = ['\r', '\x07', '\x0C'];
        /// <summary>
        /// All COM calls to Word in this panel go through this application object or through curDoc
        /// taken from the task pane entry.
        /// </summary>
        NetOffice.WordApi.Application _wordApplication = BelvenixAddin.Application;

        /// <summary>
        /// While true, TotalError_CollectionChanged does not recount visible errors, so a bulk
        /// insert or removal does not call SetPaneState once per item. Whoever sets it must reset
        /// it to false and call UpdateCountManually.
        /// </summary>
        public bool ManualCountUpdate { get; set; } = false;
        /// <summary>
        /// Set by ServerErrorHandler when the server is unreachable. While true, caret moves are
        /// ignored, FillErrorPositionsAsync returns no rectangles and the connection timer keeps
        /// showing the Connecting state.
        /// </summary>
        public bool ContinueServerErrorChecking = false;
        /// <summary>
        /// Chooses the document ID that IgnoreError sends: false sends the active document's ID and
        /// true sends "0".
        /// </summary>
        bool bIgnoreAllDoc = false;
        /// <summary>
        /// Polled by CheckParagIdxes. While it is true, the paragraph-index thread keeps calling
        /// ManageParagIdxes, which clears it only once the document text equals
        /// prevProcessedParagText.
        /// </summary>
        public bool ParagIdxChanged = true;
        /// <summary>
        /// Re-entry guard for ManageParagIdxes. A second call made while a run is still awaiting
        /// SetParagsIndex returns without doing anything.
        /// </summary>
        bool isInSettingParagIdxes = false;
        /// <summary>
        /// Raised only around the Select call in Set_Caret, so the selection event that the call
        /// causes is dropped instead of scrolling the list again.
        /// </summary>
        bool bHandleCaret = false;

        /// <summary>
        /// True only while CorrectError is walking the repeated-error list in correct-all mode.
        /// </summary>
        public bool IsInCorrectAll = false;
        /// <summary>
        /// Text offset up to which detection results are trusted. ScrollIfNeeded does not try to
        /// expand an error when the caret lies past it.
        /// </summary>
        public int lastValidTextErrorDetected = 0;
        /// <summary>
        /// Length of the longest BadWord that InsertIntoErrors has accepted. ScrollIfNeeded uses it
        /// to limit how far back it searches for an error that covers the caret.
        /// </summary>
        public int MaxErrorLength = 0;

        bool newUpdateFound = false;
        bool newNotifFound = false;
        bool hasCheckedForUpdates = false;
        bool hasCheckedForNotifs = false;
        /// <summary>
        /// True while CorrectError moves on to the next error. In that state SelectedError's setter
        /// leaves the caret alone, and GetErrorRange skips the re-diff against Prev_doc.
        /// </summary>
        bool isInExpandingNextError = false;

        /// <summary>
        /// Raised by ResetTotalError when the user asks for detection to run again from scratch.
        /// </summary>
        public bool ResetRequested = false;
        /// <summary>
        /// Set when the primary-correction prompt comes back with null instead of yes or no.
        /// MainPanel_Loaded and SuggestPrimaryCorrectionIfNeeded then offer the prompt again.
        /// </summary>
        bool showAgain = false;

        /// <summary>
        /// These fields hold Word's spelling, grammar and revision settings as HideWordFeatures
        /// found them, and RestoreWordFeatures writes them back. They hold meaningful values only
        /// after HideWordFeatures has run.
        /// </summary>
        private bool realSpellingCheckedValue;
        private bool realGrammarCheckedValue;
        private bool realShowSpellingErrorsValue;
        private bool realShowGrammaticalErrorsValue;
        private bool realShowRevisionsValue;
        private bool realTrackRevisionsValue;

        /// <summary>
        /// Makes the ProcessingEnd state offer primary correction only after the first detection
        /// pass of this panel.
        /// </summary>
        bool isFirstProcess = true;
        /// <summary>
        /// Document text that the offsets in DismissedErrors refer to. It is loaded from the
        /// dismissed XML part or captured by ResetTotalError.
        /// </summary>
        public string oldPrevDoc = "";
        /// <summary>
        /// GetDismissedErrorIndex binary-searches this list by Start, and
        /// ChangeDismissedErrorsRange shifts a tail of it, so it must stay ordered by Start.
        /// </summary>
        public List<ErrorViewModel> DismissedErrors = [];

        /// <summary>
        /// Repeats of the error whose expander was last opened, filled by ListExpander_Expanded.
        /// RepeatedIndex is the entry that the Next and Previous buttons are on, held within
        /// 0..Count-1.
        /// </summary>
        private List<ErrorViewModel> RepeatedList = [];
        private int RepeatedIndex = 0;
        /// <summary>
        /// Last server error code passed to ServerErrorHandler. SetPaneState prints it with three
        /// digits, so 7 appears as 007.
        /// </summary>
        private int errCode = 0;
        /// <summary>
        /// SetParagsIndex counts consecutive failures on the same (indexStart, text, deletedText)
        /// input. Reaching MaxConsecutiveErrors identical failures rebuilds the paragraph table
        /// from nothing, so a change that can never be applied stops blocking later ones.
        /// </summary>
        const int MaxConsecutiveErrors = 10;
        private bool isProcessingStarted = false;
        private int _consecutiveErrorCount = 0;
        private int _lastIndexStart = -1;
        private string _lastText = null;
        private string _lastDeletedText = null;

        /// <summary>
        /// Caret position recorded on the last collapsed selection change. ScrollIfNeeded collapses
        /// a non-empty range to this point before measuring it.
        /// </summary>
        int lastSelection = 0;

        private bool _flagReProcessBtn = true;
        /// <summary>
        /// Backing field of IsInPreProcess. The property setter also switches the highlight overlay
        /// on or off.
        /// </summary>
        private bool isInPreProcess = false;
        private bool showDismissed = false;
        /// <summary>
        /// Set to false when a detection pass starts and true at ProcessingEnd.
        /// CorrectAllButton_Click refuses bulk correction while it is false.
        /// </summary>
        private bool _endOfDetection = false;
        /// <summary>
        /// True when the constructor filled TotalErrors from the cached errors XML part instead of
        /// waiting for detection.
        /// </summary>
        public bool ReadFromXML = false;
        #endregion
        #region Objects
        /// <summary>
        /// Detection engine for this panel. CheckLoop calls it every 200 ms, and it also applies
        /// ignore-list changes through AddToDictionaryAsync.
        /// </summary>
        private DiffChecker diffCheckerObj;
        /// <summary>
        /// WinForms timers, so their ticks run on the UI thread. They are created in
        /// MainPanel_Loaded, and checkServerConnection is also rebuilt by ServerErrorHandler.
        /// ManagePanelVisibility starts and stops all three.
        /// </summary>
        private Timer addinSpeedLogTimer;
        private Timer checkServerConnection;
        private Timer ribbonPressedLogTimer;
        /// <summary>
        /// Document text that startParagsIndex currently describes. SetParagsIndex removes and
        /// inserts each diff piece here, so after a full ManageParagIdxes run it equals the text
        /// that was read.
        /// </summary>
        private string prevProcessedParagText = "";
        /// <summary>
        /// Text offset where each Word paragraph begins, ascending, starting at 0. Entry i belongs
        /// to paragraph i+1 in Word's one-based collection. For example, the text "ab\rcd\r" gives
        /// [0, 3].
        /// </summary>
        private List<int> startParagsIndex = [0];
        /// <summary>
        /// Holds (ID, Start, End) for up to five visible errors, from the one being corrected
        /// onward. They are captured before a correction so CorrectError can move to the next one.
        /// CorrectFiveNextErrors keeps their offsets current after each replacement.
        /// </summary>
        private List<(int, int, int)> fiveNextErrors = [];
        /// <summary>
        /// Key into SingletonGlobal.DicsTaskPane for this panel's document, settings, enabled error
        /// types and task pane state.
        /// </summary>
        private string uniquePanelId;
        /// <summary>
        /// A collapsed range at position 0 that serves only as a template. GetErrorRange duplicates
        /// it for every range it returns.
        /// </summary>
        private Range contentRange; 
        public DrawingVisual drawingVisual = new DrawingVisual();
        /// <summary>
        /// Time of the last caret move that was handled, used for the 500 ms debounce in the
        /// selection handler.
        /// </summary>
        private DateTime _lastCaretMoveTime = DateTime.Now;
        #endregion
        #region Functions
        /// <summary>
        /// Each of these sources is cancelled and replaced whenever its work restarts: highlighting
        /// in UpdateHilightAsync, the diff thread in StartThread and the paragraph-index thread in
        /// StartParagIdxThread.
        /// </summary>
        private CancellationTokenSource cancellationHilightTokenSource = new CancellationTokenSource();
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private CancellationTokenSource cancellationParagIdxToken = new CancellationTokenSource();
        /// <summary>
        /// Word's undo record. CorrectError uses it to group a correct-all run into one undo step,
        /// and DoCorrection opens a temporary one for NUM replacements.
        /// </summary>
        private UndoRecord ur;
        private Document curDoc = null;
        /// <summary>
        /// Paragraph COM objects kept alive while prevParagProp or prevHilightParagProp holds a
        /// range taken from them. GetErrorRange disposes the old ones before it fetches new ones.
        /// </summary>
        private Paragraph oldTempParag = null;
        private Paragraphs oldTempParags = null;
        private Paragraph oldHilightTempParag = null;
        private Paragraphs oldHilightTempParags = null;
        /// <summary>
        /// Cursor for multi-range lookups, holding a paragraph range, the paragraph index it sits
        /// on and a text snapshot. GetErrorRange moves this range paragraph by paragraph instead of
        /// indexing Paragraphs again, and ResetPrevParag clears it. The highlight path has its own
        /// copy, so neither path moves the other's range.
        /// </summary>
        private (Range, int, string) prevParagProp = (null, -1, null);
        private (Range, int, string) prevHilightParagProp = (null, -1, null);
        /// <summary>
        /// Overlay window that draws the error highlights over the document window. It exists only
        /// while processing is visible.
        /// </summary>
        private NHilightWin ocHilightWin = null;
        /// <summary>
        /// Default view over TotalErrors. Its filter shows only errors whose IsVisible is true.
        /// </summary>
        private ICollectionView _errorsView;

        /// <summary>
        /// Errors ordered by Start, because GetErrorIndex and FindClosestGreaterOrEqualIndex
        /// binary-search it. TotalError_CollectionChanged attaches and detaches each item's
        /// PropertyChanged handler.
        /// </summary>
        public ObservableCollection<ErrorViewModel> TotalErrors { set; get; } = [];
        public ErrorViewModel _selectedError;

        /// <summary>
        /// Changes to this flag re-render the ribbon, and setting the same value does nothing.
        /// </summary>
        public bool FlagReProcessBtn
        {
            get { return _flagReProcessBtn; }
            set
            {
                if (this._flagReProcessBtn != value)
                {
                    _flagReProcessBtn = value;
                    BelvenixAddin.RenderRibbon();
                }
            }
        }
        #endregion
        /// <summary>
        /// Binds the panel to the document registered under uniquePanelIdInit and restores cached
        /// and dismissed errors from the document's custom XML parts. Cached errors are used only
        /// for the XML document format and only when the task pane marks the cache reliable. Any
        /// exception inside the try is logged, which can leave the panel partly initialized.
        /// </summary>
        public MainPanel(string uniquePanelIdInit)
        {
            uniquePanelId = uniquePanelIdInit;
            curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            contentRange = curDoc.Range(0, 0);
            DataContext = this;
            SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel = this;
            diffCheckerObj = new DiffChecker(uniquePanelId);

            NetOffice.OfficeApi.CommandBar cb = _wordApplication.CommandBars["Ribbon"];
            ur = _wordApplication.UndoRecord;

            // Wide screens with a DPI factor above 1 get a root font 2 points larger.
            if (BelvenixAddin.screenWidth > 1900 && BelvenixAddin.dpiFactor > 1)
            {
                RootFontSize += 2;
            }
            // Subscribed before the cached errors are added, so each restored item gets its
            // PropertyChanged handler as it enters the collection.
            TotalErrors.CollectionChanged += TotalError_CollectionChanged;
            try
            {
                InitializeComponent();

                // Custom XML parts are read only from documents saved in the XML document format.
                if (curDoc.SaveFormat == (int)WdSaveFormat.wdFormatXMLDocument)
                {
                    var result = LoadErrorsDataFromXMLPart(curDoc);
                    if (!string.IsNullOrEmpty(result.Prev_Doc))
                    {
                        if (SingletonGlobal.DicsTaskPane[uniquePanelId].IsErrorCacheReliable)
                        {
                            Prev_doc = result.Prev_Doc;
                            // The visible count is suppressed while the cached errors are added
                            // and is computed once afterwards.
                            ManualCountUpdate = true;
                            for (int i = 0; i < result.errors.Count; i++)
                                TotalErrors.Add(result.errors[i]);
                            ManualCountUpdate = false;
                            UpdateCountManually();
                            ReadFromXML = true;
                        }
                    }
                }
                // A failure while restoring dismissed errors is swallowed here, so it cannot stop
                // the rest of the setup.
                try
                {
                    var result = LoadDismissedDataFromXMLPart(curDoc);
                    oldPrevDoc = result.Prev_Doc;
                    DismissedErrors = result.errors;
                }
                catch { }
                ShowDismissed = BelvenixAddin.ReadProperty(AppConstants.CP_DismissCheckBox, typeof(bool), uniquePanelId);
                SafeTimeProvider.StartSyncWithServer(30);
                ServiceAddInReporter.Instance.LogSystemInfo();
                ServiceAddInReporter.Instance.LogAddinVersion();
                lvErrors.ItemsSource = TotalErrors;

                // The view's filter does not re-run when IsVisible changes on an item, so code
                // that changes visibility must call RefreshErrorList to update the list.
                _errorsView = CollectionViewSource.GetDefaultView(TotalErrors);

                // تنظیم فیلتر
                _errorsView.Filter = e => ((ErrorViewModel)e).Model.IsVisible;

                // Overtype is switched off when it is found on, and nothing in this panel turns it
                // back on.
                if (_wordApplication.Options.Overtype)
                {
                    _wordApplication.Options.Overtype = false;
                }
                // Asks the dispatcher to catch every unhandled exception on this page's thread and
                // logs it.
                this.Dispatcher.UnhandledExceptionFilter += Dispatcher_UnhandledExceptionFilter;
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("fa-IR");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("fa-IR");
                // Passing true builds a fresh, disabled connection timer and clears
                // ContinueServerErrorChecking.
                ServerErrorHandler(true); // To Start normal connection check timer 
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:MainPanel", ex, "", "", false);
            }
        }
        /// <summary>
        /// Reads the JSON stored in the &lt;Data&gt; element of the first custom XML part in the
        /// dismissed namespace. It rebuilds dismissed errors that keep only Start, End and BadWord.
        /// A missing part, blank XML, missing root or element, or null deserialization each return
        /// an empty text with an empty list. Exceptions are logged and give the same empty result.
        /// </summary>
        public (string Prev_Doc, List<ErrorViewModel> errors) LoadDismissedDataFromXMLPart(Document doc)
        {

            XNamespace ignoredNamespace = AppConstants.NS_Dismissed;
            try
            {
                // Find the CustomXMLPart by its namespace
                var existingXMLPart = doc.CustomXMLParts.SelectByNamespace(ignoredNamespace.NamespaceName);

                // Check if the part exists
                if (existingXMLPart.Count == 0)
                {
                    return (String.Empty, []);
                }
                // COM collections are one-based, so [1] is the first matching part.
                var tempCustomXMLPart = existingXMLPart[1];
                var xmlContent = tempCustomXMLPart.XML;
                if (string.IsNullOrWhiteSpace(xmlContent))
                {
                    return (String.Empty, []);
                }
                XDocument xDoc1 = XDocument.Parse(xmlContent);

                // Access the root element
                if (xDoc1.Root == null)
                {
                    return (String.Empty, []);
                }
                // Locate the <Data> element inside the root
                var dataElement = xDoc1.Root.Element(ignoredNamespace + AppConstants.NS_Element);
                if (dataElement == null || string.IsNullOrWhiteSpace(dataElement.Value))
                {
                    return (String.Empty, []);
                }
                // Deserialize the JSON string into an object
                var deserializedData = JsonConvert.DeserializeObject<SaveDismissedData>(dataElement.Value);
                if (deserializedData == null)
                {
                    return (String.Empty, []);
                }
                // Only the position and text of each dismissed error are kept. Type, code,
                // suggestions and the other fields stay at their defaults.
                var errors = deserializedData.DismissedErrors?.Select(savedError => new ErrorViewModel(new Models.Error()
                {
                    Start = savedError.Start,
                    End = savedError.End,
                    BadWord = savedError.BadWord,
                }))?.ToList() ?? [];
                return (deserializedData.PrevDoc ?? string.Empty, errors);
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:LoadDismissedDataFromXMLPart", ex, "", "", false);
                return (String.Empty, []);
            }
        }

        /// <summary>
        /// Uses the same lookup and empty-result fallbacks as LoadDismissedDataFromXMLPart, but
        /// reads the errors namespace and wraps each saved error model whole. The caller decides
        /// whether to trust the cache.
        /// </summary>
        public (string Prev_Doc, List<ErrorViewModel> errors) LoadErrorsDataFromXMLPart(Document doc)
        {
            XNamespace ignoredNamespace = AppConstants.NS_Errors;
            try
            {
                // Find the CustomXMLPart by its namespace
                var existingXMLPart = doc.CustomXMLParts.SelectByNamespace(ignoredNamespace.NamespaceName);

                // Check if the part exists
                if (existingXMLPart == null || existingXMLPart.Count == 0)
                {
                    return (String.Empty, []);
                }
                // One-based COM index, so this is the first part in the errors namespace.
                var tempCustomXMLPart = existingXMLPart[1];
                var xmlContent = tempCustomXMLPart.XML;
                if (string.IsNullOrWhiteSpace(xmlContent))
                {
                    return (String.Empty, []);
                }
                XDocument xDoc1 = XDocument.Parse(xmlContent);

                // Access the root element
                if (xDoc1.Root == null)
                {
                    return (String.Empty, []);
                }
                // Locate the <Data> element inside the root
                var dataElement = xDoc1.Root.Element(ignoredNamespace + AppConstants.NS_Element);
                if (dataElement == null || string.IsNullOrWhiteSpace((string)dataElement.Value))
                {
                    return (String.Empty, []);
                }
                // Deserialize the JSON string into an object
                var deserializedData = JsonConvert.DeserializeObject<SaveErrorData>((string)dataElement.Value);
                if (deserializedData == null)
                {
                    return (String.Empty, []);
                }
                var errors = deserializedData.TotalError?.Select(errorModel => new ErrorViewModel(errorModel))?.ToList() ?? [];
                return (deserializedData.PrevDoc ?? string.Empty, errors);
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanelWPF:LoadErrorsDataFromXMLPart", ex, "", "", false);
                return (String.Empty, []);
            }
        }

        /// <summary>
        /// Brings the list to the error at or near tempRange. With forceNew false and an error
        /// already selected, it only scrolls to that error. Otherwise it converts the range to a
        /// text offset, expands an error that covers it, and if none does, scrolls to the nearest
        /// visible error. Ranges outside the main text story, such as headers or footnotes, return
        /// at once.
        /// </summary>
        internal void ScrollIfNeeded(Range tempRange, int prevDocValidIndex, bool forceNew, string contentText = null)
        {
            if (tempRange.StoryType != WdStoryType.wdMainTextStory)
            {
                return;
            }
            if (!forceNew && SelectedError != null)
            {
                Dispatcher.Invoke(() =>
                {
                    lvErrors.ScrollIntoView(SelectedError);
                });
                return;
            }

            // A non-empty range is collapsed to lastSelection. GetTextIndexByRange then counts the
            // characters from the document start up to that point.
            if (tempRange.Start != tempRange.End)
            {
                tempRange.Start = tempRange.End = lastSelection;
            }
            // GetTextIndexByRange sets tempRange.Start to 0, so tempRange covers the text before
            // the caret after this call.
            var textStart = GetTextIndexByRange(tempRange);
            if (textStart >= 0)
            {
                // The caret is past the last offset whose errors are known, so there is no
                // reliable error to expand.
                if (prevDocValidIndex < textStart)
                    return;
                // GetErrorIndex returns an exact Start match or the first error starting after
                // textStart. An error covers the caret when Start <= textStart <= End + 1, so a
                // caret just after its last character still counts. For example, an error at
                // 10..14 is expanded for caret offsets 10 through 15.
                var index = GetErrorIndex(textStart);
                if (index < TotalErrors.Count && TotalErrors[index].Model.Start <= textStart && TotalErrors[index].Model.End + 1 >= textStart && TotalErrors[index].Model.IsVisible)
                {
                    Dispatcher.Invoke(() =>
                    {
                        ExpandSelectedError(TotalErrors[index]);
                    });
                    return;
                }

                // Earlier errors are checked walking back from index. The walk stops once an error
                // starts more than MaxErrorLength before the caret, because no error that long
                // could still reach it. For example, with the caret at 100 and MaxErrorLength 8,
                // the walk ends at the first error with Start below 92.
                var searchWindowStart = Math.Max(0, textStart - MaxErrorLength);
                for (int i = index - 1; i >= 0; i--)
                {
                    if (i >= TotalErrors.Count)
                        continue;
                    if (TotalErrors[i].Model.Start <= textStart && TotalErrors[i].Model.End + 1 >= textStart && TotalErrors[i].Model.IsVisible)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ExpandSelectedError(TotalErrors[i]);
                        });
                        return;
                    }
                    // این شرط برای زمانی است که خطاهای جدید تشخیص داده شده توسط همگام سازی در اشاره گر فعال قرار دارند
                    if (TotalErrors[i].Model.Start < searchWindowStart)
                    {
                        break;
                    }
                }
            }
            // forceNew here means the caret moved to text that no error covers. The current
            // expansion is collapsed and the selection cleared before scrolling to the nearest
            // error.
            if (forceNew)
            {
                CollapseSelectedError(SelectedError);
                lvErrors.SelectedItem = null;
            }
            // The nearest error is the first visible one starting after textStart, or else the
            // last visible one. -1 means nothing is visible, and then nothing is scrolled.
            var errorIndex = GetIndexOfNearestError(textStart);
            if (errorIndex >= 0 && errorIndex < TotalErrors.Count)
            {
                Dispatcher.Invoke(() =>
                {
                    lvErrors.ScrollIntoView(TotalErrors[errorIndex]);
                });
            }
        }
        /// <summary>
        /// Handles caret moves in Word by expanding or scrolling to the matching error. Events are
        /// dropped while the server is down, while Set_Caret is moving the caret itself, and within
        /// 500 ms of the last handled move. Only collapsed selections in this panel's document are
        /// handled. A fresh Selection is read rather than using Sel, and Sel is disposed in finally
        /// either way.
        /// </summary>
        private void WordApplication_WindowSelectionChangeEvent(Selection Sel)
        {
            try
            {
                if (ContinueServerErrorChecking)
                    return;
                if (bHandleCaret)
                {
                    return;
                }
                // A dropped move does not reset the clock, so at most one move is handled per 500
                // ms window. For example, moves at 0, 300 and 600 ms handle only those at 0 and
                // 600.
                if ((DateTime.Now - _lastCaretMoveTime).TotalMilliseconds < 500)
                    return; // شبیه Debounce واقعی

                _lastCaretMoveTime = DateTime.Now; // آپدیت زمان

                using (var selection = _wordApplication.Selection)
                {
                    // Selection events arrive for any open document, so comparing FullName limits
                    // the handling to this panel's document.
                    if (selection.Document.FullName == curDoc.FullName)
                    {
                        using (var selectionRange = selection.Range)
                        {
                            // Only a plain caret counts. Selecting a block of text doesn't move
                            // the list.
                            if (selectionRange.Start == selectionRange.End)
                            {
                                lastSelection = selectionRange.Start;
                                ScrollIfNeeded(selectionRange, lastValidTextErrorDetected, true);
                            }
                        }
                    }

                }
            }
            catch
            {

            }
            finally
            {
                try
                {
                    if (Sel != null)
                    {
                        Sel.Dispose();
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Starts or stops everything that should run only while processing is active: the login
        /// redirect check, the three timers, the Word selection handler and the highlight overlay.
        /// The timers must already exist. MainPanel_Loaded arranges this by creating them before it
        /// calls SetProcessingState(true).
        /// </summary>
        private void ManagePanelVisibility(bool isVisible)
        {
            if (isVisible)
            {
                StartupRedirect();
                lvErrors.UpdateLayout();
                ribbonPressedLogTimer.Start();
                checkServerConnection.Start();
                addinSpeedLogTimer.Start();
                // Unsubscribing below with a new delegate instance works because delegates compare
                // equal when target and method match.
                BelvenixAddin.Application.WindowSelectionChangeEvent += new NetOffice.WordApi.Application_WindowSelectionChangeEventHandler(WordApplication_WindowSelectionChangeEvent);
                if (ocHilightWin == null)
                {
                    // The overlay is bound to the document window's handle and calls
                    // UpdateHilightAsync whenever it needs new highlight positions.
                    ocHilightWin = new NHilightWin(ProjectUtils.GetActiveWindowHwnd(curDoc.ActiveWindow), UpdateHilightAsync);
                    ocHilightWin.Create();
                }
            }
            else
            {
                ribbonPressedLogTimer.Stop();
                checkServerConnection.Stop();
                addinSpeedLogTimer.Stop();
                BelvenixAddin.Application.WindowSelectionChangeEvent -= new NetOffice.WordApi.Application_WindowSelectionChangeEventHandler(WordApplication_WindowSelectionChangeEvent);

                if (ocHilightWin != null)
                {
                    ocHilightWin.Close();
                    ocHilightWin = null;
                }
            }
        }
        /// <summary>
        /// Reacts only to IsVisible changes, with the sender cast to the Error model. A selected
        /// error that becomes hidden loses its expanded flag, then the highlights are redrawn and
        /// the visible count is updated.
        /// </summary>
        private void TotalError_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                var changedError = (Models.Error)sender;
                if (SelectedError != null && !changedError.IsVisible && changedError == SelectedError.Model)
                    SelectedError.FlagErrorExpand = false;
                ReloadLines();
                SetPaneState(PaneState.ShowErrors, TotalErrors.Count(x => x.Model.IsVisible));
            }
        }
        /// <summary>
        /// Keeps PropertyChanged subscriptions matched to what the collection holds, then recounts
        /// visible errors unless ManualCountUpdate is set. Clear raises a Reset notification with
        /// no OldItems, so cleared items are not detached here. ClearTotalErrors detaches them
        /// itself.
        /// </summary>
        private void TotalError_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Subscribe to property changes in new items
            if (e.NewItems != null)
            {
                foreach (ErrorViewModel error in e.NewItems)
                    error.PropertyChanged += TotalError_PropertyChanged;
            }

            // Unsubscribe from property changes in removed items
            if (e.OldItems != null)
            {
                foreach (ErrorViewModel error in e.OldItems)
                    error.PropertyChanged -= TotalError_PropertyChanged;
            }

            // Update pane state if not manually managed
            if (!ManualCountUpdate)
                SetPaneState(PaneState.ShowErrors, TotalErrors.Count(x => x.Model.IsVisible));
        }

        /// <summary>
        /// Publishes the visible-error count after a batch change that ran with ManualCountUpdate
        /// set.
        /// </summary>
        public void UpdateCountManually()
        {
            SetPaneState(PaneState.ShowErrors, TotalErrors.Count(x => x.Model.IsVisible));
        }

        /// <summary>
        /// Binary search of TotalErrors by Start that returns an exact match or the insertion
        /// point. For starts [5, 12, 20], 15 returns 2 (the first error after it), 25 returns 3
        /// (Count) and 12 returns 1. An empty list returns 0. On an exception it logs and returns
        /// 0.
        /// </summary>
        public int GetErrorIndex(int index_start)
        {
            try
            {
                int low = 0;
                int high = TotalErrors.Count - 1;
                int result = -1;
                bool prvSearchWasGreater = false;
                while (low <= high)
                {
                    // result ends as the last probed index. Whether the last comparison went high
                    // or low decides whether the insertion point is result or result + 1.
                    result = (low + high) / 2;
                    int compareResult = TotalErrors[result].Model.Start.CompareTo(index_start);
                    if (compareResult == 0)
                    {
                        // Element found at index result
                        return result;
                    }
                    else if (compareResult < 0)
                    {
                        prvSearchWasGreater = false;
                        low = result + 1;
                    }
                    else
                    {
                        prvSearchWasGreater = true;
                        high = result - 1;
                    }
                }
                return prvSearchWasGreater ? result : result + 1;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:GetErrorIndex", ex, "", "", false);
                return 0;
            }
        }
        /// <summary>
        /// Same search as GetErrorIndex but over DismissedErrors: an exact Start match or the
        /// insertion point, and 0 when the list is empty or on an exception.
        /// </summary>
        public int GetDismissedErrorIndex(int index_start)
        {
            try
            {
                int low = 0;
                int high = DismissedErrors.Count - 1;
                int result = -1;
                bool prvSearchWasGreater = false;
                while (low <= high)
                {
                    result = (low + high) / 2;
                    int compareResult = DismissedErrors[result].Model.Start.CompareTo(index_start);
                    if (compareResult == 0)
                    {
                        // Element found at index result
                        return result;
                    }
                    else if (compareResult < 0)
                    {
                        prvSearchWasGreater = false;
                        low = result + 1;
                    }
                    else
                    {
                        prvSearchWasGreater = true;
                        high = result - 1;
                    }
                }
                return prvSearchWasGreater ? result : result + 1;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:GetDismissedErrorIndex", ex, "", "", false);
                return 0;
            }
        }
        /// <summary>
        /// Linear scan for the first visible error whose Start is strictly greater than
        /// new_err_start, so an error starting exactly there is skipped. If none is found it falls
        /// back to the last visible error, and it returns -1 when no error is visible.
        /// </summary>
        private int GetIndexOfNearestError(int new_err_start)
        {
            for (int i = 0; i < TotalErrors.Count; i++)
            {
                if (new_err_start < TotalErrors[i].Model.Start && TotalErrors[i].Model.IsVisible)
                {
                    return i;
                }
            }
            for (int i = TotalErrors.Count - 1; i >= 0; i--)
            {
                if (TotalErrors[i].Model.IsVisible) return i;
            }
            return -1;
        }
        /// <summary>
        /// Cancels the source if it is not already cancelled, then disposes it. The caller must
        /// assign a new source afterwards, because a disposed one cannot be used again. Callers
        /// here pass "MainPanel" explicitly in place of the caller's name.
        /// </summary>
        private void CancelAndDisposeCTS(CancellationTokenSource cancellationToken, [CallerMemberName] string methodName = "UnknownMethod")
        {
            try
            {
                // Cancel any pending tasks before starting the new one
                if (!cancellationToken.IsCancellationRequested)
                    cancellationToken.Cancel();
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog($"MainPanel:CancelAndDisposeCTS:{methodName}", ex, "", "", false);
            }
            cancellationToken.Dispose();
        }

        /// <summary>
        /// Body of the paragraph-index thread. It calls CheckParagIdxes every 200 ms until the
        /// token is cancelled. After an exception it waits a further second before retrying.
        /// WaitOne returns true once the token is cancelled, so cancellation during either wait
        /// ends the loop at once.
        /// </summary>
        private void CheckParagIdxesLoop(object data)
        {
            try
            {
                var cancellationToken = (CancellationToken)data;

                while (!cancellationToken.IsCancellationRequested)
                {
                    // استفاده از WaitHandle برای مدیریت تأخیر و کنسل بودن
                    if (cancellationToken.WaitHandle.WaitOne(200)) // 200 میلی‌ثانیه تأخیر
                    {
                        break; // خروج از حلقه در صورت درخواست لغو
                    }

                    // بررسی نتیجه تابع CheckParagIdxes
                    try
                    {
                        CheckParagIdxes(cancellationToken);
                    }
                    catch (System.Exception)
                    {
                        // در صورت درخواست لغو، از حلقه خارج شو
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // اگر لغو نشده، زمان کوتاهی صبر کن قبل از ادامه
                        if (cancellationToken.WaitHandle.WaitOne(1000)) // تأخیر بیشتر پس از خطا
                        {
                            break; // خروج از حلقه در صورت درخواست لغو
                        }
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CheckParagIdxesLoop:ThreadAbortException", ex, "", "", false);
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CheckParagIdxesLoop", ex, "", "", false);
            }
        }
        /// <summary>
        /// Body of the detection thread, with the same 200 ms polling, one-second back-off after an
        /// exception and prompt exit on cancellation as CheckParagIdxesLoop.
        /// </summary>
        private void CheckLoop(object data)
        {
            try
            {
                var cancellationToken = (CancellationToken)data;

                while (!cancellationToken.IsCancellationRequested)
                {
                    // استفاده از WaitHandle برای مدیریت تأخیر و کنسل بودن
                    if (cancellationToken.WaitHandle.WaitOne(200)) // 200 میلی‌ثانیه تأخیر
                    {
                        break; // خروج از حلقه در صورت درخواست لغو
                    }

                    // بررسی نتیجه تابع Check
                    try
                    {
                        Check(cancellationToken);
                    }
                    catch (System.Exception)
                    {
                        // در صورت درخواست لغو، از حلقه خارج شو
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // اگر لغو نشده، زمان کوتاهی صبر کن قبل از ادامه
                        if (cancellationToken.WaitHandle.WaitOne(1000)) // تأخیر بیشتر پس از خطا
                        {
                            break; // خروج از حلقه در صورت درخواست لغو
                        }
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CheckLoop:ThreadAbortException", ex, "", "", false);
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CheckLoop", ex, "", "", false);
            }
        }
        /// <summary>
        /// Starts a DiffChecker pass and returns without awaiting it, so the 200 ms loop does not
        /// wait for the pass to finish.
        /// </summary>
        public void Check(CancellationToken cancellationToken)
        {
            diffCheckerObj.CheckDiffAsync();
        }
        /// <summary>
        /// Starts ManageParagIdxes without awaiting it when the text may have changed and no
        /// pre-process is running. ManageParagIdxes' own guard prevents two runs from overlapping.
        /// </summary>
        public void CheckParagIdxes(CancellationToken cancellationToken)
        {
            if (ParagIdxChanged && !IsInPreProcess) ManageParagIdxes();
        }
        /// <summary>
        /// Brings startParagsIndex up to date with the live document. If the text differs from
        /// prevProcessedParagText, it diffs the two and sends each change to SetParagsIndex in
        /// document order. A delete followed directly by an insert is sent as one replacement. The
        /// loop stops at the first failed SetParagsIndex, and the rest waits for the next poll,
        /// which diffs again. When the text is unchanged it clears ParagIdxChanged and pauses 500
        /// ms.
        /// </summary>
        public async Task ManageParagIdxes()
        {
            var sendLog = true;
            try
            {
                if (!isInSettingParagIdxes && !IsInPreProcess)
                {
                    isInSettingParagIdxes = true;
                    string current = "";
                    try
                    {
                        // If the document text cannot be read, an exception is thrown with logging
                        // turned off, so the guard flag is reset without reporting.
                        using (Range tempRange = curDoc.Content)
                        {
                            current = tempRange.Text;
                        }
                    }
                    catch
                    {
                        sendLog = false;
                        throw new Exception();

                    }
                    if (string.Equals(prevProcessedParagText, current, StringComparison.Ordinal))
                    {
                        ParagIdxChanged = false;
                        await Task.Delay(500);
                    }
                    else
                    {
                        int diffIndex = 0;
                        diff_match_patch compareText = new diff_match_patch();
                        List<Diff> diffs = compareText.diff_main(prevProcessedParagText, current);
                        // Semantic cleanup merges tiny fragments into larger edits, which gives
                        // fewer and longer calls to SetParagsIndex.
                        compareText.diff_cleanupSemantic(diffs);

                        string prevComparedText = current;
                        bool result = true;
                        // diffIndex is the offset in the new text where the next change applies.
                        // Equal and inserted text advance it and deleted text does not, which
                        // matches how SetParagsIndex edits prevProcessedParagText in place. For
                        // example, old "abc" and new "aXc" give EQUAL "a" (diffIndex 1), then
                        // DELETE "b" with INSERT "X" sent together at 1, and diffIndex becomes 2.
                        for (int i = 0; i < diffs.Count & result; i++)
                        {
                            if (diffs[i].operation == Operation.DELETE)
                            {
                                // A delete directly followed by an insert is sent as one
                                // replacement, and the insert is skipped by i++.
                                if (i + 1 < diffs.Count && diffs[i + 1].operation == Operation.INSERT)
                                {
                                    result = await SetParagsIndex(diffIndex, diffs[i + 1].text, diffs[i].text);
                                    diffIndex += diffs[i + 1].text.Length;
                                    i++;
                                }
                                else
                                {
                                    result = await SetParagsIndex(diffIndex, "", diffs[i].text);
                                }
                            }
                            else
                            {
                                if (diffs[i].operation == Operation.INSERT)
                                {
                                    result = await SetParagsIndex(diffIndex, diffs[i].text, "");
                                }

                                diffIndex += diffs[i].text.Length;
                            }
                        }
                    }
                    isInSettingParagIdxes = false;
                }
            }
            catch (System.Exception ex)
            {
                isInSettingParagIdxes = false;

                if (sendLog)
                    ServiceAddInReporter.Instance.makeLog("MainPanel:ManageParagIdxes", ex, "", "", false);
            }
        }
        /// <summary>
        /// Turns background processing on or off. On starts the detection and paragraph-index
        /// threads and turns off Word's own proofing marks and revision display. Off cancels both
        /// threads' tokens and restores Word's settings. Either way ManagePanelVisibility then
        /// starts or stops the timers, the selection handler and the highlight overlay.
        /// </summary>
        public void SetProcessingState(bool isActive)
        {
            try
            {
                isProcessingStarted = isActive;
                if (isActive)
                {
                    StartThread();
                    StartParagIdxThread();
                    HideWordFeatures();
                }
                else
                {
                    cancellationTokenSource.Cancel();
                    cancellationParagIdxToken.Cancel();
                    RestoreWordFeatures();
                }

                ManagePanelVisibility(isActive);
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:SetProcessingState", ex, "", "", false);
            }
        }
        /// <summary>
        /// Inserts item at index only if the live Word text at its range still equals BadWord, the
        /// range holds no equations, and its font and style are not excluded in the panel settings.
        /// It returns true only when the item is inserted. The caller must pick index so
        /// TotalErrors stays ordered by Start. The insert runs on the UI thread because the
        /// collection is bound to the list.
        /// </summary>
        public bool InsertIntoErrors(int index, Models.Error item, bool isMultipleRange = false)
        {
            try
            {
                using (Range tempRange = GetErrorRange(item, isMultipleRange: isMultipleRange))
                {

                    if (GetNormalizeRangeText(tempRange) == item.BadWord)
                    {
                        // Errors inside equation objects are never listed.
                        if (tempRange.OMaths.Count > 0)
                        {
                            return false;
                        }
                        // Errors in a font or style listed in the panel settings are skipped. The
                        // checks run only when those lists have entries.
                        var settings = SingletonGlobal.DicsTaskPane[uniquePanelId].Settings;
                        var fontsAny = settings.Fonts.Any();
                        var stylesAny = settings.Styles.Any();
                        if (fontsAny || stylesAny)
                        {
                            if (fontsAny)
                            {
                                var fontName = tempRange.Font.Name;
                                if (!string.IsNullOrEmpty(fontName) && settings.Fonts.Contains(fontName))
                                {
                                    return false;
                                }
                            }
                            if (stylesAny)
                            {
                                // Range.Style returns an untyped object, so it is cast to Style to
                                // read the localized name.
                                var stylename = ((Style)tempRange.Style)?.NameLocal;
                                if (!string.IsNullOrEmpty(stylename) && settings.Styles.Contains(stylename))
                                {
                                    return false;
                                }
                            }
                        }

                        // Visibility is decided before the insert, so the view filter sees the
                        // right value when the item arrives.
                        item.IsVisible = SetErrorVisibility(item);
                        MaxErrorLength = Math.Max(MaxErrorLength, item.BadWord.Length);
                        // insert it at list
                        Dispatcher.Invoke(() =>
                        {
                            TotalErrors.Insert(index, new(item));
                        });
                        return true;
                    }
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:InsertIntoErrors", ex, "", "", false);
                return false;
            }
        }
        /// <summary>
        /// Saves, then clears, Word's spelling and grammar state and marks, revision display and
        /// revision tracking. Changing these options marks the document as modified. If the
        /// document had no unsaved changes before, Saved is set back to true so that only the
        /// user's own edits lead to a save prompt.
        /// </summary>
        private void HideWordFeatures()
        {
            realSpellingCheckedValue = curDoc.SpellingChecked;
            realGrammarCheckedValue = curDoc.GrammarChecked;

            realShowSpellingErrorsValue = curDoc.ShowSpellingErrors;
            realShowGrammaticalErrorsValue = curDoc.ShowGrammaticalErrors;

            realShowRevisionsValue = curDoc.ShowRevisions;
            realTrackRevisionsValue = curDoc.TrackRevisions;
            var isModified = false;
            if (!curDoc.Saved) isModified = true;
            curDoc.SpellingChecked = false;
            curDoc.GrammarChecked = false;

            curDoc.ShowSpellingErrors = false;
            curDoc.ShowGrammaticalErrors = false;

            curDoc.ShowRevisions = false;
            curDoc.TrackRevisions = false;
            if (!isModified)
                curDoc.Saved = true;
        }
        /// <summary>
        /// Writes back the values saved by HideWordFeatures, keeping the document's saved state as
        /// it was before the writes.
        /// </summary>
        public void RestoreWordFeatures()
        {
            var isModified = false;
            if (!curDoc.Saved) isModified = true;

            curDoc.SpellingChecked = realSpellingCheckedValue;
            curDoc.GrammarChecked = realGrammarCheckedValue;

            curDoc.ShowSpellingErrors = realShowSpellingErrorsValue;
            curDoc.ShowGrammaticalErrors = realShowGrammaticalErrorsValue;

            curDoc.ShowRevisions = realShowRevisionsValue;
            curDoc.TrackRevisions = realTrackRevisionsValue;
            if (!isModified)
                curDoc.Saved = true;
        }
        /// <summary>
        /// Logs every exception that escapes the dispatcher with its stack trace and marks it
        /// caught.
        /// </summary>
        private void Dispatcher_UnhandledExceptionFilter(object sender, System.Windows.Threading.DispatcherUnhandledExceptionFilterEventArgs e)
        {
            e.RequestCatch = true;
            ServiceAddInReporter.Instance.makeLog($"MainPanel:unhandelExeption(StackTrace : {e.Exception.StackTrace} )", e.Exception, "", "", false);
        }
        #region Events
        /// <summary>
        /// Runs each time the page is loaded. It syncs the list with the caret if errors exist,
        /// repeats an unanswered primary-correction prompt, checks for updates and notifications,
        /// creates the timers, starts processing, hooks the server events and applies a
        /// DPI-dependent scale. After a one-second delay it may show the ribbon help and makes sure
        /// the highlight overlay exists. Exceptions are logged.
        /// </summary>
        private async void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With errors already loaded, for example from the XML cache, the current caret
                // position is treated as a caret move so the matching error is expanded.
                if (TotalErrors.Count > 0)
                {
                    using (var selection = _wordApplication.Selection)
                    {
                        WordApplication_WindowSelectionChangeEvent(selection);
                    }
                }

                if (showAgain)
                {
                    // ContextIdle lets the page finish loading and layout before the prompt opens.
                    Dispatcher.BeginInvoke(new Action(() => { SuggestPrimaryCorrectionIfNeeded(); }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }

                FlagReProcessBtn = true;
                CheckForUpdate();
                CheckNotification();
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fa-IR");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fa-IR");

                // Created disabled. ServerErrorHandler enables it when a server call fails.
                checkServerConnection = new System.Windows.Forms.Timer();
                checkServerConnection.Interval = 2000;
                checkServerConnection.Tick += CheckServerConnection_Tick;
                checkServerConnection.Enabled = false;

                ribbonPressedLogTimer = new System.Windows.Forms.Timer();
                ribbonPressedLogTimer.Interval = 1000 * 90; //90 Seconds
                ribbonPressedLogTimer.Tick += RibbonPressedLogTimer_Tick;
                ribbonPressedLogTimer.Enabled = true;
                ribbonPressedLogTimer.Start();

                addinSpeedLogTimer = new System.Windows.Forms.Timer();
                addinSpeedLogTimer.Interval = 1000 * 60; //60 Seconds
                addinSpeedLogTimer.Tick += AddinSpeedLogTimer_Tick;
                addinSpeedLogTimer.Enabled = true;
                addinSpeedLogTimer.Start();

                // The timers must exist before this call, because SetProcessingState(true) starts
                // them through ManagePanelVisibility.
                if (!isProcessingStarted)
                    SetProcessingState(true);

                // ErrorDetection raises these when a server call fails or succeeds, or when an
                // update is required.
                ErrorDetection.ServerErrorHandle += ServerErrorHandler;
                ErrorDetection.ServerUpdateHandle += ServerUpdateHandler;

                var source = PresentationSource.FromVisual(this);

                if (source?.CompositionTarget != null)
                {
                    // M11 is the horizontal device scale, for example 1.5 at 144 DPI. The panel
                    // normally shrinks by its inverse, but exactly 1.25 uses 0.9 and anything
                    // above 1.25 uses 0.8. At 1.5 the transform is therefore 0.8, not 0.667, and
                    // at 1.0 it stays 1.
                    var matrix = source.CompositionTarget.TransformToDevice;
                    BelvenixAddin.scaleRes = 1 / matrix.M11;
                    BelvenixAddin.dpiFactor = matrix.M11;
                    var scaleTransform = 1 / matrix.M11;

                    if (matrix.M11 == 1.25)
                        scaleTransform = 0.9;
                    else if (matrix.M11 > 1.25)
                        scaleTransform = 0.8;

                    // Create a scale transform based on the inverse of the scale factor
                    var dpiTransform = new ScaleTransform(scaleTransform, scaleTransform);

                    // Freeze the transform for performance
                    if (dpiTransform.CanFreeze)
                    {
                        dpiTransform.Freeze();
                    }

                    this.LayoutTransform = dpiTransform;
                }
                BelvenixAddin.RenderRibbon();
                await Task.Delay(1000);
                var bShowHelp = Properties.Settings.Default.ShowRibbonHelp;
                if (!bShowHelp)
                {
                    ModalHelp helpWindow = new ModalHelp(ShowHelpDlg.Ribbon);
                    ShowCustomDialog(helpWindow);
                }

                if (ocHilightWin == null)
                {
                    ocHilightWin = new NHilightWin(ProjectUtils.GetActiveWindowHwnd(curDoc.ActiveWindow), UpdateHilightAsync);
                    ocHilightWin.Create();
                }
            }
            catch (Exception ex)
            {
               ServiceAddInReporter.Instance.makeLog("MainPanel:MainPanel_Loaded", ex, "", "", false);
            }
        }

        /// <summary>
        /// Shows release notes once after an upgrade. With no stored version, they are shown only
        /// if SingletonUpdater reports an upgrade from an older install, so a fresh install shows
        /// nothing. With a stored version, they are shown only when both versions parse and the
        /// current one is higher, and an unparsable value shows nothing. The current version is
        /// saved in every case, so the next run compares against it.
        /// </summary>
        public void HandleReleaseNote()
        {
            try
            {
                string currentVersion = ProjectUtils.AppVersion;
                string lastRunVersion = Properties.Settings.Default.LastRunVersion;
                bool shouldShowReleaseNote = false;
                if (string.IsNullOrEmpty(lastRunVersion))
                {
                    // کاربر قبلاً نسخه حاوی این قابلیت را نداشته
                    bool isUserUpgradedFromOldVersion = SingletonUpdater.IsUserUpgradedFromOldVersion();
                    if (isUserUpgradedFromOldVersion)
                    {
                        shouldShowReleaseNote = true;
                    }
                    else
                    {
                        // کاربر نصب جدید است و نمی‌خواهیم release note نمایش دهیم
                        shouldShowReleaseNote = false;
                    }
                }
                else
                {
                    // بررسی اینکه آیا نسخه فعلی جدید‌تر از آخرین نسخه اجرا شده است
                    if (Version.TryParse(lastRunVersion, out var lastVersion) && Version.TryParse(currentVersion, out var newVersion))
                    {
                        // System.Version compares component by component, not as text.
                        if (newVersion > lastVersion)
                        {
                            shouldShowReleaseNote = true;
                        }
                    }
                }

                if (shouldShowReleaseNote)
                {
                    var latestChanges = SingletonUpdater.Instance.GetVersionDetails();
                    
                    if (latestChanges.Count > 0)
                    {
                        ReleaseNoteDialog dlg = new ReleaseNoteDialog(currentVersion, latestChanges);
                        ShowModalDialog(curDoc.ActiveWindow, dlg);
                    }
                
                }
                Properties.Settings.Default.LastRunVersion = currentVersion;
                Properties.Settings.Default.Save(); // ذخیره تغییرات
                
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:HandleReleaseNote", ex, "", "", false);
            }

        }
        public void ShowRibbonHelp(object activePanel)
        {
            ModalHelp helpWindow = new ModalHelp(ShowHelpDlg.Ribbon);
            ShowCustomDialog(helpWindow, activePanel as Page);
        }
        /// <summary>
        /// While hasCheckedForUpdates is false, a critical update opens the Update page, a
        /// non-critical one starts UpdateToLatestVersion, and no update leads to the release-note
        /// check. Otherwise only a critical update redirects. Exceptions are logged.
        /// </summary>
        private async void CheckForUpdate()
        {
            try
            {
                if (!hasCheckedForUpdates)
                {
                    newUpdateFound = await SingletonUpdater.Instance.CheckUpdateExist();
                    if (newUpdateFound)
                    {
                        if (SingletonUpdater.Instance.CheckCriticalUpdate())
                            Router.NavigateTo(PanelType.Update, uniquePanelId);
                        else
                            SingletonUpdater.Instance.UpdateToLatestVersion(true, false);
                    }
                    else
                    {
                        HandleReleaseNote();
                    }
                }
                else if (SingletonUpdater.Instance.CheckCriticalUpdate())
                    Router.NavigateTo(PanelType.Update, uniquePanelId);

            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CheckForUpdate", ex, "", "", false);
            }
        }
        /// <summary>
        /// Fetches notifications once per panel. Any notification sets the ribbon flag, and a new
        /// one opens the Notification page. hasCheckedForNotifs is set even when nothing is found.
        /// A fetch that throws leaves it false, so the fetch is tried again on the next load.
        /// </summary>
        private async void CheckNotification()
        {
            try
            {
                if (!hasCheckedForNotifs)
                {
                    var notifs = await NotificationUtils.FetchNotifications();
                    if (notifs.Count > 0) BelvenixAddin.FlagNotification = true;
                    newNotifFound = NotificationUtils.HasNewNotif(notifs);
                    if (newNotifFound)
                    {
                        Router.NavigateTo(PanelType.Notification, uniquePanelId);
                    }
                }

                hasCheckedForNotifs = true;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CheckNotification", ex, "", "", false);
            }
        }
        /// <summary>
        /// Queues the dialog at Background priority, so the caller returns at once and the dialog's
        /// result is discarded.
        /// </summary>
        private void ShowCustomDialog(Window content, Page activePanel = null)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowCustomDialogInternal(content, activePanel);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        /// <summary>
        /// Shows a CustomMessageBox on the UI thread and returns CustomDialog's answer. The answer
        /// is null if showing it threw.
        /// </summary>
        public async Task<bool?> ShowCustomDialogModal(string text, string title = "")
        {
            return await Dispatcher.Invoke(async () =>
            {
                CustomMessageBox msgBox = new CustomMessageBox(text, title, false);
                return await ShowCustomDialogInternal(msgBox);
            });
        }
        /// <summary>
        /// Places the dialog over activePanel (this page by default) using its screen origin and
        /// size, owned by the document window. Exceptions are logged and give null.
        /// </summary>
        private async Task<bool?> ShowCustomDialogInternal(Window content, Page activePanel = null)
        {
            bool? state = null;
            activePanel = activePanel ?? this;
            try
            {
                var customDlg = new CustomDialog();
                var source = PresentationSource.FromVisual(activePanel);
                var screenPos = activePanel.PointToScreen(new System.Windows.Point(0, 0));

                state = await customDlg.ShowCustomDialog(
                        curDoc.ActiveWindow,
                         content,
                         source,
                         screenPos,
                         activePanel.ActualWidth,
                         activePanel.ActualHeight);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:ShowCustomDialogInternal", ex, "", "", false);
            }
            return state;
        }
        /// <summary>
        /// Every 90 seconds, sends the ribbon button counters if at least one is above zero, then
        /// sets all of them to zero in finally, so a failed send also clears them. Stopping the
        /// timer at entry and starting it in finally makes the next 90 seconds count from the end
        /// of this tick.
        /// </summary>
        private void RibbonPressedLogTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ribbonPressedLogTimer.Stop();
                List<object> labels = [];
                List<object> values = [];
                bool hasValue = false;
                for (int i = 0; i < BelvenixAddin.RibbonCount.Count; i++)
                {

                    enumRibbonCountNames key = BelvenixAddin.RibbonCount.Keys.ElementAt(i);
                    int value = BelvenixAddin.RibbonCount.Values.ElementAt(i);
                    if (value > 0) hasValue = true;
                    labels.Add(key);
                    values.Add(value);
                }
                if (hasValue) ServiceAddInReporter.Instance.SubmitLog(LogMessageType.CountNames, labels, values, false);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:RibbonPressedLogTimer_Tick", ex, "", "", false);
            }
            finally
            {
                for (int i = 0; i < BelvenixAddin.RibbonCount.Count; i++)
                {
                    var key = BelvenixAddin.RibbonCount.Keys.ElementAt(i);
                    BelvenixAddin.RibbonCount[key] = 0;
                }
                ribbonPressedLogTimer.Start();
            }
        }
        /// <summary>
        /// Each minute, removes the oldest speed samples from the front of AddinSpeeds, at most
        /// nine, and submits them. Any surplus waits for later ticks. For example, 14 queued
        /// samples send 9 now and 5 a minute later. A log is submitted even when there are no
        /// samples.
        /// </summary>
        private void AddinSpeedLogTimer_Tick(object sender, EventArgs e)
        {
            List<object> labels = [];
            var count = Math.Min(9, BelvenixAddin.AddinSpeeds.Count);
            for (int i = 0; i < count; i++)
            {
                labels.Add(BelvenixAddin.AddinSpeeds[0]);
                BelvenixAddin.AddinSpeeds.RemoveAt(0);
            }
            ServiceAddInReporter.Instance.SubmitLog(LogMessageType.AddinSpeed, labels, null, false);
        }
        /// <summary>
        /// The timer is disabled at entry so ticks do not pile up while the UI call runs. Once the
        /// server is back (ContinueServerErrorChecking false), the tick returns and leaves the
        /// timer disabled. Otherwise it shows the Connecting state, clears FlagBelvenixOff and
        /// re-enables the timer.
        /// </summary>
        public void CheckServerConnection_Tick(object sender, EventArgs e)
        {
            checkServerConnection.Enabled = false; // لغو فعالیت تایمر

            if (!ContinueServerErrorChecking)
            {
                return;
            }

            Dispatcher.Invoke(() =>
            {
                // پردازش تغییرات در UI که به API دسترسی نداره
                if (ContinueServerErrorChecking) // بررسی مجدد برای جلوگیری از شرایط مسابقه                                                
                {
                    SetPaneState(PaneState.Connecting);
                    BelvenixAddin.FlagBelvenixOff = false;
                }
            });
            checkServerConnection.Enabled = true; // فعال کردن مجدد تایمر

        }
        /// <summary>
        /// Shows or hides every error of one type. Handlers are detached while IsVisible changes so
        /// TotalError_PropertyChanged does not redraw once per item, and DeferRefresh batches the
        /// view. SetErrorVisibility then recomputes IsVisible from the enabled types and settings,
        /// so the final state follows ErrTypes rather than bVisible alone. One refresh, count,
        /// redraw, scroll and dismissed-toggle update follow.
        /// </summary>
        public void UpdateTotalErrorVisibility(ErrorType type, bool bVisible = false)
        {
            try
            {
                using (_errorsView.DeferRefresh())
                {
                    foreach (var e in TotalErrors.Where(e => e.Model.Type == type))
                    {
                        if (e.Model.IsVisible != bVisible)
                        {
                            e.PropertyChanged -= TotalError_PropertyChanged;
                            // An error that is being hidden while selected loses its expanded
                            // flag, so it does not stay open in the list.
                            if (!bVisible && e == SelectedError)
                                e.FlagErrorExpand = false;
                            e.Model.IsVisible = bVisible;
                            SetErrorVisibility(e.Model);
                            e.PropertyChanged += TotalError_PropertyChanged;
                        }

                    }
                }
                RefreshErrorList();
                SetPaneState(PaneState.ShowErrors, TotalErrors.Count(x => x.Model.IsVisible));
                ReloadLines();
                using (var selection = _wordApplication.Selection)
                {
                    if (selection.Document.FullName == curDoc.FullName)
                    {
                        using (var selectionRange = selection.Range)
                        {
                            ScrollIfNeeded(selectionRange, lastValidTextErrorDetected, false);
                        }
                    }
                }
                SetDismissedCheckBoxVisibility();
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("UpdateTotalErrorVisibility", ex, "", "", false);
            }
        }
        /// <summary>
        /// Re-applies the current settings to the given errors, with the model's handler detached
        /// during each change. It then refreshes the view, highlights, count and dismissed toggle
        /// once. It does nothing before the view exists.
        /// </summary>
        public void ChangeErrorVisibility(IList<ErrorViewModel> errorList)
        {
            if (_errorsView == null) return;
            using (_errorsView.DeferRefresh())
            {
                for (int i = 0; i < errorList.Count; i++)
                {
                    Models.Error curError = errorList[i].Model;
                    curError.PropertyChanged -= TotalError_PropertyChanged;
                    SetErrorVisibility(curError);
                    curError.PropertyChanged += TotalError_PropertyChanged;
                }
            }
            RefreshErrorList();
            ReloadLines();
            SetPaneState(PaneState.ShowErrors, TotalErrors.Count(x => x.Model.IsVisible));
            SetDismissedCheckBoxVisibility();
        }
        public void RefreshErrorList()
        {
            _errorsView.Refresh();
        }
        /// <summary>
        /// Moves Word's caret to the end of the error's range, but only if that range still reads
        /// BadWord and the current selection is not already inside it. Clicking an error the caret
        /// already sits in therefore does not make it jump. bHandleCaret around Select makes the
        /// selection handler ignore the move, and the catch clears it if Select throws.
        /// </summary>
        public void Set_Caret(Models.Error obj)
        {
            try
            {
                if (obj != null)
                {
                    using (Range r = GetErrorRange(obj, isHilight: false))
                    {
                        if (GetNormalizeRangeText(r) == obj.BadWord)
                        {

                            using (Selection selection = _wordApplication.Selection)
                            {
                                using (Range tempRange = selection.Range)
                                {
                                    if (!tempRange.InRange(r))
                                    {
                                        r.Start = r.End;
                                        bHandleCaret = true;
                                        r.Select();
                                        bHandleCaret = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                bHandleCaret = false;
                ServiceAddInReporter.Instance.makeLog("MainPanel:Set_Caret", ex, "", "", false);
            }
        }
        /// <summary>
        /// Asks the highlight overlay to refresh. It does nothing while the overlay is closed.
        /// </summary>
        public void ReloadLines()
        {
            ocHilightWin?.HandleEvent(false, false, true, false);
        }
        /// <summary>
        /// With false, the add-in is marked off, the highlights are redrawn and the connection
        /// timer is armed. The first failure enables it with a 10 ms interval so Connecting appears
        /// almost at once. A failure while it is already running sets 12 seconds. With true, the
        /// field gets a new disabled 12-second timer and the error state is cleared.
        /// </summary>
        public void ServerErrorHandler(bool isConnected, int errCodeInit = 0)
        {
            errCode = errCodeInit;
            if (!isConnected)
            {
                BelvenixAddin.FlagBelvenixOff = true;
                ContinueServerErrorChecking = true;
                ReloadLines();
                if (!checkServerConnection.Enabled)
                {
                    checkServerConnection.Enabled = true;
                    checkServerConnection.Interval = 10;
                }
                else
                {
                    checkServerConnection.Interval = 12000;
                }
            }
            else
            {
                checkServerConnection = new System.Windows.Forms.Timer();
                checkServerConnection.Interval = 12000;
                checkServerConnection.Tick += CheckServerConnection_Tick;
                checkServerConnection.Enabled = false;
                checkServerConnection.Enabled = false;
                ContinueServerErrorChecking = false;
            }
        }
        /// <summary>
        /// Raised by ErrorDetection. It switches to the Update page on the UI thread and ignores
        /// any failure.
        /// </summary>
        private void ServerUpdateHandler()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    Router.NavigateTo(PanelType.Update, uniquePanelId);
                });
            }
            catch
            {

            }
        }
        /// <summary>
        /// Clears both the list expansion and the expanded flag. A null error does nothing.
        /// </summary>
        private void CollapseSelectedError(ErrorViewModel error = null)
        {
            if (error == null) return;
            try
            {
                error.IsExpanded = false;
                error.FlagErrorExpand = false;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CollapseSelectedError", ex, "", "", false);
            }
        }
        /// <summary>
        /// Expands the item and scrolls it into view on the UI thread. Invoke runs inline when the
        /// caller is already on that thread. A null error does nothing.
        /// </summary>
        public void ExpandSelectedError(ErrorViewModel error = null)
        {
            if (error == null) return;
            try
            {
                Dispatcher.Invoke(() =>
                {
                    error.IsExpanded = true;
                    lvErrors.ScrollIntoView(error);
                });
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:ExpandSelectedError", ex, "", "", false);
            }
        }
        /// <summary>
        /// The one place that switches the pane's header, footer, image, list and dismissed toggle.
        /// The whole body runs through Invoke, so background threads can call it. The default
        /// branch handles ShowErrors and any other state: it shows the count, or a message when
        /// errorCount is 0, and does nothing while the add-in is off.
        /// </summary>
        public void SetPaneState(PaneState state, int? errorCount = null)
        {

            Dispatcher.Invoke(() =>
            {
                lvErrors.IsEnabled = true;
                switch (state)
                {
                    case PaneState.Connecting:
                        HomeHeader.SetVisibility(false);
                        StateErrors.SetVisibility(false);
                        DismissedGrid.SetVisibility(false);
                        StateImage.SetVisibility(true);
                        BackImage.Source = new BitmapImage(new Uri("/Belvenix;component/Assets/Images/Connecting.png", UriKind.Relative));
                        HomeFooter.Tag = "Processing";
                        HomeFooter.SetVisibility(true);
                        // Code 1 shows only its number. Any other code shows the connecting text
                        // with the code padded to three digits.
                        if (errCode == 1) FooterMsg.Text = "خطای شماره " + errCode.ToString("D3");
                        else
                            FooterMsg.Text = "در حال اتصال به سرور(خطای شماره " + errCode.ToString("D3") + ")";
                        break;
                    case PaneState.ProcessingStart:
                        this.endOfDetection = false;
                        ProgressBar.Value = 0;
                        StateImage.SetVisibility(false);
                        // During detection the list stays up when earlier visible errors exist.
                        // Otherwise the processing image is shown in its place.
                        bool anyVisibleErrors = TotalErrors.Any(x => x.Model.IsVisible);
                        BackImage.Source = new BitmapImage(new Uri("/Belvenix;component/Assets/Images/processing.png", UriKind.Relative));
                        StateImage.SetVisibility(!anyVisibleErrors);
                        StateErrors.SetVisibility(anyVisibleErrors);
                        HomeHeader.SetVisibility(anyVisibleErrors);

                        FooterMsg.Text = "در حال خطایابی متن . . .";
                        HomeFooter.SetVisibility(true);
                        // The dismissed toggle stays shown only if it already was and some error
                        // is visible.
                        DismissedGrid.SetVisibility(DismissedGrid.Visibility == Visibility.Visible & anyVisibleErrors);
                        break;
                    case PaneState.ProcessingEnd:
                        this.endOfDetection = true;
                        HomeFooter.SetVisibility(false);
                        // Primary correction is offered after the first finished pass only. Later
                        // passes just refresh the repeat count and the dismissed toggle.
                        if (isFirstProcess)
                        {
                            isFirstProcess = false;
                            SuggestPrimaryCorrectionIfNeeded();
                        }
                        ReCalculateRepeatedErrorCount();
                        SetDismissedCheckBoxVisibility();
                        break;
                    case PaneState.ReplaceAllStart:
                        HomeFooter.SetVisibility(false);
                        break;
                    case PaneState.ReplaceAllEnd:
                        HomeFooter.SetVisibility(true);
                        break;
                    case PaneState.ShowDismissed:
                        DismissedGrid.SetVisibility(true);
                        break;
                    case PaneState.HideDismissed:
                        DismissedGrid.SetVisibility(false);
                        break;
                    default:
                        if (!BelvenixAddin.FlagBelvenixOff)
                        {
                            HomeHeader.SetVisibility(true);
                            if (errorCount == 0)
                            {
                                MessageGrid.SetVisibility(true);
                                FullHeaderGrid.SetVisibility(false);
                                StateImage.SetVisibility(true);
                                StateErrors.SetVisibility(false);
                                var docContent = GetDocumentTextSafe();
                                // A blank Word document's text is the lone paragraph mark, so "\r"
                                // also counts as empty.
                                bool contentIsEmpty = string.IsNullOrWhiteSpace(docContent) || docContent == "\r";
                                if (contentIsEmpty)
                                {
                                    BackImage.Source = new BitmapImage(new Uri("/Belvenix;component/Assets/Images/no_text.png", UriKind.Relative));
                                    ErrorsMessage.Content = "املای نانوشته غلط ندارد.";
                                }
                                else
                                {
                                    // The no-errors image is shown only when Prev_doc equals the
                                    // live text, meaning detection has covered the current text.
                                    // Otherwise the previous image stays.
                                    if (string.Equals(this.Prev_doc, docContent, StringComparison.Ordinal))
                                    {
                                        BackImage.Source = new BitmapImage(new Uri("/Belvenix;component/Assets/Images/no_wrong.png", UriKind.Relative));
                                        ErrorsMessage.Content = "متن شما هیچ خطایی ندارد.";
                                    }
                                }
                            }
                            else if (errorCount.HasValue)
                            {
                                // A non-zero count switches back from the message view to the list
                                // view.
                                FooterMsg.Text = "در حال خطایابی متن . . .";
                                FullHeaderGrid.SetVisibility(true);
                                MessageGrid.SetVisibility(false);
                                StateErrors.SetVisibility(true);
                                CountOfErrors.Content = errorCount.Value.ToString();
                            }

                        }
                        break;
                }
            });
        }
        /// <summary>
        /// Shows the dismissed toggle only when some dismissed error belongs to a currently enabled
        /// error type.
        /// </summary>
        private void SetDismissedCheckBoxVisibility()
        {
            var activeErrTypes = new HashSet<ErrorType>(SingletonGlobal.DicsTaskPane[uniquePanelId].ErrTypes.Select(t => t.Item1));

            bool hasDismissed = TotalErrors.Any(x => x.Model.IsDismissed && activeErrTypes.Contains(x.Model.Type));
            if (hasDismissed)
                SetPaneState(PaneState.ShowDismissed);
            else
                SetPaneState(PaneState.HideDismissed);
        }
        /// <summary>
        /// Offers primary correction when the last offer went unanswered, or when it would fix at
        /// least 30% of more than 50 errors. For example, 200 errors with 60 primary corrections
        /// gives 60 &gt;= 60, so the prompt appears. Yes opens that page, and null sets showAgain
        /// so the offer returns later.
        /// </summary>
        private async void SuggestPrimaryCorrectionIfNeeded()
        {

            try
            {
                var panel = new PanelPrimaryCorrection(uniquePanelId);
                int TotalPrCorCount = panel.GetTotalCorrectionsCount();

                if (showAgain || TotalPrCorCount >= TotalErrors.Count * 0.30 && TotalErrors.Count > 50)
                {
                    showAgain = false;
                    var result = await ShowCustomDialogModal("با انجام اصلاح اولیه تعداد زیادی از خطاها به‌صورت یک‌جا برطرف می‌شوند. آیا موافقید؟", "اصلاح اولیه");

                    if (result == true)
                    {
                        Router.NavigateTo(PanelType.PrimaryCorrection, uniquePanelId);
                    }
                    else if (result == null)

                    {
                        showAgain = true;
                    }

                }
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:SuggestPrimaryCorrectionIfNeeded", ex, "", "", false);
            }
        }
        /// <summary>
        /// Document text, or an empty string if Word cannot be read.
        /// </summary>
        private string GetDocumentTextSafe()
        {
            string docContent = "";

            try
            {
                using (Range contentRange = curDoc.Content)
                {
                    docContent = contentRange.Text;
                }
            }
            catch
            {

            }
            return docContent;
        }
        /// <summary>
        /// Refreshes the repeat counter of the selected error after detection, because new repeats
        /// may have been found.
        /// </summary>
        private void ReCalculateRepeatedErrorCount()
        {
            if (SelectedError == null) return;
            SelectedError.RepeatedError = GetRepeatedError(SelectedError.Model).Count();
        }
        /// <summary>
        /// Starts or stops the blinking animation on the footer message. Stopping puts the opacity
        /// back to 1 so the text is not left half faded.
        /// </summary>
        private void BlinkMessage(bool start)
        {
            Storyboard blink = (Storyboard)FindResource("BlinkAnimation");
            if (start)
            {
                Storyboard.SetTarget(blink, FooterMsg);
                blink.Begin();
            }
            else
            {
                blink.Stop(FooterMsg);
                FooterMsg.Opacity = 1;
            }
        }
        /// <summary>
        /// Opens the Login page when SingletonUser's ID is zero or negative.
        /// </summary>
        private async void StartupRedirect()
        {
            try
            {
                if (SingletonUser.Instance.ID <= 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        Router.NavigateTo(PanelType.Login, uniquePanelId);
                    });
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:StartupRedirect", ex, "", "", false);
            }
        }
        /// <summary>
        /// Applies the clicked suggestion to the selected error, or to all of its repeats when its
        /// correct-all flag is set. tag records which values were null for the log: 1 for the
        /// selected error, 2 for the suggestion, 3 for both.
        /// </summary>
        public void BtnBelvenixSuggestion_Click(object sender, RoutedEventArgs e)
        {
            var tag = 0;
            try
            {
                var obj = SelectedError;
                var suggetsion = (Suggestion)((FrameworkElement)sender).DataContext;
                if (SelectedError == null) tag = 1;
                if (suggetsion == null) tag = 2;
                if (SelectedError == null && suggetsion == null) tag = 3;
                obj.Model.Replace = suggetsion.Replace;
                if (obj.FlagCorrectAll) CorrectError(obj, true);
                else CorrectError(obj, false);
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:BtnBelvenixSuggestion_Click", ex, "", $"DebugLevel:{tag}", false);
            }

        }
        /// <summary>
        /// Shifts every error from index onward by diffLength after text is inserted (positive) or
        /// deleted (negative) before them. For example, inserting 3 characters moves a later error
        /// from 40..45 to 43..48. A zero length returns at once.
        /// </summary>
        public void ChangeErrorsRange(int index, int diffLength)
        {
            if (diffLength == 0) return;
            for (int i = index; i < TotalErrors.Count; i++)
            {
                TotalErrors[i].Model.Start += diffLength;
                TotalErrors[i].Model.End += diffLength;
            }
        }
        /// <summary>
        /// Same shift as ChangeErrorsRange, applied to DismissedErrors.
        /// </summary>
        public void ChangeDismissedErrorsRange(int index, int diffLength)
        {
            if (diffLength == 0) return;
            for (int i = index; i < DismissedErrors.Count; i++)
            {
                DismissedErrors[i].Model.Start += diffLength;
                DismissedErrors[i].Model.End += diffLength;
            }
        }
        public void SetErrorReplace(ErrorViewModel err, ErrorViewModel similarErr)
        {
            err.Model.Replace = similarErr.Model.Replace;
        }
        /// <summary>
        /// Lists the repeats of err, leaving out dismissed ones and including err itself when it is
        /// not dismissed. Nevise and Neshane errors are grouped by code alone. Other types must
        /// match both the code and BadWord after CleanWord.
        /// </summary>
        public List<ErrorViewModel> GetRepeatedError(Models.Error err)
        {
            List<ErrorViewModel> repeatedList = null;
            if (err.Type == ErrorType.Nevise || err.Type == ErrorType.Neshane)
                repeatedList = TotalErrors
                                    .Where(x => x.Model.Code == err.Code && !x.Model.IsDismissed)
                                    .ToList();
            else
                repeatedList = TotalErrors
                                    .Where(x => x.Model.BadWord.CleanWord() == err.BadWord.CleanWord()
                                            && x.Model.Code == err.Code
                                            && !x.Model.IsDismissed)
                                    .ToList();
            return repeatedList;
        }
        /// <summary>
        /// Diagnostic summary. It groups errors with the same key GetRepeatedError uses, dismissed
        /// ones included, then counts how many groups have each size. For example, groups A×3, B×3
        /// and C×1 give one line for 2 groups of size 3 and one for 1 group of size 1, largest size
        /// first. The U+200F mark keeps each line right-to-left.
        /// </summary>
        public void AnalyzeTotalErrors()
        {
            var errorGroupCounts = TotalErrors
                        .GroupBy(err =>
                            (err.Model.Type == ErrorType.Nevise || err.Model.Type == ErrorType.Neshane)
                            ? err.Model.Code
                            : $"{err.Model.BadWord.CleanWord()}_{err.Model.Code}")
                        .Select(g => g.Count())          // تعداد دفعاتی که این خطا تکرار شده
                        .GroupBy(count => count)        // گروه‌بندی بر اساس همان تعداد
                        .Select(g => new { RepeatCount = g.Key, ItemCount = g.Count() })   // نگاشت به شیء ناشناس
                        .OrderByDescending(x => x.RepeatCount);

            var sb = new StringBuilder();
            sb.AppendLine($"تعداد کل خطاها: {TotalErrors.Count}");
            sb.AppendLine();

            foreach (var item in errorGroupCounts)
            {
                sb.AppendLine($"\u200F {item.ItemCount} خطا با {item.RepeatCount} تکرار");
            }


            MessageBox.Show(sb.ToString(), "نتیجه بررسی خطاها");
        }
        /// <summary>
        /// Applies a correction and returns how many replacements it made. First it saves the next
        /// five visible errors so focus can move on afterwards. Correct-all applies the chosen
        /// Replace to every non-dismissed repeat and groups the edits into one undo record. Single
        /// mode corrects errInit only. When nothing is selected afterwards, the first saved next
        /// error still in the list is expanded and the caret is moved to its saved offsets.
        /// </summary>
        public int CorrectError(ErrorViewModel errInit, bool bAll, bool bExpand = true, string curText = null, List<int> paragsStart = null)
        {
            int replaceCount = 0;
            List<FavoriteLogModel> batchLogs = [];
            try
            {
                // Correction type used in the logs: ALL for bulk, CLK for a click, PRE during
                // pre-processing. GetMainCorrectnessType turns ALL and CLK into USRALL and USR
                // when the error's state name contains User.
                var name = bAll ? CorrectnessType.All : (!IsInPreProcess ? CorrectnessType.Clk : CorrectnessType.Pre);
                string curCorrectnessType = GetMainCorrectnessType(errInit.State.ToString(), name);
                fiveNextErrors?.Clear();
                if (bExpand)
                    fiveNextErrors = GetFiveNextErrors(errInit);
                if (bAll)
                {
                    BelvenixAddin.RibbonCount[enumRibbonCountNames.correctAll]++;
                    ur.StartCustomRecord();
                    DateTime start = DateTime.Now;
                    var tempErrList = new List<ErrorViewModel>();
                    // For PUC49 and PUC50 the list stays empty, so correct-all replaces nothing
                    // for them. Other repeats are sorted by descending Start, so editing later
                    // text first leaves the offsets of the repeats still waiting unchanged.
                    if (errInit.Model.Code != "PUC49" && errInit.Model.Code != "PUC50") // چک دیکشنری دو کلمه متصل یا جدا
                        tempErrList = GetRepeatedError(errInit.Model).OrderByDescending(x => x.Model.Start).ToList();
                    if (tempErrList != null)
                    {
                        ManualCountUpdate = true;
                        try
                        {
                            IsInCorrectAll = true;

                            for (int i = 0; i < tempErrList.Count; i++)
                            {
                                // After a 2-second budget the progress dialog takes over with the
                                // total and the number already processed. For example, 500 repeats
                                // with 120 done at 2 seconds call ShowProgress(errInit, 500, 120).
                                var elaps = DateTime.Now - start;
                                if (elaps.TotalMilliseconds > 2000)
                                {
                                    ShowProgress(errInit, tempErrList.Count, i);
                                    break;
                                }
                                tempErrList[i].Model.Replace = errInit.Model.Replace;
                                if (DoCorrection(tempErrList[i], curCorrectnessType, null, null, batchLogs)) replaceCount++;
                            }
                            IsInCorrectAll = false;
                        }
                        catch
                        {
                            IsInCorrectAll = false;
                        }
                        finally
                        {
                            ManualCountUpdate = false;
                            UpdateCountManually();
                        }
                    }
                    ur.EndCustomRecord();
                    SendCorrectionLog(errInit, errInit.Model.Replace, curCorrectnessType);
                    if (batchLogs.Count > 0)
                    {
                        // The favorite-suggestion entries collected for the batch are sent in one
                        // background call.
                        Task.Run(async () => { UserReaction.LogFavoriteSuggestions(batchLogs); });
                    }
                }
                else
                {
                    // Single corrections pass curText and paragsStart through, so a caller that
                    // already holds the text and paragraph positions spares GetErrorRange from
                    // reading them again.
                    if (DoCorrection(errInit, curCorrectnessType, curText, paragsStart))
                    {
                        replaceCount++;
                        if (curCorrectnessType != CorrectnessType.Pre)
                            SendCorrectionLog(errInit, errInit.Model.Replace, curCorrectnessType);
                    }
                    else bExpand = false;
                }

                // The corrected item has left the list, so SelectedError is null. ManageParagIdxes
                // gets up to one second, whichever finishes first, to update the paragraph table
                // before the caret is placed using the saved offsets, which are already shifted
                // for the replacement.
                if (bExpand && SelectedError == null && fiveNextErrors.Count > 0)
                {
                    foreach (var item in fiveNextErrors)
                    {
                        var tempError = TotalErrors.FirstOrDefault(x => x.Model.ID == item.Item1);
                        if (tempError != null)
                        {
                            try
                            {
                                isInExpandingNextError = true;
                                ExpandSelectedError(tempError);
                                var task1 = ManageParagIdxes();
                                var task2 = Task.Delay(1000);
                                var completedTask = Task.WhenAny(task1, task2).Result; // منتظر اولین تسک تکمیل شدنه                     

                                // A temporary model carries the saved offsets. Set_Caret moves the
                                // caret only if that range still reads BadWord.
                                var tempModel = new Models.Error() { BadWord = tempError.Model.BadWord, Start = item.Item2, End = item.Item3 };
                                Set_Caret(tempModel);

                                isInExpandingNextError = false;
                            }
                            catch
                            {
                                isInExpandingNextError = false;
                            }

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CorrectError", ex, "", "", false);
            }
            return replaceCount;
        }
        /// <summary>
        /// Replaces one error's text in Word and removes it from the list, returning true on
        /// success. The suggestion log entry is built before the text check, so an attempt is
        /// logged even when nothing is replaced. The write goes ahead only if the range still
        /// equals BadWord, which leaves text edited since detection alone. A failed write is
        /// retried per field segment. If that also fails, the error is marked not editable and,
        /// outside pre-processing, a message is shown.
        /// </summary>
        public bool DoCorrection(ErrorViewModel error, string correctnessType, string curText = null, List<int> paragsStart = null, List<FavoriteLogModel> logCollection = null)
        {
            bool bReturn = false;
            string replasement = error.Model.Replace;
            try
            {
                using (Range tempRange = GetErrorRange(error.Model, curText, paragsStart))
                {
                    FavoriteLogModel logEntry = new FavoriteLogModel
                    {
                        Word = error.Model.Word,
                        Replace = error.Model.Replace,
                        PrevWords = ProjectUtils.GetPrevThreeWords(Prev_doc, error.Model.Start),
                        NextWords = ProjectUtils.GetNextThreeWords(Prev_doc, error.Model.End),
                        Code = error.Model.Code,
                        CorrectnessType = correctnessType
                    };
                    if (logCollection != null)
                    {
                        logCollection.Add(logEntry);
                    }
                    else
                    {
                        Task.Run(() => UserReaction.LogFavoriteSuggestion(
                        logEntry.Word,
                        logEntry.Replace,
                        logEntry.PrevWords,
                        logEntry.NextWords,
                        logEntry.Code,
                        logEntry.CorrectnessType
                        ));
                    }


                    // The comparison uses the normalized range text, the same form used everywhere
                    // else BadWord is checked.
                    if (GetNormalizeRangeText(tempRange) == error.Model.BadWord) // چک گرفتن که متن در لحظه ارسال به سمت ورد  تغییر نکرده باشد
                    {

                        using (Range editableRange = GetEditableRange(tempRange))
                        {
                            if (error.Model.Type == ErrorType.NUM)
                            {
                                replasement = error.Model.CorrectPhrase;
                                // NUM errors use CorrectPhrase. When the range's language ID is
                                // not 1065, the text is first overwritten with a right-to-left
                                // mark (U+200F) and then with the phrase. If no custom undo record
                                // is open, one is started here and closed in finally, so both
                                // writes undo together.
                                if ((int)editableRange.LanguageID != 1065)
                                {
                                    if (!ur.IsRecordingCustomRecord)
                                    {
                                        ur.StartCustomRecord("Temporary Disable");
                                        bReturn = true;
                                    }
                                    editableRange.Text = "\u200F";
                                }
                            }
                            try
                            {
                                editableRange.Text = replasement;
                            }
                            catch (System.Exception)
                            {
                                // Setting Text on the whole range threw, so the range is rewritten
                                // segment by segment around fields.
                                var state = RetryToReplaceNotEditableRange(editableRange, replasement);
                                if (!state)
                                {
                                    error.IsEditable = false;
                                    if (!IsInPreProcess)
                                    {
                                        var msgBox = new CustomMessageBox("این خطا قابل اصلاح توسط پاکنویس نیست و باید به صورت دستی اصلاح شود.", "", true);
                                        ShowCustomDialog(msgBox);
                                    }
                                    return false;
                                }
                            }
                        }
                        // Removed on the UI thread. The collection handler then recounts unless
                        // ManualCountUpdate is set.
                        Dispatcher.Invoke(() => { TotalErrors.Remove(error); });
                        // The saved next-error offsets shift by the length change. For example, a
                        // 5-character BadWord replaced by 3 characters moves later entries back by
                        // 2.
                        CorrectFiveNextErrors(error, replasement.Length);
                        return true;
                    }
                }

                return false;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:DoCorrection", ex, "", "", false);
                return false;
            }
            finally
            {
                if (bReturn)
                    ur.EndCustomRecord();
            }
        }

        /// <summary>
        /// Keeps fiveNextErrors valid after a replacement. Entries lying wholly inside the
        /// corrected span are dropped, and entries starting after it shift by replacementLength
        /// minus BadWord's length. The tuples are value copies, so each changed one is written back
        /// into the list.
        /// </summary>
        private void CorrectFiveNextErrors(ErrorViewModel error, int replacementLength)
        {
            int debugLevel = 0;
            try
            {
                int index = 0;
                while (index < fiveNextErrors.Count)
                {
                    debugLevel++;
                    var tempError = fiveNextErrors[index];
                    debugLevel++;
                    if (tempError.Item2 >= error.Model.Start && tempError.Item3 <= error.Model.End)
                    {
                        // Remove shifts later entries down one slot. index-- cancels the index++
                        // below, so the entry that moved into this slot is checked next.
                        fiveNextErrors.Remove(tempError);
                        index--;
                    }
                    else
                    {
                        debugLevel++;
                        if (tempError.Item2 > error.Model.End)
                        {
                            tempError.Item2 = tempError.Item2 + replacementLength - error.Model.BadWord.Length;
                            tempError.Item3 = tempError.Item3 + replacementLength - error.Model.BadWord.Length;
                            fiveNextErrors[index] = tempError;
                        }
                    }
                    index++;
                }
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CorrectFiveNextErrors", ex, "", $"debugLevel={debugLevel}", false);
            }
        }
        /// <summary>
        /// Opens ModalCorrection owned by the Word window and sized to it, passing the total and
        /// how many are already replaced. ShowDialog blocks until the dialog closes. The
        /// CorrectionCancel event reports the remaining count back to OnCancelCorrection.
        /// </summary>
        private void ShowProgress(ErrorViewModel errInit, int totalreplaceCount, int replacedCount)
        {
            try
            {
                ModalCorrection dlg = new ModalCorrection(uniquePanelId, totalreplaceCount, replacedCount, errInit);

                dlg.CorrectionCancel += OnCancelCorrection;

                var wih = new System.Windows.Interop.WindowInteropHelper(dlg);

                var hwnd = ProjectUtils.GetActiveWindowHwnd(curDoc.ActiveWindow);

                wih.Owner = hwnd;
                if (curDoc.ActiveWindow != null)
                {
                    if (NWinApi.GetWindowRect(hwnd, out var rect))
                    {
                        dlg.Width = rect.Right - rect.Left;
                        dlg.Height = rect.Bottom - rect.Top;
                    }
                }
                dlg.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:ShowProgress", ex, "", "", false);
            }
        }
        /// <summary>
        /// Shows the remaining count on the selected error's repeat counter.
        /// </summary>
        private void OnCancelCorrection(int remainCorrection)
        {
            if (SelectedError != null)
                SelectedError.RepeatedError = remainCorrection;
        }
        /// <summary>
        /// Detaches each item's handler before Clear, because the Reset notification that Clear
        /// raises carries no OldItems for TotalError_CollectionChanged to detach.
        /// </summary>
        private void ClearTotalErrors()
        {
            foreach (var error in TotalErrors)
            {
                try
                {
                    error.PropertyChanged -= TotalError_PropertyChanged;
                }
                catch
                {

                }
            }
            TotalErrors.Clear();
        }

        /// <summary>
        /// Returns the paragraph table to the state of an empty document: one paragraph at 0 and no
        /// processed text. The next ManageParagIdxes run then rebuilds the table from a single
        /// insertion of the whole text.
        /// </summary>
        private void ResetParagsIdxs()
        {
            prevProcessedParagText = "";
            startParagsIndex.Clear();
            startParagsIndex.Add(0);
        }
        /// <summary>
        /// Saves the dismissed errors and the text their offsets refer to into DismissedErrors and
        /// oldPrevDoc before wiping the list, then resets paragraph tracking and the error list.
        /// </summary>
        public void ResetTotalError()
        {
            ResetRequested = true;
            DismissedErrors = TotalErrors.Where(x => x.Model.IsDismissed)?.ToList() ?? [];
            oldPrevDoc = Prev_doc;
            ResetParagsIdxs();
            ResetAll();
        }
        /// <summary>
        /// Prev_doc is emptied along with the list, so no offsets are assumed to match any text
        /// until detection runs again.
        /// </summary>
        public void ResetAll()
        {
            ClearTotalErrors();
            Prev_doc = "";
            SetPaneState(PaneState.ProcessingStart);
        }
        /// <summary>
        /// Computes IsVisible, stores it on the error and returns it. The error is hidden if its
        /// type is not enabled. A visible error then gets one code rule: dismissed errors hide
        /// unless ShowDismissed is on; sc11 follows the inverse of TakHarfSetting; sc3_1, sc3_2 and
        /// sc16 keep only the suggestions allowed by HamzeSetting and hide when none remain; codes
        /// containing msv_6 or msv_7 follow EngMSVBSetting; and the listed crv codes are hidden.
        /// Codes are compared in lower case.
        /// </summary>
        public bool SetErrorVisibility(Models.Error error)
        {
            try
            {
                // چک مجاز بودن
                var tempErrTypes = SingletonGlobal.DicsTaskPane[uniquePanelId].ErrTypes;
                error.IsVisible = tempErrTypes.Exists((e) => e.Item1 == error.Type);
                if (error.IsVisible)
                {
                    if (error.IsDismissed && !ShowDismissed)
                    {
                        error.IsVisible = false;
                    }
                    else if (error.Code.ToLower() == "sc11")
                    {
                        bool nextState = !Properties.Settings.Default.TakHarfSetting;
                        if (error.IsVisible != nextState)
                            error.IsVisible = nextState;
                    }
                    else if (error.Code.ToLower() == "sc3_2" || error.Code.ToLower() == "sc3_1" || error.Code.ToLower() == "sc16")
                    {
                        // With HamzeSetting true, sc3_1 suggestions show and sc3_2 and sc16
                        // suggestions hide. With it false, the reverse. FirstSuggestion becomes
                        // the first suggestion still shown, or null.
                        for (int i = 0; i < error.Suggestions.Count; i++)
                        {
                            if (error.Suggestions[i].Code.ToLower() == "sc3_1")
                            {
                                error.Suggestions[i].IsVisible = Properties.Settings.Default.HamzeSetting;
                            }
                            else if (error.Suggestions[i].Code.ToLower() == "sc3_2" || error.Suggestions[i].Code.ToLower() == "sc16")
                            {
                                error.Suggestions[i].IsVisible = !Properties.Settings.Default.HamzeSetting;
                            }
                        }
                        error.FirstSuggestion = error.Suggestions.Count > 0 ? error.Suggestions.FirstOrDefault(x => x.IsVisible) : null;

                        // To Make Sure  error which just the suggestions are disable should disappears as well.
                        var tempVisible = error.Suggestions.Any(x => x.IsVisible);
                        if (tempVisible != error.IsVisible)
                            error.IsVisible = tempVisible;
                    }
                    else if (error.Code.ToLower().Contains("msv_6") || error.Code.ToLower().Contains("msv_7"))
                    {
                        bool nextState = Properties.Settings.Default.EngMSVBSetting;
                        if (nextState != error.IsVisible)
                            error.IsVisible = nextState;
                    }
                    else if (error.Code.ToLower() == "crv2" || error.Code.ToLower() == "crv1_3" || error.Code.ToLower() == "crv1_2" || error.Code.ToLower() == "crv1_5" || error.Code.ToLower() == "crv1_6")
                    {
                        bool nextState = false;
                        if (nextState != error.IsVisible)
                            error.IsVisible = nextState;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:SetErrorVisibility", ex, "", "", false);
            }
            return error.IsVisible;
        }

        /// <summary>
        /// A state whose name contains User turns ALL into USRALL and CLK into USR. PRE and all
        /// other types pass through unchanged.
        /// </summary>
        public string GetMainCorrectnessType(string errState, string correctType)
        {
            if (correctType != CorrectnessType.Pre && errState.Contains("User"))
            {
                if (correctType == CorrectnessType.All) return CorrectnessType.UserAll;
                else return CorrectnessType.User;
            }
            return correctType;
        }
        #region ParagIdx
        /// <summary>
        /// Drops the cached paragraph cursor for the normal or highlight path and stores a new text
        /// snapshot, read from the document when none is passed. The next multi-range GetErrorRange
        /// then starts from a newly fetched paragraph. If reading the text fails, the snapshot
        /// becomes null.
        /// </summary>
        public void ResetPrevParag(bool isHilight = false, string curDocTextInit = null)
        {
            string curDocText = null;
            try
            {
                if (curDocTextInit == null)
                {
                    using (Range tempRange = curDoc.Content)
                    {
                        curDocText = tempRange.Text;
                    }
                }
                else
                {
                    curDocText = curDocTextInit;
                }
            }
            catch
            {

            }

            if (isHilight)
            {
                DisposeRange(prevHilightParagProp.Item1);
                prevHilightParagProp = (null, -1, curDocText);
            }
            else
            {
                DisposeRange(prevParagProp.Item1);
                prevParagProp = (null, -1, curDocText);
            }
        }

        /// <summary>
        /// Disposes a COM range, ignoring null and any failure.
        /// </summary>
        private void DisposeRange(Range range)
        {
            try
            {
                if (range == null)
                    return;
                range.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Every comparison with BadWord in this panel uses this normalized text rather than the
        /// raw range text.
        /// </summary>
        private string GetNormalizeRangeText(Range range)
        {
            return ProjectUtils.Normalize(range?.Text);
        }
        /// <summary>
        /// True when the first lastErrorStart characters are the same in the cursor's snapshot, in
        /// prevDoc and in prevProcessedParagText, so error offsets up to that point line up with
        /// the paragraph table. Each CompareOrdinal looks at no more than that many characters.
        /// </summary>
        public bool IsErrorIndexSync(int lastErrorStart, string prevDoc)
        {
            if (string.CompareOrdinal(prevParagProp.Item3, 0, prevDoc, 0, lastErrorStart) == 0
                 && string.CompareOrdinal(prevParagProp.Item3, 0, prevProcessedParagText, 0, lastErrorStart) == 0)
                 return true;
            else
                return false;
        }
        /// <summary>
        /// Returns a reference to the tuple field, so GetErrorRange changes the cursor in place and
        /// not a copy of it.
        /// </summary>
        private ref (Range tempRange, int tempParagIdxStart, string contentText) GetTarget(bool isHilight)
        {
            if (isHilight) return ref prevHilightParagProp;
            else return ref prevParagProp;
        }
        /// <summary>
        /// Maps an error's text offset to a live Word range that the caller must dispose. It
        /// chooses the text to work from, re-maps the offset through a diff when needed, finds the
        /// paragraph holding the offset in startParagsIndex, gets that paragraph's Word start, and
        /// places the range at that start plus the offset within the paragraph, for BadWord's
        /// length. On an exception it logs and returns the duplicate in whatever state it reached.
        /// </summary>
        private Range GetErrorRange(Models.Error err, string curText = null, List<int> paragsStart = null, bool isMultipleRange = false, bool isHilight = false)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            ref (Range tempRange, int tempParagIdxStart, string contentText) temp = ref GetTarget(isHilight);
            var resultRange = contentRange.Duplicate;
            try
            {
                string currentDocText;
                // The text comes from curText when given, else from the cursor's snapshot for
                // multi-range lookups, else from the document.
                if (curText != null)
                {
                    currentDocText = curText;
                }
                else if (isMultipleRange && temp.contentText != null)
                {
                    currentDocText = temp.contentText;
                }
                else
                {
                    using (Range curDocRange = curDoc.Content)
                    {
                        currentDocText = curDocRange.Text;
                    }
                }

                int textIndexStart = err.Start;
                // Highlight, next-error and multi-range lookups use err.Start as it is, with no
                // diff.
                if (!isHilight && !isInExpandingNextError && !isMultipleRange)
                {
                    // check sync index & error text
                    if (!IsInPreProcess && string.CompareOrdinal(currentDocText, 0, Prev_doc, 0, err.Start) != 0)
                    {
                        // Prev_doc is the text the offsets were detected against. When its prefix
                        // up to err.Start differs from the live text, diff_xIndex carries the old
                        // offset over. For example, error 4 in "abc def" becomes 6 after "xx" is
                        // typed at the front.
                        diff_match_patch compareText = new diff_match_patch();
                        List<Diff> diffs = compareText.diff_main(Prev_doc, currentDocText);
                        textIndexStart = compareText.diff_xIndex(diffs, err.Start);
                    }
                }
                // Index of the last paragraph start that does not exceed the offset, that is, the
                // paragraph holding it.
                var paragIndex = GetFirstParagIndexOfChanges(textIndexStart);

                int paragIndexStart = 0;
                // paragsStart gives each paragraph's Word start position directly, indexed like
                // startParagsIndex.
                if (paragsStart != null)
                {
                    paragIndexStart = paragsStart[paragIndex];
                }
                else
                {
                    if (isMultipleRange)
                    {
                        // The first multi-range lookup fetches paragraph paragIndex + 1
                        // (Paragraphs is one-based) and keeps it, disposing the objects kept
                        // before.
                        if (temp.tempRange == null)
                        {
                            if (isHilight)
                            {
                                try
                                {
                                    oldHilightTempParag?.Dispose();
                                    oldHilightTempParags?.Dispose();
                                }
                                catch
                                {

                                }
                                oldHilightTempParags = curDoc.Paragraphs;
                                oldHilightTempParag = oldHilightTempParags[paragIndex + 1];
                                temp.tempRange = oldHilightTempParag.Range;

                            }
                            else
                            {
                                try
                                {
                                    oldTempParag?.Dispose();
                                    oldTempParags?.Dispose();
                                }
                                catch
                                {

                                }
                                oldTempParags = curDoc.Paragraphs;
                                oldTempParag = oldTempParags[paragIndex + 1];
                                temp.tempRange = oldTempParag.Range;
                            }
                        }
                        else
                        {
                            // Later lookups move the kept range by the difference in paragraph
                            // index instead of indexing Paragraphs again. For example, a cursor on
                            // paragraph 3 and an error in paragraph 7 move it by 4. Ascending
                            // requests keep each move short.
                            if (paragIndex != temp.tempParagIdxStart)
                                temp.tempRange.Move(WdUnits.wdParagraph, paragIndex - temp.tempParagIdxStart);
                        }
                        paragIndexStart = temp.tempRange.Start;
                        temp.tempParagIdxStart = paragIndex;
                    }
                    else
                    {
                        // Single lookups fetch and release the paragraph each time.
                        using (var tempParags = curDoc.Paragraphs)
                        {
                            using (var tempParag = tempParags[paragIndex + 1])
                            {
                                using (var parag = tempParag.Range)
                                {
                                    paragIndexStart = parag.Start;
                                }
                            }
                        }
                    }
                }
                // Offset inside the paragraph is the text offset minus the paragraph's text start,
                // added to the paragraph's Word start. Word positions can run ahead of Range.Text
                // offsets, so anchoring at each paragraph keeps any drift within that paragraph.
                // For example, text offset 120 in a paragraph whose text starts at 100 and Word
                // start is 104 gives 124 to 124 + length.
                var localIndexStart = textIndexStart - startParagsIndex[paragIndex];
                resultRange.SetRange(paragIndexStart + localIndexStart, paragIndexStart + localIndexStart + err.BadWord.Length);

                // Fallback: walk from the paragraph start by localIndexStart text characters, take
                // BadWord.Length positions from there, and if that still does not match, grow by
                // BadWord.Length text characters instead.
                if (GetNormalizeRangeText(resultRange) != err.BadWord)// This may happen for ی & ک
                {
                    resultRange.SetRange(paragIndexStart, paragIndexStart);
                    // Firstly find the parag and then try to select needed range it may be dirty
                    ExpandRangeToMatchTextLength(resultRange, localIndexStart);

                    // Collapses to the end of the walked prefix, where the error should begin.
                    resultRange.Start = resultRange.End;
                    resultRange.End = resultRange.Start + err.BadWord.Length;
                    if (GetNormalizeRangeText(resultRange) != err.BadWord)// This may STILL happen for ی & ک
                    {
                        resultRange.End = resultRange.Start;
                        ExpandRangeToMatchTextLength(resultRange, err.BadWord.Length);
                    }
                }
                return resultRange;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:GetErrorRange", ex, "", 
                    $"badWord:{err.BadWord},Start:{err.Start},Ishilight:{isHilight},IsMultiRange:{isMultipleRange}", false);
                return resultRange;
            }
        }
        /// <summary>
        /// Grows the range end until its text length reaches targetLength. A MoveEnd by n
        /// characters can change the text length by a different amount, so it retries with the
        /// remaining difference, which is negative after an overshoot. It stops when the lengths
        /// match, when MoveEnd moves nothing, or after 20 retries. For example, a target of 10
        /// after a first move giving 8 asks for 2 more.
        /// </summary>
        private void ExpandRangeToMatchTextLength(Range range, int targetLength)
        {
            if (targetLength <= 0)
                return;
            var moveRes = range.MoveEnd(WdUnits.wdCharacter, targetLength);
            int currentLength = range.Text?.Length ?? 0;
            int debugLevel = 0;
            while (currentLength != targetLength && moveRes != 0 && debugLevel < 20)
            {
                var remaining = targetLength - currentLength;
                moveRes = range.MoveEnd(WdUnits.wdCharacter, remaining);
                var tempLength = range.Text?.Length ?? 0;
                currentLength = tempLength;
                debugLevel++;
            }
        }
        #endregion
        #region Hilight --NHilight--
        /// <summary>
        /// -1 is passed when nothing is selected.
        /// </summary>
        private void ChangeSelectedHilight(int nId)
        {
            ocHilightWin?.SetInfoSelected(nId);
        }
        /// <summary>
        /// Callback from the highlight overlay. It cancels any run in progress, finds the visible
        /// errors' ranges, turns them into screen rectangles, and hands them to the overlay only if
        /// it was not cancelled meanwhile. It is skipped during pre-processing. The ranges from the
        /// first step are disposed in finally whether or not the run finished, and every exception,
        /// cancellation included, ends the run without output.
        /// </summary>
        private async void UpdateHilightAsync()
        {
            if (IsInPreProcess) return;
            List<NHilightInfo> ocHilightInfos = [];
            List<LightErrorInfo> visibleErrorRangeList = [];
            try
            {
                Stopwatch watch = Stopwatch.StartNew();

                // Cancelling the previous source lets a newer redraw request take over from one
                // still in progress.
                cancellationHilightTokenSource.Cancel();
                cancellationHilightTokenSource = new CancellationTokenSource();
                var token = cancellationHilightTokenSource.Token;
                visibleErrorRangeList = await Task.Run(() => GetVisibleErrorsAsync(token), token);
                var elaps = watch.ElapsedMilliseconds;
                token.ThrowIfCancellationRequested();
                ocHilightInfos = await Task.Run(() => FillErrorPositionsAsync(visibleErrorRangeList, token), token);
                var elaps2 = watch.ElapsedMilliseconds;
                token.ThrowIfCancellationRequested();

                ocHilightWin?.SetInfos(ocHilightInfos);
            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (visibleErrorRangeList != null)
                {
                    foreach (var item in visibleErrorRangeList)
                        item.Dispose();
                    visibleErrorRangeList.Clear();
                    visibleErrorRangeList = null;
                }
            }
        }
        /// <summary>
        /// Reads the visible text span on the UI thread, binary-searches TotalErrors for errors
        /// starting inside it, resets the highlight cursor, and builds a range for each visible one
        /// through multi-range GetErrorRange. COM work is sent through Dispatcher.InvokeAsync at
        /// Input priority. Cancellation or any other exception returns what was collected so far.
        /// </summary>
        private async Task<List<LightErrorInfo>> GetVisibleErrorsAsync(CancellationToken cancellationToken)
        {
            var visibleErrorRangeList = new List<LightErrorInfo>();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                (int startTextIndex, int endTextIndex) visibleTextIndex = (0, 0);
                await Dispatcher.InvokeAsync(() =>
                {
                    visibleTextIndex = GetVisibleTextIndex();
                }, System.Windows.Threading.DispatcherPriority.Input);
                cancellationToken.ThrowIfCancellationRequested();

                (int startOfErrIndex, int endOfErrIndex) = GetVisibleErrosIndex(visibleTextIndex.startTextIndex, visibleTextIndex.endTextIndex);
                cancellationToken.ThrowIfCancellationRequested();
                int start = startOfErrIndex;
                // start is -1 when no error begins inside the visible span.
                if (start >= 0)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                        // The highlight cursor is reset before the walk, so the first lookup
                        // fetches a fresh paragraph and later ones move forward from it.
                        ResetPrevParag(true);
                    }, System.Windows.Threading.DispatcherPriority.Input);
                    while (start <= endOfErrIndex)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var tempError = TotalErrors[start];
                        // Hidden errors inside the span are passed over and get no range.
                        if (tempError.Model.IsVisible)
                        {
                            await Dispatcher.InvokeAsync(async () =>
                            {
                                Range errorProp = GetErrorRange(tempError.Model, isMultipleRange: true, isHilight: true);
                                visibleErrorRangeList.Add(new LightErrorInfo(tempError.Model.ID, errorProp, tempError.Model.ErrorHilightType, tempError.FlagErrorExpand));
                                await Task.Delay(1);
                            });
                        }
                        start++;
                    }
                }
            }
            catch (Exception)
            {
            }

            return visibleErrorRangeList;
        }
        /// <summary>
        /// Lower-bound search returning the first error whose Start is at least textIndex, or -1
        /// when every Start is smaller. For starts [5, 12, 20], 12 gives 1, 13 gives 2 and 21 gives
        /// -1.
        /// </summary>
        private int FindClosestGreaterOrEqualIndex(int textIndex)
        {
            int left = 0;
            int right = TotalErrors.Count - 1;
            int result = -1;

            while (left <= right)
            {
                int mid = left + (right - left) / 2;
                if (TotalErrors[mid].Model.Start >= textIndex)
                {
                    result = mid; // این ایندکس ممکنه همون باشه
                    right = mid - 1; // دنبال عنصر قبلی‌تر بگرد
                }
                else
                {
                    left = mid + 1;
                }
            }

            return result; // -1 اگر همه Start ها از textIndex کوچکتر باشند
        }
        /// <summary>
        /// Index range of errors whose Start lies in [startTextIndex, endTextIndex). For starts [5,
        /// 12, 20, 31] and the span 10 to 25, start is 1 and end is 3 − 1 = 2. When no error starts
        /// at or after the end, the range runs to the last error. An empty range gives (-1, -1).
        /// </summary>
        private (int, int) GetVisibleErrosIndex(int startTextIndex, int endTextIndex)
        {
            int start = FindClosestGreaterOrEqualIndex(startTextIndex);
            int end = FindClosestGreaterOrEqualIndex(endTextIndex);

            // اگر پیدا نشد → آخرین عنصر
            end = end == -1 ? TotalErrors.Count - 1 : end - 1;

            // بررسی اینکه بازه معتبره
            if (start > end)
            {
                start = -1;
                end = -1;
            }
            return (start, end);
        }
        /// <summary>
        /// Estimates the text offsets of the first and last characters on screen by probing
        /// RangeFromPoint across the overlay's text area, scaled by ProjectUtils.GScale. The start
        /// and end searches each find a main-text range, then walk word by word until a word's line
        /// top changes. The end also walks forward by paragraph while paragraphs stay above the
        /// bottom edge. The document end is used when no end is found, and any exception gives (0,
        /// 0).
        /// </summary>
        private (int, int) GetVisibleTextIndex()
        {
            int startTextIndex = 0;
            int endTextIndex = 0;
            Range tempStart = null;
            Range maybeS = null;
            Range prevEnd = null;
            Range leftRange = null;
            Range rightRange = null;
            Range result = null;
            try
            {
                var visibleRange = ocHilightWin.TextAreaBound;
                visibleRange.Scale(ProjectUtils.GScale(), ProjectUtils.GScale());
                int top = (int)visibleRange.Top, bottom = (int)visibleRange.Bottom;
                int leftStart = (int)(visibleRange.Left + visibleRange.Width), rightStart = (int)visibleRange.Left;
                int xPoint = rightStart;
                using (var activeWindow = _wordApplication.ActiveWindow)
                {
                    // Probes rows from the top, stepping 300 across and 30 down, until a point
                    // lands in main text. It keeps the smaller Start of the probes at the row's
                    // two horizontal edges, so the earlier text in the row wins whichever way the
                    // line runs.
                    while ((result == null || result.StoryType != WdStoryType.wdMainTextStory) && top < bottom)
                    {
                        if (result != null)
                            DisposeRange(result);
                        result = (activeWindow.RangeFromPoint(xPoint, top) as Range);
                        if (result.StoryType == WdStoryType.wdMainTextStory)
                        {
                            rightRange = (activeWindow.RangeFromPoint(leftStart, top) as Range);
                            if (WdStoryType.wdMainTextStory == rightRange.StoryType && result.Start > rightRange.Start)
                            {
                                DisposeRange(result);
                                result = rightRange.Duplicate;
                            }
                        }

                        xPoint += 300;
                        if (xPoint > leftStart)
                        {
                            xPoint = 0;
                            top += 30;
                        }
                    }
                    if (result != null && result.StoryType == WdStoryType.wdMainTextStory)
                    {
                        tempStart = result.Duplicate;
                        int t = -1;
                        int tempStartState;
                        // Steps back one word at a time while each new word has the same top as
                        // the one before it. The walk stops at the first word whose top differs,
                        // or at the document start, and that word becomes the start.
                        do
                        {
                            tempStartState = t;
                            maybeS = tempStart.Duplicate;
                            tempStart = tempStart.Previous(WdUnits.wdWord);
                            if (tempStart != null)
                            {
                                try
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        activeWindow.GetPoint(out _, out t, out _, out _, tempStart);
                                    });
                                }
                                catch (Exception)
                                {
                                    break;
                                }
                            }
                        }
                        while (tempStart != null && (tempStartState == -1 || tempStartState == t) && maybeS.Start != tempStart.Start);
                        result = tempStart ?? maybeS;
                        // Collapsed to its start, so GetTextIndexByRange measures the characters
                        // before it.
                        result.End = result.Start;
                        startTextIndex = GetTextIndexByRange(result);
                    }

                    Range maybeE = null;
                    int bottomXPoint = leftStart;
                    // Mirror of the top search, probing rows from the bottom upward until a point
                    // lands in main text and keeping the larger Start of the two edge probes.
                    while ((maybeE == null || maybeE.StoryType != WdStoryType.wdMainTextStory) && bottom > visibleRange.Top)
                    {
                        if (maybeE != null)
                            DisposeRange(maybeE);
                        maybeE = (activeWindow.RangeFromPoint(bottomXPoint, bottom) as Range);
                        if (maybeE.StoryType == WdStoryType.wdMainTextStory)
                        {
                            leftRange = (activeWindow.RangeFromPoint(rightStart, bottom) as Range);
                            if (WdStoryType.wdMainTextStory == leftRange.StoryType && maybeE.Start < leftRange.Start)
                            {
                                DisposeRange(maybeE);
                                maybeE = leftRange.Duplicate;
                            }
                        }
                        bottomXPoint -= 300;
                        if (bottomXPoint < 0)
                        {
                            bottomXPoint = leftStart;
                            bottom -= 30;
                        }
                    }
                    if (maybeE != null && maybeE.StoryType == WdStoryType.wdMainTextStory)
                    {
                        Range tempEnd = maybeE.Duplicate;
                        int t = -1;
                        int tempEndState;
                        do
                        {
                            tempEndState = t;
                            prevEnd = tempEnd.Duplicate;
                            tempEnd = tempEnd.Next(WdUnits.wdWord);
                            if (tempEnd != null)
                            {
                                try
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        activeWindow.GetPoint(out _, out t, out _, out _, tempEnd);
                                    });
                                }
                                catch (Exception)
                                {
                                    break;
                                }
                            }
                        }
                        while (tempEnd != null && (tempEndState == -1 || tempEndState == t) && prevEnd.End != tempEnd.End);

                        // The end-side word walk also stops at the first word whose top changes.
                        // Paragraphs are then followed forward while their top stays above the
                        // bottom edge.
                        maybeE = tempEnd ?? prevEnd;
                        try
                        {
                            tempEnd = maybeE.Duplicate;
                            do
                            {
                                prevEnd = tempEnd.Duplicate;
                                tempEnd = tempEnd.Next(WdUnits.wdParagraph);
                                int point = 0, hei = 0, top_temp = 0, wid = 0;
                                try
                                {
                                    activeWindow.GetPoint(out point, out top_temp, out wid, out hei, tempEnd);
                                }
                                catch (Exception)
                                {
                                }

                                // A top of 0, from a failed GetPoint or a paragraph not on screen,
                                // or a top past the bottom edge ends the paragraph walk.
                                if (top_temp == 0 || top_temp > bottom) break;
                            }
                            while (tempEnd != null && tempEnd.StoryType == WdStoryType.wdMainTextStory && prevEnd.End != tempEnd.End);
                            if (prevEnd != null && prevEnd.StoryType == WdStoryType.wdMainTextStory && prevEnd.End > maybeE.End)
                                maybeE = prevEnd;
                        }
                        catch
                        {

                        }
                        // When a start range exists, it is stretched to the end and measured, so
                        // both offsets come from GetTextIndexByRange.
                        if (result != null && result.StoryType == WdStoryType.wdMainTextStory)
                        {
                            result.End = maybeE.End;
                            endTextIndex = GetTextIndexByRange(result);
                        }
                        else
                        {
                            endTextIndex = GetTextIndexByRange(maybeE);
                        }

                        DisposeRange(maybeE);
                        DisposeRange(tempEnd);
                    }
                    else
                    {
                        // With no main text found at the bottom, the end is the whole document's
                        // end position.
                        using (Range value = curDoc.Content)
                        {
                            endTextIndex = value.End;
                        }
                    }
                }
                DisposeRange(result);
                DisposeRange(tempStart);
                DisposeRange(prevEnd);
                DisposeRange(maybeS);
                DisposeRange(rightRange);
                DisposeRange(leftRange);
                return (startTextIndex, endTextIndex);
            }
            catch (System.Exception)
            {
                return (0, 0);
            }
        }

        /// <summary>
        /// Returns the text offset of range.End as the length of the text from the document start
        /// to End. The passed range is changed: its Start becomes 0.
        /// </summary>
        private int GetTextIndexByRange(Range range)
        {            
            range.Start = 0;
            int endTextIndex = range.Text?.Length ?? 0;
            return endTextIndex;
        }
        /// <summary>
        /// Turns each visible error range into one screen rectangle per line it spans, using
        /// SplitRangeByLineChanges and Window.GetPoint on the UI thread. It returns an empty list
        /// while the server is unreachable or the add-in is off, and also when the range list is
        /// empty. Exceptions end the loop and keep the rectangles already added.
        /// </summary>
        private async Task<List<NHilightInfo>> FillErrorPositionsAsync(List<LightErrorInfo> visibleErrorRangeList, CancellationToken cancellationToken)
        {
            Stopwatch watch = Stopwatch.StartNew();
            var highlightInfoList = new List<NHilightInfo>();
            if (!ContinueServerErrorChecking && !BelvenixAddin.FlagBelvenixOff)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    if (visibleErrorRangeList.Count > 0)
                    {
                        using (NetOffice.WordApi.Window activeWindow = _wordApplication.ActiveWindow)
                        {
                            foreach (var tempErrorInfo in visibleErrorRangeList)
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                await Dispatcher.InvokeAsync(async () =>
                                {
                                    var range = tempErrorInfo.ErrorRange;
                                    // A multi-line error becomes one rectangle per line, so a
                                    // wrapped error is highlighted on each line rather than as one
                                    // box across both.
                                    List<Range> ranges = SplitRangeByLineChanges(tempErrorInfo.ErrorRange, activeWindow);

                                    int rangesCount = ranges.Count;
                                    foreach (var r in ranges)
                                    {
                                        int left = 0;
                                        int top = 0;
                                        int width = 0;
                                        int height = 0;
                                        try
                                        {
                                            activeWindow.GetPoint(out left, out top, out width, out height, r);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        // PRO247: در برخی محیط‌های ویندوزی اندازه‌گیری نادرست (صفر) بازگردانده می‌شود که هیلایت را خراب می‌کند؛ این موارد نادیده گرفته می‌شوند
                                        if (!(top == 0 && height == 0 && left == 0))
                                        {
                                            highlightInfoList.Add(new NHilightInfo(left, top, width, height, tempErrorInfo.ErrorHilightType, tempErrorInfo.Selected, tempErrorInfo.ID, true));
                                        }

                                        // Line pieces are disposed only when the range was split.
                                        // A single piece is the error's own range, which
                                        // UpdateHilightAsync disposes.
                                        if (rangesCount > 1)
                                            DisposeRange(r);
                                    }
                                    await Task.Delay(1);
                                });
                            }

                            var elaps2 = watch.ElapsedMilliseconds;
                        }

                    }
                }
                catch (Exception)
                {
                }
            }

            return highlightInfoList;
        }
        /// <summary>
        /// Splits a range at line wraps by bisection. Any subrange whose two end characters have
        /// different tops is halved until neighbouring positions differ, and a break is recorded
        /// there. For example, "abcdefgh" wrapping after "e" yields split point 5 and pieces [0,5)
        /// and [5,8). Ranges shorter than two characters, or with no change in top, come back as
        /// the single original range.
        /// </summary>
        private List<Range> SplitRangeByLineChanges(Range range, NetOffice.WordApi.Window activeWindow)
        {
            List<Range> lines = [];
            if (range == null || range.Text.Length < 2)
            {
                if (range != null)
                    lines.Add(range);
                return lines;
            }

            var splitPoints = new List<int>();

            // تابع بازگشتی برای یافتن نقاط تغییر خط با تقسیم مجدد بازه
            void FindSplitPointsRecursive(int startPos, int endPos)
            {

                // محاسبه Top برای نقاط مرزی
                int topStart = GetTopOfCharPos(startPos);
                // Left halves are searched first, so split points come out in ascending order,
                // which the slicing loop below relies on.
                int topEnd = GetTopOfCharPos(endPos);

                // اگر هر دو سر مرزی در یک خط باشند، ادامه تقسیم نیاز نیست
                if (topStart == topEnd)
                    return;

                // اگر طول بازه 1 باشد، این نقطه جدا کننده خط است
                if (endPos - startPos == 1)
                {
                    // Neighbouring positions on different lines: the line break falls before
                    // endPos.
                    splitPoints.Add(endPos);
                }
                else
                {
                    int mid = (startPos + endPos) / 2;
                    // تقسیم بازه به دو بخش و جستجوی خطوط در هر طرف
                    FindSplitPointsRecursive(startPos, mid);
                    FindSplitPointsRecursive(mid, endPos);
                }
            }

            // تابع کمکی برای گرفتن Top دقیقاً یک کاراکتر در موقعیت مشخص
            int GetTopOfCharPos(int pos)
            {
                // Top of the single character at the given offset from the range start. A failed
                // GetPoint leaves it 0.
                Range r = range.Duplicate;
                r.Start = range.Start + pos;
                r.End = r.Start + 1;
                int left = 0, top = 0, width = 0, height = 0;
                try
                {
                    Dispatcher.Invoke(() => { activeWindow.GetPoint(out left, out top, out width, out height, r); });
                }
                catch
                {
                }
                return top;
            }

            // شروع تابع بازگشتی از کل متن
            FindSplitPointsRecursive(0, range.Text.Length - 1);

            // No change in top means the whole range sits on one line.
            if (splitPoints.Count == 0)
            {
                lines.Add(range);
                return lines;
            }

            // تقسیم بازه بر اساس نقاط جدا کننده
            int prevPos = 0;
            // Each piece runs from the previous split to the next. The last piece below runs to
            // the original end.
            foreach (int splitPos in splitPoints)
            {
                Range r = range.Duplicate;
                r.Start = range.Start + prevPos;
                r.End = range.Start + splitPos;
                lines.Add(r);
                prevPos = splitPos;
            }
            // افزودن بخش آخر متن
            Range lastRange = range.Duplicate;
            lastRange.Start = range.Start + prevPos;
            lastRange.End = range.End;
            lines.Add(lastRange);

            return lines;
        }
        #endregion

        /// <summary>
        /// Tightens a range whose Word span is longer than its text. It slides a window of the
        /// text's length from the end backward until the window's text equals the original, and
        /// restores the original bounds if none matches. For example, a span of 10 to 17 holding 6
        /// text characters tries 11 to 17, then 10 to 16. The passed range itself is changed and
        /// returned.
        /// </summary>
        private Range GetEditableRange(Range range)
        {
            string intialText = range.Text;
            int rangeLength = intialText.Length;
            try
            {

                if (range.End - range.Start != rangeLength)
                {
                    var lb = range.Start;
                    var ub = range.End;
                    var i = ub;
                    do
                    {
                        range.End = i;
                        range.Start = i - rangeLength;
                        i--;
                    } while (intialText != range.Text && i - rangeLength >= lb);

                    if (intialText != range.Text)
                    {
                        range.Start = lb;
                        range.End = ub;
                    }
                }
                return range;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:GetEditableRange", ex, "", "", false);
                return range;
            }
        }

        /// <summary>
        /// Fallback for when setting Text on the whole range throws. It walks the range character
        /// by character and cuts a segment wherever the number of fields under the character
        /// changes. A segment whose text begins the replacement is kept and that prefix is taken
        /// off the replacement; any other segment is cleared. The last segment receives what is
        /// left. For example, "ab" plain plus "XY" in a field, replaced by "abZ", keeps "ab" and
        /// writes "Z" over "XY".
        /// </summary>
        private bool RetryToReplaceNotEditableRange(Range range, string replacement)
        {
            if (range == null)
                return false;
            string rangeText = range.Text;
            int rangeStart = range.Start;
            int? lastCount = null;
            int rangeEnd = range.End;
            Range tempRange = null;
            try
            {
                using (var tempChars = range.Characters)
                {
                    foreach (Range item in tempChars)
                    {
                        var tempFieldCount = item.Fields.Count;
                        // The first character sets the field count that later characters are
                        // compared with.
                        if (lastCount == null)
                        {
                            lastCount = tempFieldCount;
                        }
                        else if (tempFieldCount != lastCount)
                        {
                            // The segment runs from the last cut to the end of the previous
                            // character.
                            Range sepRange = tempRange.Duplicate;
                            sepRange.Start = rangeStart;
                            sepRange.End = rangeEnd;
                            if (replacement.StartsWith(sepRange.Text))
                                replacement = replacement.Remove(0, sepRange.Text.Length);
                            else
                            {
                                sepRange = GetEditableRange(sepRange);
                                sepRange.Text = "";
                            }
                            rangeStart = item.Start;
                            DisposeRange(sepRange);
                        }
                        lastCount = tempFieldCount;
                        DisposeRange(tempRange);
                        tempRange = item.Duplicate;
                        rangeEnd = item.End;
                    }
                    // The last segment covers the characters since the final cut.
                    tempRange.Start = rangeStart;
                    tempRange.End = rangeEnd;
                    tempRange = GetEditableRange(tempRange);
                    tempRange.Text = replacement;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:RetryToReplaceNotEditableRange", ex, "", "", false);
                return false;
            }
            finally
            {
                DisposeRange(tempRange);
            }
        }
        /// <summary>
        /// Reports the index of the first suggestion whose Replace equals the applied text,
        /// together with the word, replacement, code and correction type. Every suggestion label is
        /// also sent, except for codes containing num.
        /// </summary>
        private void SendCorrectionLog(ErrorViewModel error, string suggestion, string correctnessType)
        {
            var sugIndex = error.Model.Suggestions.IndexOf(error.Model.Suggestions.FirstOrDefault(e1 => e1.Replace == suggestion));
            List<object> Log_SelectedBtn = [];
            Log_SelectedBtn.Add(sugIndex);
            Log_SelectedBtn.Add(error.Model.Word);
            Log_SelectedBtn.Add(suggestion);
            Log_SelectedBtn.Add(error.Model.Code);
            Log_SelectedBtn.Add(correctnessType);
            List<object> Log_detectedSugg = [];
            if (!error.Model.Code.ToLower().Contains("num"))
            {
                for (int i = 0; i < error.Model.Suggestions.Count; i++)
                {
                    Log_detectedSugg.Add(error.Model.Suggestions[i].Label);
                }
            }
            ServiceAddInReporter.Instance.SubmitLog(LogMessageType.UsersSuggestion, Log_SelectedBtn, Log_detectedSugg, false);
        }
        /// <summary>
        /// Starts at the first visible error after errorInit's Start, or at the last visible error,
        /// and takes up to five visible errors as (ID, Start, End). When nothing is visible the
        /// index is -1, and Skip with a negative count skips nothing. Exceptions are logged and
        /// give an empty list.
        /// </summary>
        private List<(int, int, int)> GetFiveNextErrors(ErrorViewModel errorInit)
        {
            int index;
            List<(int, int, int)> result;
            try
            {
                index = GetIndexOfNearestError(errorInit.Model.Start);
                result = [.. TotalErrors.Skip(index).Where(e => e.Model.IsVisible).Take(5).Select(e => (e.Model.ID, e.Model.Start, e.Model.End))];
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:GetFiveNextErrors", ex, "", "", false);
                return [];
            }
            return result;
        }
        /// <summary>
        /// Expands the nearest visible error after the given offset, or the last visible one.
        /// Nothing happens when no error is visible.
        /// </summary>
        private void ExpandNextError(int error_startIndex)
        {
            try
            {
                int nIndex = GetIndexOfNearestError(error_startIndex);
                if (nIndex != -1)
                {
                    Dispatcher.Invoke(() =>
                    {
                        ExpandSelectedError(TotalErrors[nIndex]);
                    });
                }
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:ExpandNextError", ex, "", "", false);
            }
        }
        /// <summary>
        /// Finds the text box and error label by name in the nearest parent Grid's name scope.
        /// Blank input shows the label; otherwise SubmitUserSuggestion runs the correction for the
        /// selected error.
        /// </summary>
        private void BtnUserSuggestion_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not System.Windows.Controls.Button button)
                return;

            // پیدا کردن Grid والد دکمه
            var parentGrid = FindVisualParent<Grid>(button);
            if (parentGrid != null)
            {
                // پیدا کردن TextBox و Label از محتوای Grid با استفاده از نام
                var textBox = parentGrid.FindName("TxB_UserSuggestion") as TextBox;
                var errorLabel = parentGrid.FindName("UserSuggestionErrorLabel") as Label;

                if (textBox != null && errorLabel != null)
                {
                    // بررسی اینکه TextBox خالی است یا خیر
                    if (string.IsNullOrWhiteSpace(textBox.Text))
                    {
                        // نمایش Label خطا
                        errorLabel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // ارسال متن ورودی
                        SubmitUserSuggestion();
                    }
                }
            }
        }


        /// <summary>
        /// Walks up the visual tree and returns the closest ancestor of type T, or null at the
        /// root.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // پدر فعلی را دریافت می‌کنیم
            var parent = VisualTreeHelper.GetParent(child);

            // اگر پدر وجود نداشت، null برمی‌گردانیم
            if (parent == null) return null;

            // اگر پدر از نوع مورد نظر بود، آن را برمی‌گردانیم
            if (parent is T typedParent)
                return typedParent;

            // در غیر این صورت، بازگشتی به والد بعدی می‌رویم
            return FindVisualParent<T>(parent);
        }
        /// <summary>
        /// Corrects the selected error, or all of its repeats when its correct-all flag is set.
        /// </summary>
        private void SubmitUserSuggestion()
        {
            try
            {
                var obj = SelectedError;
                if (obj.FlagCorrectAll) CorrectError(obj, true);
                else CorrectError(obj, false);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:SubmitUserSuggestion", ex, "", "", false);
            }
        }
        /// <summary>
        /// Runs when an error's expander opens. It marks the error expanded and, except for PUC49
        /// and PUC50, fills RepeatedList with its repeats and sets the counters.
        /// CurrentRepeatedIndex is one-based. RepeatedIndex falls back to 0 when the error itself
        /// is not in the list, for example when it is dismissed. The error-detection help opens
        /// while that help setting is false.
        /// </summary>
        private void ListExpander_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((DependencyObject)e.Source).GetParent<ListViewItem>() is ListViewItem item)
                {
                    var LVItem_Error = (ErrorViewModel)item.DataContext;
                    LVItem_Error.FlagErrorExpand = true;
                    if (LVItem_Error.Model.Code != "PUC49" && LVItem_Error.Model.Code != "PUC50")
                    {
                        RepeatedList.Clear();
                        var tempList = GetRepeatedError(LVItem_Error.Model);
                        if (tempList != null)
                        {
                            RepeatedList.AddRange(tempList);
                        }
                        RepeatedIndex = RepeatedList.FindIndex((err) => err.Model.Start == LVItem_Error.Model.Start);
                        if (RepeatedIndex < 0) RepeatedIndex = 0;
                        LVItem_Error.RepeatedError = RepeatedList.Count;
                        LVItem_Error.CurrentRepeatedIndex = RepeatedIndex + 1;
                    }
                    var bShowHelp = Properties.Settings.Default.ShowErrorDetectionHelp;
                    if (!bShowHelp)
                    {
                        ModalHelp helpWindow = new ModalHelp(ShowHelpDlg.ErrorDetection);
                        ShowCustomDialog(helpWindow);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:ListExpander_Expanded", ex, "", "", false);
            }
        }
        /// <summary>
        /// Clears the expanded flag for the collapsed item.
        /// </summary>
        private void ListExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                var expander = (System.Windows.Controls.Expander)sender;
                if (expander.DataContext is ErrorViewModel)
                {
                    ErrorViewModel lv = (ErrorViewModel)expander.DataContext;
                    if (lv != null)
                    {
                        lv.FlagErrorExpand = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:ListExpander_Collapsed", ex, "", "", false);
            }
        }
        /// <summary>
        /// Applies one diff piece at text offset indexStart to startParagsIndex and
        /// prevProcessedParagText. A deletion drops paragraph starts inside it and moves later ones
        /// back. An insertion without break characters moves later starts forward. An insertion
        /// with break characters walks Word's paragraphs to find the new ones. It returns false
        /// after a failure, which stops ManageParagIdxes' loop, and ten identical failures in a row
        /// rebuild the table.
        /// </summary>
        private async Task<bool> SetParagsIndex(int indexStart, string text, string deletedText)
        {
            bool inCatch = false;
            int debugLevel = 0;
            int tempCountDebug = 0;
            string paragTextDebug = "";
            List<Range> rangesToDispose = [];
            try
            {
                int idx = GetFirstParagIndexOfChanges(indexStart);
                if (deletedText.Length > 0)
                {
                    int tempValue = startParagsIndex[idx];
                    // Starts inside the deleted span are dropped, except the start of the
                    // paragraph containing indexStart, and later starts move back. For example,
                    // with starts [0, 10, 25], deleting 3 characters at 8 removes 10 and turns 25
                    // into 22, giving [0, 22].
                    startParagsIndex.RemoveAll(x => x >= indexStart && x <= indexStart + deletedText.Length && x != tempValue);
                    idx = GetFirstParagIndexOfChanges(indexStart);
                    for (int i = idx + 1; i < startParagsIndex.Count; i++)
                    {
                        startParagsIndex[i] -= deletedText.Length;
                    }
                    prevProcessedParagText = prevProcessedParagText.Remove(indexStart, deletedText.Length);
                    // When a break character was deleted after the first paragraph, Word paragraph
                    // idx (one-based, so entry idx − 1) is measured. If that entry's start plus
                    // its text length does not reach entry idx, the two paragraphs were merged and
                    // entry idx is removed.
                    if (deletedText.IndexOfAny(_invalidChars) >= 0 && idx > 0)
                    {
                        await Dispatcher.InvokeAsync(() =>
                        {
                            // چک کردن اینکه در صورت ایجاد پاراگراف جدید در اثر حذف متن دو پاراگراف باهم ادغام شوند
                            using (Paragraphs allParags = curDoc.Paragraphs)
                            {
                                using (Paragraph newCombinedParag = allParags[idx])
                                {
                                    using (Range newRange = newCombinedParag.Range)
                                    {
                                        int nextParagStart = startParagsIndex[idx - 1];
                                        int newRangeEnd = newRange.Text.Length;
                                        if (nextParagStart + newRangeEnd != startParagsIndex[idx])
                                        {
                                            startParagsIndex.RemoveAt(idx);
                                        }
                                    }
                                }
                            }
                        });
                    }

                }
                if (text.Length > 0)
                {
                    int tempCount = 0;
                    // With no break characters nothing is created or merged, so the whole length
                    // shifts later starts. For example, typing "abc" at 14 with starts [0, 20]
                    // gives [0, 23].
                    if (text.IndexOfAny(_invalidChars) < 0)
                    {
                        // fast Path 
                        tempCount = text.Length;
                    }
                    else
                    {
                        // When indexStart falls exactly on a paragraph start, the walk begins in
                        // the paragraph before it.
                        idx = GetFirstParagIndexOfChanges(indexStart, true);
                        int startIndexOfParag = startParagsIndex[idx];
                        // diffIndex is where the insertion begins inside that paragraph's text.
                        int diffIndex = indexStart - startIndexOfParag;

                        try
                        {
                            bool bcontinue = true;
                            while (bcontinue)
                            {
                                await Dispatcher.InvokeAsync(() =>
                                {
                                    int count = 0;
                                    int tempCountInit = text.Length;
                                    using (Paragraphs allParags = curDoc.Paragraphs)
                                    {
                                        using (Paragraph altered = allParags[idx + 1])
                                        {
                                            Range alteredRange = altered.Range;
                                            rangesToDispose.Add(alteredRange);
                                            // Reads up to 2000 Word paragraphs. The part of each
                                            // paragraph from diffIndex on is compared with the
                                            // inserted text from tempCount on. A full match means
                                            // the insertion created that paragraph, so a start is
                                            // recorded after it. For example, "ab\rcd" inserted at
                                            // 5 of "hello world\r" matches "ab\r" in "helloab\r",
                                            // records 8 and gives [0, 8].
                                            while (count < 2000)
                                            {
                                                string initText = alteredRange?.Text ?? "";
                                                paragTextDebug = initText;
                                                tempCountDebug = diffIndex;

                                                string targetParagText = "";
                                                // An offset longer than this paragraph carries over
                                                // into the next paragraph's text.
                                                if (diffIndex > initText.Length)
                                                {
                                                    diffIndex -= initText.Length;
                                                }
                                                else
                                                {
                                                    targetParagText = diffIndex > 0 ? initText.Substring(diffIndex) : initText;
                                                    // If difference are over initText Range we should get the next paragraphy range by moving one to right
                                                    diffIndex = 0;
                                                }

                                                debugLevel = 1;
                                                // An empty remainder in a paragraph whose end meets
                                                // the next recorded start means the insertion point
                                                // is at that paragraph's end. The walk moves on
                                                // without recording a start.
                                                if (string.IsNullOrEmpty(targetParagText) && initText != "" && idx + 1 < startParagsIndex.Count && startIndexOfParag + initText.Length == startParagsIndex[idx + 1])
                                                {
                                                    idx++;
                                                    count++;
                                                    alteredRange = alteredRange.Next(WdUnits.wdParagraph, 1);
                                                    rangesToDispose.Add(alteredRange);

                                                    startIndexOfParag = startParagsIndex[idx]; // Since It is a merge we dont Need to add any thing to Count or start of parag Index , even we dont within the visible in Text 
                                                }
                                                else
                                                {
                                                    if (targetParagText.EndsWith("\r\a"))
                                                    {
                                                        tempCountDebug = tempCount;
                                                        // A paragraph ending in "\r\a" has its "\r" left out
                                                        // of the comparison unless the inserted text also
                                                        // has "\r" at that spot.
                                                        if (tempCount + targetParagText.Length - 1 <= tempCountInit && !text.Substring(tempCount, targetParagText.Length - 1).EndsWith("\r"))
                                                        {
                                                            initText = initText.Remove(initText.Length - 2, 1);
                                                            targetParagText = targetParagText.Remove(targetParagText.Length - 2, 1);
                                                        }
                                                    }

                                                    debugLevel = 2;
                                                    bool isInserted = true;
                                                    for (int i = 0; i < targetParagText.Length; i++)
                                                    {
                                                        if (tempCount + i >= tempCountInit || text[tempCount + i] != targetParagText[i])
                                                        {
                                                            isInserted = false;
                                                            break;
                                                        }
                                                    }
                                                    // A partial match, an empty paragraph, or inserted
                                                    // text already used up ends the walk. tempCount then
                                                    // becomes text.Length, so the full insertion length
                                                    // is applied below.
                                                    if (!(isInserted && tempCount != text.Length) || initText == "")
                                                    {
                                                        tempCount += tempCountInit - tempCount;
                                                        bcontinue = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        // The next start follows this paragraph's full text,
                                                        // including a dropped "\r", and the inserted
                                                        // characters it covered are used up.
                                                        idx++;
                                                        count++;
                                                        startIndexOfParag += initText.Length;
                                                        startParagsIndex.Insert(idx, startIndexOfParag);
                                                        tempCount += targetParagText.Length;
                                                        alteredRange = alteredRange.Next(WdUnits.wdParagraph, 1);
                                                        rangesToDispose.Add(alteredRange);
                                                    }
                                                }
                                            }
                                            foreach (var range in rangesToDispose)
                                            {

                                                try
                                                {
                                                    DisposeRange(range);

                                                }
                                                catch
                                                {

                                                }
                                            }
                                            rangesToDispose.Clear();
                                        }
                                    }
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            ServiceAddInReporter.Instance.makeLog("MainPanel:SetParagsIndex:Section2", ex, "", $"debugLevel={debugLevel},tempCount={tempCountDebug},paragTextDebug={paragTextDebug}", false);
                            inCatch = true;
                            throw new Exception();
                        }
                    }
                    // Later starts shift by the inserted length. Only entries after idx move,
                    // because idx's own start lies before the insertion.
                    if (tempCount > 0)
                    {
                        tempCountDebug = tempCount;
                        text = text.Substring(0, tempCount);
                        debugLevel = 3;
                        prevProcessedParagText = prevProcessedParagText.Insert(indexStart, text);
                        for (int i = idx + 1; i < startParagsIndex.Count; i++)
                            startParagsIndex[i] += tempCount;
                        // this part is for the strange conditions that user delete a paragraphy and add another at the same time
                        if (idx + 1 < startParagsIndex.Count && idx >= 0 && startParagsIndex[idx + 1] == startParagsIndex[idx])
                        {
                            startParagsIndex.RemoveAt(idx + 1);
                        }
                    }
                }

                // Success clears the failure tracking, so only an unbroken run of failures on one
                // input counts.
                _consecutiveErrorCount = 0;
                _lastIndexStart = -1;
                _lastText = null;
                _lastDeletedText = null;
            }
            catch (Exception ex)
            {
                if (!inCatch) ServiceAddInReporter.Instance.makeLog("MainPanel:SetParagsIndex", ex, "", $"debugLevel={debugLevel},TextLength={text.Length},tempCount={tempCountDebug}", false);
                // A different failing input starts the count again at 1.
                bool inputMatch = indexStart == _lastIndexStart &&
                  string.Equals(text, _lastText, StringComparison.Ordinal) &&
                  string.Equals(deletedText, _lastDeletedText, StringComparison.Ordinal);

                if (inputMatch)
                {
                    _consecutiveErrorCount++;
                }
                else
                {
                    // مقداردهی کامل جدید
                    _consecutiveErrorCount = 1;
                    _lastIndexStart = indexStart;
                    _lastText = text;
                    _lastDeletedText = deletedText;
                }

                // After ten identical failures in a row, the table is reset. The next
                // ManageParagIdxes run diffs from empty text and rebuilds every start.
                if (_consecutiveErrorCount >= MaxConsecutiveErrors)
                {
                    // تصحیح درنهایت
                    ResetParagsIdxs();
                    _consecutiveErrorCount = 0;
                    _lastIndexStart = -1;
                    _lastText = null;
                    _lastDeletedText = null;
                }

                return false; // Return false to short-circuit the forWhile loop in ManageParagIndex
            }
            return true;
        }
        /// <summary>
        /// Upper-bound search returning the index of the last paragraph start not above indexStart.
        /// For starts [0, 10, 25], 9 gives 0, 10 gives 1 and 30 gives 2. With
        /// preferPreviousOnBoundary, an offset exactly on a start other than the first gives the
        /// previous index, so 10 gives 0. Exceptions are logged and give 0.
        /// </summary>
        private int GetFirstParagIndexOfChanges(int indexStart, bool preferPreviousOnBoundary = false)
        {
            try
            {
                int low = 0;
                int high = startParagsIndex.Count - 1;

                while (low <= high)
                {
                    int mid = low + (high - low) / 2;

                    if (startParagsIndex[mid] <= indexStart)
                    {
                        low = mid + 1;
                    }
                    else
                    {
                        high = mid - 1;
                    }
                }

                // فرمول اصلاح شده: نتیجه Upper Bound واقعی
                if (low <= 0) low = 0;
                // low is now the count of starts not above indexStart, so low − 1 is the last of
                // them. A low past the end is held at the last index.
                low = low >= startParagsIndex.Count ? startParagsIndex.Count - 1 : low - 1;
                // درخواست مصرف کننده
                // متن active می باشد که اگر در مرز بود ایندکست فعال را به دلیل اینکه قبلی نباید بازگرداند
                // نکته این است که مجموع ایندکست ها همسان هستند و فقط نقطع مرزی ایراد ایجاد می کند
                if (preferPreviousOnBoundary && low > 0 && startParagsIndex[low] == indexStart)
                {
                    low--;
                }
                return low;
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:GetFirstParagIndexOfChanges", ex, "", "", false);
                return 0;
            }
        }
        #region UI Events
        /// <summary>
        /// Corrects only the clicked error.
        /// </summary>
        private void CorrectErrorBtn_Click(object sender, RoutedEventArgs e)
        {
            var obj = (ErrorViewModel)((FrameworkElement)sender).DataContext;

            CorrectError(obj, false);
        }
        /// <summary>
        /// Bulk correction waits until detection ends, and until then a message is shown instead.
        /// </summary>
        private void CorrectAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (!endOfDetection)
            {
                var msgBox = new CustomMessageBox("لطفاً تا پایان خطایابی صبر کنید.", "", true);
                ShowCustomDialog(msgBox);
                return;
            }
            var obj = (ErrorViewModel)((FrameworkElement)sender).DataContext;
            CorrectError(obj, true);
        }
        /// <summary>
        /// Scrolling is queued at Loaded priority so the list has laid out the newly selected item
        /// before it is brought into view.
        /// </summary>
        private void lvErrors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                        {
                            ListView listViewDoc = sender as ListView;
                            listViewDoc.ScrollIntoView(listViewDoc.SelectedItem);
                        }));
            }
            catch
            { }
        }
        /// <summary>
        /// Depth-first search returning the first ScrollViewer at or below o, or null.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer
            if (o is ScrollViewer)
            { return o; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(o, i);

                DependencyObject result = GetScrollViewer(child);
                if (result == null)
                {
                    continue;
                }
                else
                {
                    return result;
                }
            }
            return null;
        }

        #endregion
        /// <summary>
        /// Cancels and disposes the previous paragraph-index token, then starts a below-normal
        /// background thread with a new token. Background threads do not keep the process alive.
        /// </summary>
        private void StartParagIdxThread()
        {
            Thread td = null;
            CancelAndDisposeCTS(cancellationParagIdxToken, "MainPanel");
            cancellationParagIdxToken = new CancellationTokenSource();
            var cancellationToken = cancellationParagIdxToken.Token;

            // Start the background task
            td = new Thread(CheckParagIdxesLoop)
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            td.Start(cancellationToken);
        }
        /// <summary>
        /// Same restart as StartParagIdxThread, for the detection loop.
        /// </summary>
        private void StartThread()
        {
            Thread td = null;
            CancelAndDisposeCTS(cancellationTokenSource, "MainPanel");
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            // Start the background task
            td = new Thread(CheckLoop)
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            td.Start(cancellationToken);
        }
        /// <summary>
        /// Hands an ignored word, or a code when ignoreWithCode is true, to DiffChecker without
        /// awaiting it.
        /// </summary>
        public void UpdateTotalErrors(string initIgnoreError, bool ignoreWithCode)
        {
            diffCheckerObj.AddToDictionaryAsync(initIgnoreError, ignoreWithCode);
        }
        /// <summary>
        /// Resets all errors only after the user confirms.
        /// </summary>
        public async void ResetProcess()
        {
            var result = await ShowCustomDialogModal("آیا کل فرایند خطایابی دوباره انجام شود؟");
            if (result == true)
            {
                ResetTotalError();
            }
        }

        /// <summary>
        /// For errors coded SC5, asks the service for the word's roots. If there is more than one
        /// root, they are shown (FlagRoots) so the user can pick the one to ignore through
        /// BtnRoot_Click. Otherwise the error's BadWord is ignored directly. It acts on
        /// SelectedError.
        /// </summary>
        private async void CheckIfWordHasRoot()
        {
            try
            {
                IgnoreUtils user = new();
                var LVItem_Error = SelectedError;
                if (LVItem_Error.Model.Code.StartsWith("SC5"))
                {
                    var rootsList = await user.FetchRootsOfWord(LVItem_Error.Model.Word);

                    if (rootsList.Count > 1)
                    {
                        LVItem_Error.Model.Roots.Clear();
                        for (int i = 0; i < rootsList.Count; i++)
                            LVItem_Error.Model.Roots.Add(rootsList[i]);
                        LVItem_Error.FlagErrorExpand = true;
                        LVItem_Error.FlagRoots = true;
                        ExpandSelectedError(LVItem_Error);
                        return;
                    }
                }
                IgnoreError(LVItem_Error.Model.BadWord, LVItem_Error);

            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:CheckIfWordHasRoot", ex, "", "", false);
            }
        }
        /// <summary>
        /// Adds a word to the server's ignore list for this document or for all documents, as
        /// bIgnoreAllDoc says, with three words of context when an error is given. On Created or
        /// Accepted, DiffChecker drops the matches: SC and MSV codes by word, other codes by code.
        /// The next error is then expanded. Any other status returns the selected error to its
        /// normal state. Without initError, SC5 is sent and the selected error's Start is used.
        /// </summary>
        private async void IgnoreError(string initErrorbadWord, ErrorViewModel initError = null)
        {
            try
            {
                IgnoreUtils user = new();
                HttpStatusCode IgnResponse = HttpStatusCode.NoContent;
                List<string> afterWords = new List<string>();
                List<string> beforeWords = new List<string>();
                string strDocID = "";
                if (!bIgnoreAllDoc) strDocID = SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID.ToString();
                else strDocID = "0";
                string strCode = initError != null ? initError.Model.Code : "SC5";
                if (initError != null)
                {
                    afterWords = ProjectUtils.GetNextThreeWords(Prev_doc, initError.Model.End);
                    beforeWords = ProjectUtils.GetPrevThreeWords(Prev_doc, initError.Model.Start);
                }

                IgnResponse = await user.AddToIgnoreList(initErrorbadWord, strCode, strDocID, afterWords, beforeWords);
                if (IgnResponse == HttpStatusCode.Created || IgnResponse == HttpStatusCode.Accepted)
                {
                    bool ignoreErrorWithCode = false;
                    string ignoreError = "";
                    if (strCode.Contains("SC") || strCode.Contains("MSV"))
                    {
                        ignoreError = initErrorbadWord;
                    }
                    else
                    {
                        ignoreError = strCode;
                        ignoreErrorWithCode = true;
                    }
                    UpdateTotalErrors(ignoreError, ignoreErrorWithCode);
                    int startIndex = initError == null ? SelectedError.Model.Start : initError.Model.Start;
                    // به ایندکس هایی که تغییر یافته نیاز نیست زیرا دیسپچ صفحه را موظف به تغییر بروزرسانی می نماید
                    ExpandNextError(startIndex);
                }
                else
                {
                    // Back to normall Mode and Ignore The error state
                    BackToOriginalState();
                }

            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:IgnoreError", ex, "", "", false);
            }
        }
        /// <summary>
        /// The chosen root is sent without an error, so IgnoreError uses code SC5 and no context
        /// words.
        /// </summary>
        private void BtnRoot_Click(object sender, RoutedEventArgs e)
        {
            string word = ((System.Windows.Controls.Button)sender).Content.ToString();
            IgnoreError(word);
        }
        private void BackToOriginalState_Click(object sender, RoutedEventArgs e)
        {
            BackToOriginalState();
        }

        /// <summary>
        /// Leaves the roots view if it is shown, otherwise sets State back to None. Either way the
        /// error stays expanded and in view.
        /// </summary>
        private void BackToOriginalState()
        {
            if (SelectedError == null)
                return;

            var error = SelectedError;
            if (error.FlagRoots)
            {
                error.FlagErrorExpand = true;
                error.FlagRoots = false;
            }
            else
            {
                error.State = ErrorViewModel.States.None;
                error.FlagErrorExpand = true;
            }
            ExpandSelectedError(error);
        }

        /// <summary>
        /// Re-applies visibility to dismissed errors after ShowDismissed changes.
        /// </summary>
        private void UpdateDismissedState()
        {
            var result = TotalErrors.Where(x => x.Model.IsDismissed).ToList();
            ChangeErrorVisibility(result);
        }

        /// <summary>
        /// Shift+Space inserts a zero-width non-joiner (U+200C) at the caret in place of a space
        /// and puts the caret after it.
        /// </summary>
        private void TxB_UserSuggestion_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    e.Handled = true;
                    int curIndex = ((TextBox)sender).SelectionStart;
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Insert(curIndex, "\u200C");
                    ((TextBox)sender).SelectionStart = curIndex + 1;
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// While true, the overlay is inactive, UpdateHilightAsync returns at once, GetErrorRange
        /// skips the re-diff against Prev_doc, and failed corrections show no message.
        /// </summary>
        public bool IsInPreProcess
        {
            get
            {
                return isInPreProcess;
            }
            set
            {
                if (value != isInPreProcess)
                {
                    isInPreProcess = value;
                    ocHilightWin?.SetIsActive(!isInPreProcess);
                }
            }
        }

        /// <summary>
        /// Changing it re-applies visibility to dismissed errors only.
        /// </summary>
        public bool ShowDismissed
        {
            get
            {
                return showDismissed;
            }
            set
            {
                if (this.showDismissed != value)
                {
                    showDismissed = value;
                    OnPropertyChanged(nameof(ShowDismissed));
                    UpdateDismissedState();
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on an actual change, so bindings can enable bulk correction
        /// when detection ends.
        /// </summary>
        public bool endOfDetection
        {
            get
            {
                return _endOfDetection;
            }
            set
            {
                if (_endOfDetection != value)
                {
                    _endOfDetection = value;
                    OnPropertyChanged(nameof(endOfDetection));
                }
            }
        }

        #region Properties
        public double RootFontSize
        {
            get { return rootFontSize; }
            set
            {
                rootFontSize = value;
                OnPropertyChanged(nameof(RootFontSize));
            }
        }
        private double rootFontSize = BelvenixAddin.GetRootFontSize();

        /// <summary>
        /// Text the current error offsets were detected against. GetErrorRange diffs the live text
        /// against it, and log context words are read from it.
        /// </summary>
        public string Prev_doc
        {
            get { return prev_doc; }
            set
            {
                prev_doc = value;
            }
        }
        private string prev_doc = "";
        /// <summary>
        /// Setting a new error collapses the previous one, moves Word's caret to the new one, and
        /// updates the highlight selection. The caret is not moved while CorrectError is expanding
        /// the next error, because CorrectError places the caret itself. Setting the same value
        /// does nothing.
        /// </summary>
        public ErrorViewModel SelectedError
        {
            get { return _selectedError; }
            set
            {
                if (value != SelectedError)
                {
                    CollapseSelectedError(_selectedError);
                    _selectedError = value;
                    if (!isInExpandingNextError)
                        Set_Caret(SelectedError?.Model);
                    ChangeSelectedHilight(SelectedError?.Model.ID ?? -1);
                }
            }
        }
        /// <summary>
        /// Escape returns the selected error to its normal state when it is in some other state.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (SelectedError != null && SelectedError.State != ErrorViewModel.States.None)
                    BackToOriginalState();
            }
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ModalHelp helpWindow = new ModalHelp(ShowHelpDlg.ErrorDetection);
            ShowCustomDialog(helpWindow);
        }


        /// <summary>
        /// Height scaled by the paragraph's line-spacing ratio. For the last word, spaceAfter is
        /// subtracted first unless GetIsIgnoreSpacingSameStyle returns true.
        /// </summary>
        private int GetLineSpacingBottom(ParagraphInfo paragraphInfo, int height, int fontHeight, bool isLastWord)
        {
            float heightRatio = GetLineSpaceHeightRatio(paragraphInfo);
            return isLastWord ? GetIsIgnoreSpacingSameStyle(paragraphInfo, height, fontHeight) ?
                                                                        (int)(height * heightRatio) :
                                                                        (int)((height - paragraphInfo.spaceAfter) * heightRatio)
                                                                        : (int)(height * heightRatio);
        }
        private float GetLineSpaceHeightRatio(ParagraphInfo paragraphInfo)
        {
            return GetLineSpaceRatio(paragraphInfo, paragraphInfo.lineSpacing);
        }
        /// <summary>
        /// spaceAfter applies only to the last word, and only when GetIsIgnoreSpacingSameStyle is
        /// false.
        /// </summary>
        private float GetSpaceAfter(ParagraphInfo paragraphInfo, int height, int fontHeight, bool isLastWord)
        {
            return isLastWord ? GetIsIgnoreSpacingSameStyle(paragraphInfo, height, fontHeight) ? 0
                                                                          : paragraphInfo.spaceAfter
                              : 0;
        }
        private float GetLineSpaceFontRatio(ParagraphInfo paragraphInfo)
        {
            return GetLineSpaceRatio(paragraphInfo);
        }
        /// <summary>
        /// Extra spacing beyond 12, divided by height. It is zero for single spacing or spacing at
        /// or below 12; (lineSpacing − 12) / height for double, 1.5 and multiple; a tenth of that
        /// for exact; and zero for other rules. For example, multiple with 18 gives 0.5 at the
        /// default height, and 6/18 ≈ 0.33 through GetLineSpaceHeightRatio.
        /// </summary>
        private float GetLineSpaceRatio(ParagraphInfo paragraphInfo, float height = 12)
        {
            float result = 0;
            // We have wdLineSpaceSingle where there is no need to change base lineHeight
            if (paragraphInfo.lineSpacingRule == WdLineSpacing.wdLineSpaceSingle
                || paragraphInfo.lineSpacing <= 12)
                result = 0;
            else if (paragraphInfo.lineSpacingRule == WdLineSpacing.wdLineSpaceDouble
                || paragraphInfo.lineSpacingRule == WdLineSpacing.wdLineSpace1pt5
                || paragraphInfo.lineSpacingRule == WdLineSpacing.wdLineSpaceMultiple)
                result = (paragraphInfo.lineSpacing - 12) / height;

            else if (paragraphInfo.lineSpacingRule == WdLineSpacing.wdLineSpaceExactly)
                result = (float)(0.1f * ((paragraphInfo.lineSpacing - 12d) / height));

            return result;
        }
        /// <summary>
        /// Expected bottom is fontHeight × (1 + ratio) + spaceAfter. The result is true when that
        /// exceeds height by 3 or more. For example, fontHeight 20, ratio 0.5 and spaceAfter 6 give
        /// 36, so a height of 30 returns true and 34 returns false.
        /// </summary>
        private bool GetIsIgnoreSpacingSameStyle(ParagraphInfo paragraphInfo, int height, int fontHeight)
        {
            float ratio = GetLineSpaceFontRatio(paragraphInfo);
            var bottomRange = fontHeight + fontHeight * ratio + paragraphInfo.spaceAfter;
            return Math.Abs(bottomRange - height) >= 3 && bottomRange >= height;
        }

        /// <summary>
        /// Sets the progress bar on the UI thread, holding the value at the maximum when current
        /// passes total. Failures are ignored.
        /// </summary>
        public void ReportProgress(long current, long total)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    ProgressBar.Maximum = total;
                    ProgressBar.Value = Math.Min(current, total);
                });
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Timing popup showing the share of DiffChecker's total time spent on the server. For
        /// example, 1.2 s of 4.0 s shows 30 %.
        /// </summary>
        private void ErrorList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var total = diffCheckerObj.totalTimeElapsed.TotalSeconds.ToString("0.00") + " s";
            var server = diffCheckerObj.serverTimeElapsed.TotalSeconds.ToString("0.00") + " s";
            var percent = ((diffCheckerObj.serverTimeElapsed.TotalSeconds * 100) / diffCheckerObj.totalTimeElapsed.TotalSeconds).ToString("0") + " %";

            MessageBox.Show("  Server: " + server + "\n    Total: " + total + " \nPercent: " + percent);

        }

        /// <summary>
        /// Dismisses the clicked error in this panel only, without any server call. It hides the
        /// error unless ShowDismissed is on, shows the dismissed toggle, updates the count,
        /// highlights and list, and moves to the next error.
        /// </summary>
        private void Dismiss_Click(object sender, RoutedEventArgs e)
        {
            var error = (ErrorViewModel)((FrameworkElement)sender).DataContext;
            error.Model.IsDismissed = true;
            if (!ShowDismissed)
                error.Model.IsVisible = false;
            try
            {
                SetPaneState(PaneState.ShowDismissed);
                SetPaneState(PaneState.ShowErrors, TotalErrors.Count(x => x.Model.IsVisible));
                ReloadLines();
                RefreshErrorList();
                ExpandNextError(error.Model.Start);
            }
            catch (System.Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:Dismiss_Click", ex, "", "", false);
            }
        }
        /// <summary>
        /// Clears the dismissed flag, updates the toggle's visibility and refreshes the filtered
        /// list.
        /// </summary>
        private void UndoDismiss_Click(object sender, RoutedEventArgs e)
        {
            var error = (ErrorViewModel)((FrameworkElement)sender).DataContext;
            error.Model.IsDismissed = false;
            SetDismissedCheckBoxVisibility();
            RefreshErrorList();
        }
        /// <summary>
        /// Shows a window modally, owned by the Word window and sized to cover it.
        /// </summary>
        public void ShowModalDialog(NetOffice.WordApi.Window ocActiveWin, Window dlg)
        {
            var wih = new System.Windows.Interop.WindowInteropHelper(dlg);
            IntPtr hwnd = ProjectUtils.GetActiveWindowHwnd(ocActiveWin);
            wih.Owner = hwnd;
            if (ocActiveWin != null)
            {
                if (NWinApi.GetWindowRect(hwnd, out var rect))
                {
                    dlg.Width = rect.Right - rect.Left;
                    dlg.Height = rect.Bottom - rect.Top;
                }
            }
            dlg.ShowDialog();
        }

        private void ResetProcess_Click(object sender, RoutedEventArgs e)
        {
            ResetProcess();
        }

        /// <summary>
        /// Nevise, Neshane and Edit errors are ignored at once for this document only. Other types
        /// open the button's context menu, where IgnoreScope_Click picks the scope.
        /// </summary>
        private void IgnoreBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not System.Windows.Controls.Button button)
                return;
            var obj = (ErrorViewModel)((FrameworkElement)sender).DataContext;
            if (obj.Model.Type == ErrorType.Nevise ||
                obj.Model.Type == ErrorType.Neshane ||
                obj.Model.Type == ErrorType.Edit)
            {
                bIgnoreAllDoc = false;
                IgnoreError(obj.Model.BadWord, obj);
            }
            else
            {
                // نمایش ContextMenu
                e.Handled = true; // جلوگیری از انتقال رویداد به کنترل والد

                if (sender is System.Windows.Controls.Button btn && btn.ContextMenu != null)
                {
                    btn.ContextMenu.PlacementTarget = btn;
                    btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    btn.ContextMenu.IsOpen = true;
                }
            }
        }
        /// <summary>
        /// The menu item's Tag picks the scope. Both choices go through CheckIfWordHasRoot, which
        /// acts on SelectedError.
        /// </summary>
        private void IgnoreScope_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not MenuItem menuItem) return;

            switch (menuItem.Tag as string)
            {
                case "ThisDocument":
                    // Handle ignore for current document
                    bIgnoreAllDoc = false;
                    CheckIfWordHasRoot();
                    break;
                case "AllDocuments":
                    // Handle ignore for all documents
                    bIgnoreAllDoc = true;
                    CheckIfWordHasRoot();
                    break;
            }
        }
        /// <summary>
        /// Steps forward through RepeatedList, staying on the last entry at the end. It needs at
        /// least two repeats.
        /// </summary>
        private void NextRepeated_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RepeatedList != null && RepeatedList.Count > 1)
                {
                    if (RepeatedIndex < RepeatedList.Count - 1)
                    {
                        RepeatedIndex++;
                    }
                    var currentErr = RepeatedList[RepeatedIndex];
                    ExpandSelectedError(currentErr);
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:NextRepeated_Click", ex, "", "", false);
            }
        }

        /// <summary>
        /// Steps back through RepeatedList, staying on the first entry at the start.
        /// </summary>
        private void PrevRepeated_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RepeatedList != null && RepeatedList.Count > 1)
                {
                    if (RepeatedIndex > 0)
                    {
                        RepeatedIndex--;
                    }
                    var currentErr = RepeatedList[RepeatedIndex];
                    ExpandSelectedError(currentErr);
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("MainPanel:PrevRepeated_Click", ex, "", "", false);
            }
        }

        /// <summary>
        /// Paragraph layout values read by the line-spacing helpers.
        /// </summary>
        private struct ParagraphInfo
        {
            public int? lastWordY;
            public float spaceAfter;
            public WdLineSpacing lineSpacingRule;
            public float lineSpacing;
        }

        #endregion
        #endregion
    }
}
