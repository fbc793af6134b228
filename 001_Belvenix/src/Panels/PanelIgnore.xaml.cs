/*
 * Shows two lists for the active document, the user's words and the ignored items, fetched from a
 * server, in one page with tabs, a delayed filter, check boxes and delete, add and edit actions.
 * InitializeInterface clears both ObservableCollections and fetches through IgnoreUtils. It moves
 * ignored items flagged for the word list into the word tab, subscribes to each item's IsChecked
 * changes and recomputes a state for each tab. Every check change flows through
 * UpdateTabStateBasedOnSelection to SetTabState, and UpdateUI redraws only the active tab before
 * HandleVisibility picks the footer status. _tabStates keeps one state per tab index (0 words, 1
 * ignores); CurrentPageState reads and writes the entry for ActiveTab, and server changes end by
 * reloading through InitializeInterface.
 */
using Belvenix.Classes;
using Belvenix.Exceptions;
using Belvenix.Models;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Belvenix.Panels
{
    /// <summary>
    /// Interaction logic for PanelIgnore.xaml
    /// </summary>
    public partial class PanelIgnore : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Key into SingletonGlobal.DicsTaskPane; every lookup of the main panel, the active
        /// document id and the current document goes through it, so it must be registered there
        /// before construction.
        /// </summary>
        private string uniquePanelId;

        public enum Mode
        {
            Add,
            Edit,
            Delete
        }

        /// <summary>
        /// State kept for each tab and mapped by UpdateUI to controls. HasCheckdItem means some but
        /// not all items are checked, AllItemChecked means every item in the tab's list is checked,
        /// and NoItemCheckd means none are. IsDisabled only turns off input while the delete
        /// confirmation is open.
        /// </summary>
        private enum UIState
        {
            IsBlank,
            HasEmptySearchResult,
            HasResult,
            IsDisabled,
            HasCheckdItem,
            NoItemCheckd,
            AllItemChecked
        }

        public MainPanel mainPanel { get; }
        /// <summary>
        /// Default collection views over WordList and IgnoreList. The ListViews bind to the same
        /// collections and share these views, so a Filter set here changes what the lists show.
        /// </summary>
        public ICollectionView WordsView { get; private set; }
        public ICollectionView IgnoresView { get; private set; }

        #region Search Timer and Delay

        private DispatcherTimer _searchTimer;
        /// <summary>
        /// Each keystroke restarts the timer, so the search runs 300 ms after the last change;
        /// three letters typed 100 ms apart give one search.
        /// </summary>
        private const int SearchDelayMilliseconds = 300; // Debounce delay

        #endregion

        /// <summary>
        /// Counts checked items in the whole collection, including items hidden by the search
        /// filter; the null-conditional yields 0 for a null list.
        /// </summary>
        public int SelectedWordItems { get => WordList?.Cast<N_IgnoredWords>().Count(x => x.IsChecked) ?? 0; }
        public int SelectedIgnoreItems { get => IgnoreList?.Cast<N_IgnoredWords>().Count(x => x.IsChecked) ?? 0; }

        /// <summary>
        /// Follows the visible tab, which is why ActiveTab's setter raises a change for it; the
        /// footer's selected count binds here.
        /// </summary>
        public int SelectedItems { get => ActiveTab == 0 ? SelectedWordItems : SelectedIgnoreItems; }

        /// <summary>
        /// True when zero or one item is checked in the active tab; with 2 checked it is false,
        /// which disables every row's edit button through the XAML binding.
        /// </summary>
        public bool Enabled { get => SelectedItems <= 1; }

        private int _activeTab = 0;

        /// <summary>
        /// Setting the same value does nothing. On a change, the footer bindings and the stored
        /// state of the new tab are refreshed, and the XAML trigger on ActiveTab switches the item
        /// count between the two lists.
        /// </summary>
        public int ActiveTab
        {
            get => _activeTab;
            set
            {
                if (_activeTab != value)
                {
                    _activeTab = value;
                    OnPropertyChanged(nameof(this.ActiveTab));
                    OnPropertyChanged(nameof(this.SelectedItems));
                    CurrentPageState = GetTabState(value);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// The views taken in the constructor belong to these instances, so the code clears and
        /// refills them instead of assigning new collections.
        /// </summary>
        public ObservableCollection<N_IgnoredWords> WordList { get; set; } = new ObservableCollection<N_IgnoredWords>();
        public ObservableCollection<N_IgnoredWords> IgnoreList { get; set; } = new ObservableCollection<N_IgnoredWords>();

        /// <summary>
        /// Missing keys read as IsBlank through GetTabState, but CurrentPageState's getter indexes
        /// directly and would throw for a tab never stored. The constructor's TabViewEnable stores
        /// tab 0, and UpdateViewList stores both tabs.
        /// </summary>
        private Dictionary<int, UIState> _tabStates = new Dictionary<int, UIState>();

        /// <summary>
        /// Reads and writes the entry for ActiveTab and redraws at once; SetTabState is for
        /// changing a tab that may not be visible.
        /// </summary>
        private UIState CurrentPageState
        {
            get => _tabStates[ActiveTab];
            set
            {
                _tabStates[ActiveTab] = value;
                UpdateUI(value);
            }
        }

        /// <summary>
        /// Bound to the page FontSize in XAML; the setter notifies so a later change resizes the
        /// text.
        /// </summary>
        private double _rootFontSize = BelvenixAddin.GetRootFontSize();
        public double RootFontSize
        {
            get => _rootFontSize;
            set
            {
                this._rootFontSize = value;
                this.OnPropertyChanged(nameof(RootFontSize));
            }

        }

        public PanelIgnore(string uniquePanelIdInit)
        {
            this.uniquePanelId = uniquePanelIdInit;
            // This lookup sits outside the try, so an id missing from DicsTaskPane throws out of
            // the constructor instead of being logged.
            mainPanel = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;

            try
            {
                InitializeComponent();

                // Taken after InitializeComponent and before any data arrives; the ListViews bound
                // to these collections use the same views.
                WordsView = CollectionViewSource.GetDefaultView(WordList);
                IgnoresView = CollectionViewSource.GetDefaultView(IgnoreList);

                // Runs after InitializeComponent because it touches named controls. ActiveTab is
                // already 0, so only the state write takes effect: it stores IsBlank for tab 0 and
                // draws the empty layout before data arrives.
                TabViewEnable(0);

                // Lets the page hide or show its footer when the main panel's detection state
                // changes.
                mainPanel.PropertyChanged += MainPanel_PropertyChanged;

                _searchTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(SearchDelayMilliseconds)
                };

                _searchTimer.Tick += SearchTimer_Tick;

                // Makes the page the binding source for WordList, IgnoreList, SelectedItems,
                // Enabled, ActiveTab and RootFontSize in the XAML.
                this.DataContext = this;
                this.Loaded += PanelIgnore_Loaded;

            }
            catch (Exception exp)
            {
                // A failure above is only logged, so the page can still appear with its timer,
                // handlers or views not set up.
                Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:PanelIgnore", exp);
            }
        }

        /// <summary>
        /// Loads the data first, then wires the view notifications, then may show the help dialog.
        /// </summary>
        private async void PanelIgnore_Loaded(object sender, RoutedEventArgs e)
        {
            await InitializeInterface();
            mainPanel.FlagReProcessBtn = false;

            // Subscribed after the first load, so the initial fills raise no notifications here;
            // the lambdas are never removed, so each Loaded event adds another pair.
            WordsView.CollectionChanged += (s, ev) => OnPropertyChanged(nameof(SelectedWordItems));
            IgnoresView.CollectionChanged += (s, ev) => OnPropertyChanged(nameof(SelectedIgnoreItems));

            var bShowHelp = Properties.Settings.Default.ShowIgnoreHelp;

            // The help dialog opens when the setting is false; it is not awaited, so Loaded does
            // not wait for the user to close it.
            if (!bShowHelp)
            {
                // Delay to allow the UI to render first 
                await Task.Delay(1000);

                var helpWindow = new Windows.ModalHelp(ShowHelpDlg.Ignore);

                _ = this.ShowCustomDialog(helpWindow);
            }

        }

        /// <summary>
        /// Order matters: GatherData rebuilds the lists, SubscribeToAllItems hooks the new items,
        /// and UpdateViewList recomputes both tab states without clearing a search filter.
        /// </summary>
        private async Task InitializeInterface()
        {
            try
            {
                // Shows only the waiting message in the footer while the fetch runs.
                HandleVisibility(true);
                await GatherData();
                SubscribeToAllItems();
                UpdateViewList(false);
            }
            catch (HttpRequestException hex)
            {
                // needToClear is false, so this message stays in the footer until something else
                // replaces it.
                ShowMessage("خطا در برقراری ارتباط با سرور", false);
                Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:InitializeInterface:HttpRequestException", hex);
                CurrentPageState = UIState.IsBlank;
            }
            catch (HttpResponseException hrex)
            {
                Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:InitializeInterface:HttpResponseException", hrex);
            }
        }

        /// <summary>
        /// Clears first, so a failed fetch leaves both lists empty, or partly filled if an item
        /// throws midway; any exception is logged here and not rethrown.
        /// </summary>
        private async Task GatherData()
        {
            ClearLists();

            // The two fetch calls below are awaited one after the other, both with the same
            // document id.
            var user = new IgnoreUtils();

            try
            {

                string docId = SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID.ToString();

                List<N_IgnoredWords> tempWordList = await user.FetchWords(docId);
                List<N_IgnoredWords> tempIgnoreList = await user.FetchIgnores(docId);

                // A null from either call drops both results and draws the tab blank;
                // UpdateViewList later recomputes the states from the empty lists.
                if ((tempWordList == null) || (tempIgnoreList == null))
                {
                    ShowMessage("خطا در برقراری ارتباط با سرور", false);
                    CurrentPageState = UIState.IsBlank;
                }
                else
                {
                    foreach (var item in tempIgnoreList)
                    {
                        // show_at_wordList is nullable, so only an explicit true moves an ignored
                        // item into the word tab. ignore_word marks the item so deleteBtn_Click
                        // sends its id to the ignore removal call. For example, three ignores
                        // flagged true, null and false put one item in the word tab and two in the
                        // ignore tab.
                        if (item.show_at_wordList == true)
                        {
                            item.ignore_word = true;
                            tempWordList.Add(item);
                        }
                        else
                        {
                            // Copies into a new object, taking the displayed text from showString
                            // and mapping a null show_at_wordList to false.
                            IgnoreList.Add(new N_IgnoredWords()
                            {
                                id = item.id,
                                IsChecked = item.IsChecked,
                                word = item.showString,
                                code = item.code,
                                show_at_wordList = item.show_at_wordList ?? false,
                                ignore_word = false
                            });
                        }
                    }

                    foreach (var item in tempWordList)
                    {
                        // Copies each word; IsInAllDocs is true when the item's documents hold
                        // "0", the same id that deleteBtn_Click sends next to the active
                        // document's id.
                        WordList.Add(new N_IgnoredWords()
                        {
                            id = item.id,
                            IsChecked = item.IsChecked,
                            word = item.word,
                            IsInAllDocs = item.documents.Any(x => x == "0"),
                            show_at_wordList = item.show_at_wordList,
                            ignore_word = item.ignore_word
                        });
                    }
                }

            }
            catch (Exception eex)
            {
                Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:GatherData", eex);
            }

        }

        /// <summary>
        /// Unsubscribes before clearing so items from the previous load stop updating this page's
        /// counts; the empty catches keep one failing item from stopping the loop.
        /// </summary>
        private void ClearLists()
        {

            foreach (var item in this.WordList)
            {
                try
                {
                    item.PropertyChanged -= OnWordItemPropertyChanged;
                }
                catch
                {
                }                
            }
            this.WordList.Clear();

            foreach (var item in this.IgnoreList)
            {
                try
                {
                    item.PropertyChanged -= OnIgnoreItemPropertyChanged;
                }
                catch
                {
                }
            }
            this.IgnoreList.Clear();
        }

        /// <summary>
        /// Must run after GatherData fills the lists; items added by any other path would not
        /// update the selection state.
        /// </summary>
        private void SubscribeToAllItems()
        {

            foreach (var item in this.WordList)
            {
                item.PropertyChanged += OnWordItemPropertyChanged;
            }

            foreach (var item in this.IgnoreList)
            {
                item.PropertyChanged += OnIgnoreItemPropertyChanged;
            }
        }

        /// <summary>
        /// Only IsChecked matters; each check refreshes the footer count, the Enabled binding for
        /// edit buttons and tab 0's stored state.
        /// </summary>
        private void OnWordItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(N_IgnoredWords.IsChecked))
            {
                OnPropertyChanged(nameof(this.SelectedWordItems));
                OnPropertyChanged(nameof(this.SelectedItems));
                OnPropertyChanged(nameof(this.Enabled));
                UpdateTabStateBasedOnSelection(0);
            }
        }

        /// <summary>
        /// Updates tab 1's state; SetTabState redraws only when tab 1 is the visible one.
        /// </summary>
        private void OnIgnoreItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(N_IgnoredWords.IsChecked))
            {
                OnPropertyChanged(nameof(this.SelectedIgnoreItems));
                OnPropertyChanged(nameof(this.SelectedItems));
                OnPropertyChanged(nameof(this.Enabled));
                UpdateTabStateBasedOnSelection(1);
            }
        }

        private void TabWord_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(0);
        }

        private void TabIgnore_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(1);
        }

        /// <summary>
        /// Stores the tab's last state again and redraws it, then restyles the headers: the active
        /// tab gets a 2-pixel bottom border and font size 12, the other gets no border and size 11.
        /// </summary>
        private void TabViewEnable(int tabIndex)
        {
            ActiveTab = tabIndex;

            CurrentPageState = GetTabState(tabIndex);

            HandleVisibility();

            switch (tabIndex)
            {
                case 0:
                    lvWords.Visibility = Visibility.Visible;
                    lvIgnore.Visibility = Visibility.Hidden;
                    AddWordBtn.Visibility = Visibility.Collapsed;

                    TabWordBtn.BorderThickness = new Thickness(0, 0, 0, 2);
                    TabIgnoreBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                    TabWordLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7"));
                    TabWordLbl.FontSize = 12;

                    TabIgnoreLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0"));
                    TabIgnoreLbl.FontSize = 11;

                    break;

                case 1:
                    lvWords.Visibility = Visibility.Hidden;
                    lvIgnore.Visibility = Visibility.Visible;
                    AddWordBtn.Visibility = Visibility.Collapsed;

                    TabWordBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                    TabIgnoreBtn.BorderThickness = new Thickness(0, 0, 0, 2);
                    TabWordLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0"));
                    TabWordLbl.FontSize = 11;

                    TabIgnoreLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7"));
                    TabIgnoreLbl.FontSize = 12;
                    break;
            }
        }

        /// <summary>
        /// Returns IsBlank for a tab whose state was never stored, without storing it.
        /// </summary>
        private UIState GetTabState(int tabIndex)
        {
            if (_tabStates.ContainsKey(tabIndex))
                return _tabStates[tabIndex];

            return UIState.IsBlank;
        }

        /// <summary>
        /// Stores the state for any tab but redraws only the visible one; a hidden tab's state is
        /// applied when TabViewEnable switches to it.
        /// </summary>
        private void SetTabState(int tabIndex, UIState state)
        {
            _tabStates[tabIndex] = state;

            if (tabIndex == ActiveTab)
            {
                UpdateUI(state);
            }
        }

        /// <summary>
        /// Picks the state from counts over the whole collection. An empty list gives IsBlank, or
        /// HasEmptySearchResult when called from a search, as does a search that leaves nothing
        /// in the view; none checked gives NoItemCheckd; all
        /// checked gives AllItemChecked; anything else gives HasCheckdItem. For example, 4 words
        /// with 4 checked give AllItemChecked, and with 1 checked give HasCheckdItem.
        /// </summary>
        private void UpdateTabStateBasedOnSelection(int tabIndex, bool search = false)
        {
            var view = tabIndex == 0 ? WordsView : IgnoresView;
            int selectedCount = tabIndex == 0 ? SelectedWordItems : SelectedIgnoreItems;
            int totalCount = tabIndex == 0 ? WordList.Count : IgnoreList.Count;

            if (totalCount == 0 || (search && view.IsEmpty))
            {
                if (search)
                    SetTabState(tabIndex, UIState.HasEmptySearchResult);
                else
                    SetTabState(tabIndex, UIState.IsBlank);
            }
            else if (selectedCount == 0)
            {
                SetTabState(tabIndex, UIState.NoItemCheckd);
            }
            else if (selectedCount == totalCount)
            {
                SetTabState(tabIndex, UIState.AllItemChecked);
            }
            else
            {
                SetTabState(tabIndex, UIState.HasCheckdItem);
            }
        }

        /// <summary>
        /// Stop then Start resets the countdown on every edit, including text set by
        /// ClearSearchButton_Click and by the Shift+Space insert.
        /// </summary>
        private void TxB_SearchField_TextChanged(object sender, TextChangedEventArgs e)
        {
            _searchTimer.Stop();
            _searchTimer.Start();
        }

        /// <summary>
        /// A blank or whitespace-only query clears both filters instead of filtering.
        /// </summary>
        private void PerformSearch(string query)
        {
            if (query.Trim() == string.Empty)
            {
                UpdateViewList(true);
                ClearSearchButton.Visibility = Visibility.Collapsed;
                return;
            }

            var filteredList = new List<N_IgnoredWords>();
            var view = ActiveTab == 0 ? WordsView : IgnoresView;
            filteredList = view.Cast<N_IgnoredWords>().Where(x => x.word.Contains(query)).ToList();
            if (ActiveTab == 0)
            {
                // Filters only the active tab's view; the other tab keeps its earlier filter until
                // the query is cleared. string.Contains compares ordinally and is case-sensitive.
                WordsView.Filter = item => ((N_IgnoredWords)item).word.Contains(query);
            }
            else
            {
                IgnoresView.Filter = item => ((N_IgnoredWords)item).word.Contains(query);
            }


            // Refreshes both views so each applies its current Filter.
            WordsView.Refresh();
            IgnoresView.Refresh();

            // Passing true makes an empty list report HasEmptySearchResult instead of IsBlank.
            UpdateTabStateBasedOnSelection(ActiveTab, true);

            HandleVisibility();

            ClearSearchButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Setting Text also restarts the search timer, so PerformSearch runs 300 ms later with an
        /// empty query and clears the filters again.
        /// </summary>
        private void ClearSearchButton_Click(object sender, RoutedEventArgs e)
        {
            TxB_SearchField.Text = string.Empty;
            UpdateViewList(true);
            ClearSearchButton.Visibility = Visibility.Collapsed;
        }
        private void SearchTimer_Tick(object sender, EventArgs e)
        {
            // Stops first so the timer fires once per pause instead of repeating every 300 ms.
            _searchTimer.Stop();
            PerformSearch(TxB_SearchField.Text);
        }

        /// <summary>
        /// Reacts only to endOfDetection: the footer, which holds the status and messages, is
        /// collapsed while it is false and shown when it is true.
        /// </summary>
        private void MainPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "endOfDetection")
            {
                bool _endOfDetection = ((MainPanel)sender).endOfDetection;

                if (!_endOfDetection)
                {
                    footerGrid.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    footerGrid.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// With isSearch true, both filters are cleared before refreshing, and an empty list may
        /// report HasEmptySearchResult. The catch swallows any failure, leaving the earlier states
        /// in place.
        /// </summary>
        private void UpdateViewList(bool isSearch)
        {
            try
            {
                if (isSearch)
                {
                    WordsView.Filter = null;
                    IgnoresView.Filter = null;
                }

                WordsView.Refresh();
                IgnoresView.Refresh();

                // Focus moves to the search box only when at least one tab has items.
                if (WordList.Count > 0 || IgnoreList.Count > 0)
                {
                    this.TxB_SearchField.Focus();
                }

                UpdateTabStateBasedOnSelection(0, isSearch);
                UpdateTabStateBasedOnSelection(1, isSearch);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// With collapse true, only the waiting message shows. Otherwise the active tab picks one
        /// footer panel: none checked shows the total count, all checked shows the all-selected
        /// text, and anything between shows the selected count. For example, 5 items with 2 checked
        /// show the selected panel bound to SelectedItems = 2, and an empty list (0 checked) shows
        /// the count panel.
        /// </summary>
        private void HandleVisibility(Boolean collapse = false)
        {
            if (collapse)
            {
                WaitingMsg.Visibility = Visibility.Visible;
                selectedItems.Visibility = Visibility.Collapsed;
                AllItems.Visibility = Visibility.Collapsed;
                ItemsCount.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (ActiveTab == 0)
                {
                    WaitingMsg.Visibility = Visibility.Collapsed;

                    // The delete button shows only while the active list has items.
                    deleteBtn.Visibility = WordList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                    if (SelectedWordItems == 0)
                    {
                        selectedItems.Visibility = Visibility.Collapsed;
                        AllItems.Visibility = Visibility.Collapsed;
                        ItemsCount.Visibility = Visibility.Visible;
                    }
                    else if (SelectedWordItems == WordList.Count)
                    {
                        selectedItems.Visibility = Visibility.Collapsed;
                        ItemsCount.Visibility = Visibility.Collapsed;
                        AllItems.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ItemsCount.Visibility = Visibility.Collapsed;
                        AllItems.Visibility = Visibility.Collapsed;
                        selectedItems.Visibility = Visibility.Visible;
                    }
                }

                if (ActiveTab == 1)
                {
                    WaitingMsg.Visibility = Visibility.Collapsed;

                    deleteBtn.Visibility = IgnoreList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                    if (SelectedIgnoreItems == 0)
                    {
                        selectedItems.Visibility = Visibility.Collapsed;
                        AllItems.Visibility = Visibility.Collapsed;
                        ItemsCount.Visibility = Visibility.Visible;
                    }
                    else if (SelectedIgnoreItems == IgnoreList.Count)
                    {
                        selectedItems.Visibility = Visibility.Collapsed;
                        ItemsCount.Visibility = Visibility.Collapsed;
                        AllItems.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ItemsCount.Visibility = Visibility.Collapsed;
                        AllItems.Visibility = Visibility.Collapsed;
                        selectedItems.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every checked item of the active tab after a confirmation dialog. The header
        /// button and each row button share this handler: a row button's DataContext is its item,
        /// while the header button inherits the page as DataContext.
        /// </summary>
        private async void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            Button delBtn = sender as Button;

            // Saved so a cancelled dialog restores the exact state; IsDisabled blocks the lists,
            // search box and delete button meanwhile.
            var temp = CurrentPageState;

            CurrentPageState = UIState.IsDisabled;

            string delMsg = "آیا مطمئن هستید؟";

            var msgBox = new Windows.CustomMessageBox(delMsg);
            var result = await this.ShowCustomDialog(msgBox);

            if (result == false)
            {
                CurrentPageState = temp;
                return;
            }

            if (result == true)
            {
                try
                {
                    // Checking the row's item adds it to whatever is already checked, so a row
                    // delete also removes the other checked items.
                    if (delBtn.DataContext != this)
                    {
                        var IW = (N_IgnoredWords)delBtn.DataContext;
                        IW.IsChecked = true;
                    }

                    List<Int32> SelectedWordsID = new List<Int32>();
                    List<Int32> SelectedIgnoresID = new List<Int32>();
                    // Removal targets the active document's id and "0", the same id that marks
                    // words as being in all documents.
                    List<string> docIDs = new List<string>() { SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID.ToString(), "0" };

                    // Iterates the whole collection, so checked items hidden by the search filter
                    // are deleted too.
                    var sourceList = ActiveTab == 0 ? WordList : IgnoreList;

                    foreach (N_IgnoredWords _IW in sourceList)
                    {
                        if (_IW.IsChecked)
                        {
                            if (ActiveTab == 1)
                            {
                                if (!SelectedIgnoresID.Contains(_IW.id)) SelectedIgnoresID.Add(_IW.id);
                            }
                            else
                            {
                                // Ignored items shown in the word tab go to the ignore removal
                                // call; plain words go to the word removal call.
                                if (_IW.ignore_word)
                                {
                                    if (!SelectedIgnoresID.Contains(_IW.id)) SelectedIgnoresID.Add(_IW.id);
                                }
                                else
                                {
                                    if (!SelectedWordsID.Contains(_IW.id)) SelectedWordsID.Add(_IW.id);
                                }
                            }
                        }
                    }

                    IgnoreUtils user = new IgnoreUtils();

                    // Starting at NoContent means a call that is not made cannot fail the success
                    // test below.
                    var response1 = System.Net.HttpStatusCode.NoContent;
                    var response2 = System.Net.HttpStatusCode.NoContent;
                    bool called1 = false;
                    bool called2 = false;

                    if (SelectedIgnoresID.Count > 0)
                    {
                        // The last argument is false for ignored ids and true for word ids.
                        response1 = await user.RemoveFromIgnoreList(SelectedIgnoresID, docIDs, false);
                        called1 = true;
                    }

                    if (SelectedWordsID.Count > 0)
                    {
                        response2 = await user.RemoveFromIgnoreList(SelectedWordsID, docIDs, true);
                        called2 = true;
                    }

                    var msg = "";

                    // Success needs every call that was made to return NoContent. For example,
                    // with only words selected and the word call returning NoContent, response1
                    // keeps its initial NoContent and the page reloads.
                    if (response1 == System.Net.HttpStatusCode.NoContent && response2 == System.Net.HttpStatusCode.NoContent)
                    {
                        msg = "حذف انجام شد.";

                        // Runs only on full success and before the reload.
                        mainPanel.ResetTotalError();

                        // The reload rebuilds both lists from the server, clears the checks and
                        // recomputes the states.
                        await InitializeInterface();
                    }
                    else if ((response1 != System.Net.HttpStatusCode.NoContent || response2 != System.Net.HttpStatusCode.NoContent) && called1 && called2)
                    {
                        // Reached only when both calls were made and at least one failed; a single
                        // failed call falls to the else branch and its general error message.
                        msg = "حذف برخی موارد با خطا مواجه شد!";
                        // The items stay checked, so the delete can be tried again.
                        CurrentPageState = UIState.HasCheckdItem;

                    }
                    else
                    {
                        msg = "خطا در حذف!";
                        CurrentPageState = UIState.HasCheckdItem;
                    }

                    // Uses the default clear after 4 seconds.
                    ShowMessage(msg);
                }
                catch (HttpResponseException hrex)
                {
                    ShowMessage("خطا در حذف واژه از واژه\u200Cهای من");
                    Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:deleteBtn_Click:HttpResponseException", hrex);
                    CurrentPageState = temp;
                }
                catch (HttpRequestException hex)
                {
                    // Unlike the other catches, this message is kept until something replaces it.
                    ShowMessage("خطا در برقراری ارتباط با سرور", false);
                    Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:deleteBtn_Click:HttpRequestException", hex);
                    CurrentPageState = temp;
                }
                catch (Exception ex)
                {
                    ShowMessage("خطا در حذف واژه از واژه\u200Cهای من");
                    Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:deleteBtn_Click:Exception", ex);
                    CurrentPageState = temp;
                }
            }
        }

        /// <summary>
        /// On a true dialog result the lists reload; any exception, including one from the dialog,
        /// is swallowed.
        /// </summary>
        private async void AddWordBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new Belvenix.Windows.AddtoDic(uniquePanelId);
                bool? result = await this.ShowCustomDialog(dialog);
                if (result == true)
                {
                    await InitializeInterface();
                    ShowMessage("واژهٔ مورد نظر به فهرست واژه\u200Cهای من اضافه شد.");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Passes the row's item to the dialog for editing; the button is enabled only while at
        /// most one item is checked, through the Enabled binding.
        /// </summary>
        private async void EditWordBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button editBtn = sender as Button;
                var IW = (N_IgnoredWords)editBtn.DataContext;

                var dialog = new Belvenix.Windows.AddtoDic(uniquePanelId, IW);
                bool? result = await this.ShowCustomDialog(dialog);
                if (result == true)
                {
                    await InitializeInterface();
                    ShowMessage("واژهٔ مورد نظر ویرایش شد.");

                    // Unlike adding, editing also resets the main panel's error total after the
                    // reload.
                    mainPanel.ResetTotalError();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked of the header box. Every item in the active tab's
        /// whole collection, filtered or not, gets the box's value, and each change runs the item
        /// handler that recomputes the tab state.
        /// </summary>
        private void ChkBxAll_Changed(object sender, RoutedEventArgs e)
        {
            var sourceCheckBox = sender as CheckBox;

            if (sourceCheckBox == null)
                return;

            // A null IsChecked is not equal to true, so an indeterminate box counts as unchecked.
            bool? val = sourceCheckBox.IsChecked == true;

            var sourceList = ActiveTab == 0 ? WordList : IgnoreList;
            foreach (var IW in sourceList)
            {
                IW.IsChecked = (bool)val;
            }

            if (ActiveTab == 0)
                OnPropertyChanged(nameof(this.SelectedWordItems));
            else
                OnPropertyChanged(nameof(this.SelectedIgnoreItems));
        }

        /// <summary>
        /// Maps a state to controls for the active tab, then refreshes the footer. The first three
        /// checks are separate ifs and the last three form one else-if chain; each state matches
        /// one branch.
        /// </summary>
        private void UpdateUI(UIState state)
        {

            if (state == UIState.HasCheckdItem)
            {
                lvWords.IsEnabled = true;
                lvIgnore.IsEnabled = true;

                // The Unchecked handler is detached while clearing the header box; attached,
                // ChkBxAll_Changed would uncheck every item and wipe the partial selection that
                // produced this state.
                ChkBxAll.Unchecked -= ChkBxAll_Changed;
                ChkBxAll.IsChecked = false;
                ChkBxAll.Unchecked += ChkBxAll_Changed;

                ChkBxAll.IsEnabled = true;
                deleteBtn.IsEnabled = true;
                TxB_SearchField.IsEnabled = true;
                ChkBxAll.Visibility = Visibility.Visible;
                lblAll.Visibility = Visibility.Visible;

                NoResult_State.Visibility = Visibility.Collapsed;
                Blank_State.Visibility = Visibility.Collapsed;

                TxB_SearchField.Visibility = Visibility.Visible;
                // Row 3 holds the search box; IsBlank sets its height to 0 and the other states
                // restore Auto.
                MainGrid.RowDefinitions[3].Height = GridLength.Auto;

                lvWords.Visibility = ActiveTab == 0 ? Visibility.Visible : Visibility.Collapsed;
                lvIgnore.Visibility = ActiveTab == 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            if (state == UIState.AllItemChecked)
            {
                lvWords.IsEnabled = true;
                lvIgnore.IsEnabled = true;
                // Setting true with the Checked handler attached runs ChkBxAll_Changed, which sets
                // true on items that are already all checked.
                ChkBxAll.IsChecked = true;
                ChkBxAll.IsEnabled = true;
                deleteBtn.IsEnabled = true;
                TxB_SearchField.IsEnabled = true;
                ChkBxAll.Visibility = Visibility.Visible;
                lblAll.Visibility = Visibility.Visible;

                TxB_SearchField.Visibility = Visibility.Visible;
                MainGrid.RowDefinitions[3].Height = GridLength.Auto;

                NoResult_State.Visibility = Visibility.Collapsed;
                Blank_State.Visibility = Visibility.Collapsed;

                lvWords.Visibility = ActiveTab == 0 ? Visibility.Visible : Visibility.Collapsed;
                lvIgnore.Visibility = ActiveTab == 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            if (state == UIState.NoItemCheckd)
            {
                lvWords.IsEnabled = true;
                lvIgnore.IsEnabled = true;
                deleteBtn.IsEnabled = false;
                ChkBxAll.IsEnabled = true;
                // If the box was checked, its Unchecked handler runs and sets every item false,
                // which matches the zero-checked state.
                ChkBxAll.IsChecked = false;
                TxB_SearchField.IsEnabled = true;
                lblAll.Visibility = Visibility.Visible;

                NoResult_State.Visibility = Visibility.Collapsed;
                Blank_State.Visibility = Visibility.Collapsed;

                TxB_SearchField.Visibility = Visibility.Visible;
                MainGrid.RowDefinitions[3].Height = GridLength.Auto;

                ChkBxAll.Visibility = Visibility.Visible;

                lvWords.Visibility = ActiveTab == 0 ? Visibility.Visible : Visibility.Collapsed;
                lvIgnore.Visibility = ActiveTab == 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            if (state == UIState.IsBlank)
            {
                deleteBtn.IsEnabled = false;

                Blank_State.Visibility = Visibility.Visible;
                NoResult_State.Visibility = Visibility.Collapsed;

                TxB_SearchField.Visibility = Visibility.Collapsed;
                MainGrid.RowDefinitions[3].Height = new GridLength(0);
                ChkBxAll.Visibility = Visibility.Collapsed;
                lblAll.Visibility = Visibility.Collapsed;

                lvWords.Visibility = Visibility.Collapsed;
                lvIgnore.Visibility = Visibility.Collapsed;
            }

            else if (state == UIState.HasEmptySearchResult)
            {
                TxB_SearchField.IsEnabled = true;
                deleteBtn.IsEnabled = false;

                NoResult_State.Visibility = Visibility.Visible;
                Blank_State.Visibility = Visibility.Collapsed;

                TxB_SearchField.Visibility = Visibility.Visible;
                MainGrid.RowDefinitions[3].Height = GridLength.Auto;
                ChkBxAll.Visibility = Visibility.Collapsed;
                lblAll.Visibility = Visibility.Collapsed;

                lvWords.Visibility = Visibility.Collapsed;
                lvIgnore.Visibility = Visibility.Collapsed;
            }

            else if (state == UIState.HasResult)
            {
                lvWords.IsEnabled = true;
                lvIgnore.IsEnabled = true;
                TxB_SearchField.IsEnabled = true;
                ChkBxAll.IsChecked = false;

                NoResult_State.Visibility = Visibility.Collapsed;
                Blank_State.Visibility = Visibility.Collapsed;

                TxB_SearchField.Visibility = Visibility.Visible;
                MainGrid.RowDefinitions[3].Height = GridLength.Auto;

                ChkBxAll.Visibility = Visibility.Visible;
                lblAll.Visibility = Visibility.Visible;

                lvWords.Visibility = ActiveTab == 0 ? Visibility.Visible : Visibility.Collapsed;
                lvIgnore.Visibility = ActiveTab == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (state == UIState.IsDisabled)
            {
                // Only turns off input; visibility stays as the earlier state drew it.
                TxB_SearchField.IsEnabled = false;

                lvWords.IsEnabled = false;
                lvIgnore.IsEnabled = false;
                ChkBxAll.IsEnabled = false;
                deleteBtn.IsEnabled = false;
            }

            // Runs for every state so the footer panel follows the new counts.
            this.HandleVisibility();

        }

        /// <summary>
        /// Callers do not wait for this. With needToClear, the text is replaced after 4 seconds.
        /// </summary>
        private async void ShowMessage(string msg, Boolean needToClear = true)
        {
            TxtBlock_msg.Content = msg;

            if (needToClear)
            {
                await Task.Delay(4000);
                // msgGrid is the status grid the Label holds in XAML; putting it back restores the
                // waiting, count and selection panels that HandleVisibility toggles.
                TxtBlock_msg.Content = msgGrid;
            }
        }

        /// <summary>
        /// Places the dialog from the page's screen origin and actual size over the current
        /// document's active window; any exception is logged and returns false, the same as a
        /// cancelled dialog.
        /// </summary>
        private async Task<bool?> ShowCustomDialog(Window dlg)
        {
            try
            {
                var customDlg = new Belvenix.Utils.CustomDialog();

                var screenPos = this.PointToScreen(new Point(0, 0));

                var source = PresentationSource.FromVisual(this);

                var curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
                
                return await customDlg.ShowCustomDialog(curDoc.ActiveWindow, dlg, source, screenPos, this.ActualWidth, this.ActualHeight);
            }
            catch (Exception exp)
            {
                Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelIgnore:ShowCustomDialog", exp);
            }

            return false;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Router.NavigateTo(PanelType.MainPanel, this.uniquePanelId);
        }

        /// <summary>
        /// Escape does the same as the back button: it routes to the main panel with this panel's
        /// id.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Router.NavigateTo(PanelType.MainPanel, this.uniquePanelId);
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Windows.ModalHelp(ShowHelpDlg.Ignore);
            // Not awaited, like the help shown on load.
            _ = this.ShowCustomDialog(dlg);
        }

        /// <summary>
        /// Shift+Space inserts U+200C, the zero-width non-joiner, at the caret instead of a space,
        /// and Handled stops the space. For example, with the caret at 3 in a 5-character text, the
        /// result has 6 characters and the caret moves to 4. Selected text is kept, not replaced.
        /// </summary>
        private void TxB_SearchField_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    e.Handled = true;

                    TextBox txtbox = (TextBox)sender;
                    int cursorPosition = txtbox.SelectionStart;

                    // Assigning Text raises TextChanged, so the search timer restarts.
                    txtbox.Text = txtbox.Text.Insert(cursorPosition, "\u200C"); 
                    txtbox.SelectionStart = cursorPosition + 1;
                    
                }
            }
        }
    }
}
