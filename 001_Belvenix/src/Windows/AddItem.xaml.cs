/*
 * Shows a searchable multi-select list of either installed font families or the panel document's
 * style names, and returns the items the user picks. The constructor fills the full list through
 * loadSystemFonts. For documents saved in the XML format, it also pulls the font or style names
 * found in the document's markup, and the checkbox switches RefreshList between these two sources.
 * Typing restarts a short timer, and only when the timer fires is the list filtered and re-sorted
 * into ViewList, which the list box shows. OK copies the selection into SelectedItems and sets Tag
 * to true, while Cancel sets Tag to false.
 */
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Belvenix.Panels;
using Belvenix.Services;
using Belvenix.Singleton;
using static Belvenix.Singleton.SingletonGlobal;

namespace Belvenix.Windows
{
    /// <summary>
    /// Interaction logic for AddItem.xaml
    /// </summary>
    public partial class AddItem : Window, INotifyPropertyChanged
    {
        // Search Delay
        private DispatcherTimer _searchTimer;
        /// <summary>
        /// Quiet period after the last keystroke before filtering runs. Each TextChanged restarts
        /// the timer, so typing several characters within 300 ms causes a single refresh.
        /// </summary>
        private const int SearchDelayMilliseconds = 300;

        // Indicates whether the dialog is for fonts (true) or styles (false)
        private bool _isFontMode;

        /// <summary>
        /// Gets/Sets Root Font Size
        /// </summary>
        public double RootFontSize { get => _rootFontSize; set { _rootFontSize = value; OnPropertyChanged(nameof(RootFontSize)); } }
        /// <summary>
        /// The field initializer runs before the constructor body, so the window FontSize bound to
        /// RootFontSize already has its value when the binding is first read.
        /// </summary>
        double _rootFontSize = BelvenixAddin.GetRootFontSize();

        public event PropertyChangedEventHandler PropertyChanged;

        // Source list: string of all fonts name
        private List<string> SourceList { get; set; } = new List<string>();

        // List for display
        public ObservableCollection<string> ViewList { get; set; } = new ObservableCollection<string>();

        // Items Added
        public ObservableCollection<string> AddedItems { get; set; } = new ObservableCollection<string>();

        // Final output.
        public List<string> SelectedItems { get; private set; }

        // for validate
        public int SelectedItemsCount { get => _SelectedItemsCount; set { _SelectedItemsCount = value; OnPropertyChanged(nameof(SelectedItemsCount)); } }
        /// <summary>
        /// Backing value for the count bound in XAML. A value of 0 disables the OK button through a
        /// DataTrigger.
        /// </summary>
        int _SelectedItemsCount { get; set; } = 0;


        // Additional lists for storing items in use
        private List<string> _allSystemFonts = new List<string>();
        private List<string> _allSystemStyles = new List<string>();
        /// <summary>
        /// Names found in the document's markup. They stay empty unless the document is saved in
        /// the XML format, and only the list for the current mode is filled.
        /// </summary>
        private List<string> _documentFonts = new List<string>();
        private List<string> _documentStyles = new List<string>();
        // The panel's document, whose styles the style mode lists.
        private NetOffice.WordApi.Document _document;

        // Show only used items settings
        private bool _showOnlyUsedFonts = false;
        /// <summary>
        /// RefreshList reads only the flag that matches _isFontMode. The other flag stays false for
        /// the dialog's lifetime.
        /// </summary>
        private bool _showOnlyUsedStyles = false;
        /// <summary>
        /// addedFonts holds names already chosen. They are copied into AddedItems and left out of
        /// the full list. uniquePanelId selects the task pane whose current document is read for
        /// the used-items list.
        /// </summary>
        public AddItem(List<string> addedFonts, string uniquePanelId, bool isFontMode)
        {
            InitializeComponent();

            this.DataContext = this;
            var document = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            _document = document;
            // Only XML-format saves are parsed through WordOpenXML and enable the used-items
            // checkbox. For any other format the checkbox stays unchecked and disabled, so the
            // full list is the only source.
            bool isDOCX = document.SaveFormat == (int)NetOffice.WordApi.Enums.WdSaveFormat.wdFormatXMLDocument;

            _isFontMode = isFontMode;

            if (addedFonts != null)
            {
                foreach (var font in addedFonts)
                {
                    AddedItems.Add(font);
                }
            }

            // Initialize search delay timer.
            _searchTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(SearchDelayMilliseconds)
            };
            _searchTimer.Tick += _searchTimer_Tick;

            // Set UI texts based on mode
            WndLabel.Content = _isFontMode ? "افزودن فونت" : "افزودن استایل";
            lblUsedFontsCheckBox.Content = _isFontMode ? "فونت\u200Cهای متن" : "استایل\u200Cهای متن";

            // Must run after _isFontMode is set, since it branches on it. It also fills ViewList,
            // so the list shows entries before any search.
            loadSystemFonts();
            if (isDOCX)
            {
                // A markup that cannot be read leaves the used-items list empty.
                if (_isFontMode)
                    _documentFonts = GetUsedFontsFromWord(document) ?? new List<string>();
                else
                    _documentStyles = GetUsedStylesFromWord(document) ?? new List<string>();
            }

            // Order matters here. The document list is filled above, because setting IsChecked to
            // true raises Checked, which calls RefreshList and shows the document names. When
            // isDOCX is false the checkbox is already unchecked, so no event fires and the list
            // from loadSystemFonts remains.
            UsedFontsCheckBox.IsChecked = isDOCX;
            UsedFontsCheckBox.IsEnabled = isDOCX;
        }

        private void _searchTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot. Without it, the same search would repeat
            // every 300 ms.
            _searchTimer.Stop();
            PerformSearch(TxB_SearchField.Text);
        }

        private void PerformSearch(string query)
        {

            RefreshList(query);
        }

        // Button to Clear search text
        private void ClearSearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting Text raises TextChanged, which restarts the timer. A second, identical
            // refresh therefore follows 300 ms after this immediate one.
            TxB_SearchField.Text = string.Empty;
            RefreshList("");
        }

        // invoke ProeprtyCHange
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// Rebuilds the view from scratch. It picks the document or full list by mode and checkbox,
        /// keeps items that contain the query as a case-insensitive substring, and sorts them.
        /// Example: query "ab" keeps "XAbc" and "ab" but not "a b". A blank or whitespace-only
        /// query keeps everything and hides the clear button.
        /// </summary>
        private void RefreshList(string query = "")
        {
            IEnumerable<string> filtered;

            if (_isFontMode)
            {
                filtered = _showOnlyUsedFonts ? _documentFonts : _allSystemFonts;
            }
            else
            {
                filtered = _showOnlyUsedStyles ? _documentStyles : _allSystemStyles;
            }

            if (!string.IsNullOrWhiteSpace(query))
            {
                filtered = filtered.Where(x => x.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
                ClearSearchButton.Visibility = Visibility.Visible;
            }
            else
            {
                ClearSearchButton.Visibility = Visibility.Hidden;
            }

            // Clearing and refilling the same collection raises change notifications for the list
            // box and the count bound to ViewList.Count. Removed items also drop out of the list
            // box selection, so a refresh resets the selection.
            ViewList.Clear();
            foreach (var item in filtered.OrderBy(x => x))
            {
                ViewList.Add(item);
            }

            // Points the list box at whatever collection ViewList refers to now. In style mode
            // loadSystemFonts swaps ViewList for a new instance, and this keeps the box on the one
            // just filled.
            listBox.ItemsSource = ViewList;
        }
        /// <summary>
        /// Gathers the w:val of every paragraph, run and table style reference in the document's
        /// markup, merged case-insensitively and sorted. The style identifiers written there are
        /// turned into the names their w:style definitions give. Any exception, such as
        /// unparsable XML, is logged and null is returned.
        /// </summary>
        private List<string> GetUsedStylesFromWord(NetOffice.WordApi.Document document)
        {
            try
            {
                var usedStyles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // WordOpenXML gives the whole document as one flat XML string, so Descendants
                // reaches matching elements in every part the string contains, not only the body
                // text.
                string wordOpenXML = document.WordOpenXML;
                XDocument xDoc = XDocument.Parse(wordOpenXML);
                XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                var styleNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var style in xDoc.Descendants(w + "style"))
                {
                    var id = style.Attribute(w + "styleId")?.Value;
                    var name = style.Element(w + "name")?.Attribute(w + "val")?.Value;
                    if (id != null && name != null)
                        styleNames[id] = name;
                }

                // Paragraph Styles
                foreach (var pStyle in xDoc.Descendants(w + "pStyle"))
                {
                    var styleName = pStyle.Attribute(w + "val")?.Value;
                    if (!string.IsNullOrWhiteSpace(styleName))
                        usedStyles.Add(styleName);
                }

                // Character Styles
                foreach (var rStyle in xDoc.Descendants(w + "rStyle"))
                {
                    var styleName = rStyle.Attribute(w + "val")?.Value;
                    if (!string.IsNullOrWhiteSpace(styleName))
                        usedStyles.Add(styleName);
                }

                // Table Styles
                foreach (var tblStyle in xDoc.Descendants(w + "tblStyle"))
                {
                    var styleName = tblStyle.Attribute(w + "val")?.Value;
                    if (!string.IsNullOrWhiteSpace(styleName))
                        usedStyles.Add(styleName);
                }

                return usedStyles
                    .Select(s => styleNames.TryGetValue(s, out var name) ? name : s)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(s => s)
                    .ToList();
            }
            catch (Exception ex)
            {
                Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelSetting-AddItem:GetUsedStylesFromWord", ex, "", "", false);
                return null;
            }
        }
        /// <summary>
        /// Collects names from all four script slots of every w:rFonts element, so a run that uses
        /// one font for Latin and another for complex script contributes both. Example: ascii="A",
        /// cs="B", eastAsia="+x" yields A and B. Errors are logged and null is returned.
        /// </summary>
        private List<string> GetUsedFontsFromWord(NetOffice.WordApi.Document document)
        {
            try
            {
                var usedFonts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                string wordOpenXML = document.WordOpenXML;
                XDocument xDoc = XDocument.Parse(wordOpenXML);
                XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

                foreach (var rFonts in xDoc.Descendants(w + "rFonts"))
                {
                    AddFont(usedFonts, rFonts.Attribute(w + "ascii")?.Value);
                    AddFont(usedFonts, rFonts.Attribute(w + "hAnsi")?.Value);
                    AddFont(usedFonts, rFonts.Attribute(w + "cs")?.Value);
                    AddFont(usedFonts, rFonts.Attribute(w + "eastAsia")?.Value);
                }

                // Sorting uses the default culture-aware string comparison, so the order can
                // differ from ordinal order for non-Latin names.
                return usedFonts
                    .Where(f => !string.IsNullOrWhiteSpace(f) && !f.StartsWith("+"))
                    .OrderBy(f => f)
                    .ToList();
            }
            catch (Exception ex)
            {
                Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelSetting-AddItem:GetUsedFontsFromWord", ex, "", "", false);
                return null;
            }
        }

        /// <summary>
        /// Trims before adding, so " A " and "A" merge. The set's case-insensitive comparer also
        /// merges "a" with "A" and keeps whichever spelling was added first.
        /// </summary>
        private void AddFont(HashSet<string> fonts, string fontName)
        {
            if (string.IsNullOrWhiteSpace(fontName))
                return;

            if (fontName.StartsWith("+"))
                return;

            fonts.Add(fontName.Trim());
        }

        /// <summary>
        /// Fills the full list for the current mode, minus names in AddedItems, and shows it at
        /// once. The AddedItems check is exact and case-sensitive, while Distinct afterwards merges
        /// names that differ only in case.
        /// </summary>
        private void loadSystemFonts()
        {
            if (_isFontMode)
            {
                try
                {
                    // InstalledFontCollection lists the installed font families through GDI+, and
                    // each family contributes its Name.
                    InstalledFontCollection installedFontCollection = new InstalledFontCollection();
                    FontFamily[] fontFamilies = installedFontCollection.Families;
                    installedFontCollection.Dispose();
                    _allSystemFonts.Clear();
                    foreach (FontFamily fontFamily in fontFamilies)
                    {
                        if (!AddedItems.Contains(fontFamily.Name))
                            _allSystemFonts.Add(fontFamily.Name);
                    }
                    _allSystemFonts = _allSystemFonts
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .OrderBy(x => x)
                        .ToList();
                    SourceList = new List<string>(_allSystemFonts);
                    ViewList.Clear();
                    foreach (var item in _allSystemFonts)
                    {
                        ViewList.Add(item);
                    }
                    listBox.ItemsSource = ViewList;
                }
                catch (Exception ex)
                {
                    Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelSetting-AddItem:loadSystemFonts_isFontMode", ex, "", "", false);
                }
            }
            else
            {
                try
                {
                    _allSystemStyles.Clear();
                    // In style mode, candidates come from the Styles collection of the
                    // panel's document, using each style's localized name.
                    var paragraphStyles = _document.Styles
                        .Cast<NetOffice.WordApi.Style>();
                    foreach (NetOffice.WordApi.Style item in paragraphStyles)
                    {
                        if (!AddedItems.Contains(item.NameLocal))
                            _allSystemStyles.Add(item.NameLocal);
                    }
                    _allSystemStyles = _allSystemStyles
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .OrderBy(x => x)
                        .ToList();
                    SourceList = new List<string>(_allSystemStyles);
                    ViewList.Clear();
                    foreach (var item in _allSystemStyles)
                    {
                        ViewList.Add(item);
                    }
                    listBox.ItemsSource = ViewList;
                    // From here on, ViewList refers to a new collection copied from SourceList.
                    // The list box is pointed at it only when that list is non-empty.
                    ViewList = new ObservableCollection<string>(SourceList);
                    OnPropertyChanged(nameof(ViewList));
                    if (SourceList.Count > 0)
                    {
                        listBox.ItemsSource = ViewList;
                    }
                }
                catch (Exception ex)
                {
                    Belvenix.Services.ServiceAddInReporter.Instance.makeLog("PanelSetting-AddItem:loadSystemFonts!_isFontMode", ex, "", "", false);
                }
            }
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // Read from the list box at the moment OK is pressed, so it holds only items visible
            // in the current view. SelectedItems stays null when the dialog closes any other way.
            SelectedItems = listBox.SelectedItems.Cast<string>().ToList();
            Tag = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Tag = false;
            Close();
        }

        private void TxB_SearchField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stop followed by Start restarts the full interval, so the timer fires only after the
            // user pauses.
            _searchTimer.Stop();
            _searchTimer.Start();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes through DialogResult without setting Tag, so Tag stays null,
                // whereas Cancel sets it to false.
                this.DialogResult = false;
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection count drives both the OK button, which is disabled at 0 via XAML, and
            // which count panel shows. With a selection, the selected count shows; otherwise, the
            // number of visible items shows.
            SelectedItemsCount = listBox.SelectedItems.Count;
            if (SelectedItemsCount > 0)
            {
                selectedItemsPnl.Visibility = Visibility.Visible;
                AllItemsPnl.Visibility = Visibility.Collapsed;
            }
            else
            {
                selectedItemsPnl.Visibility = Visibility.Collapsed;
                AllItemsPnl.Visibility = Visibility.Visible;
            }
        }

        private void UsedFontsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_isFontMode)
                _showOnlyUsedFonts = true;
            else
                _showOnlyUsedStyles = true;
            // Passing the current search text keeps the filter active when the source list
            // switches.
            RefreshList(TxB_SearchField.Text);
        }

        private void UsedFontsCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isFontMode)
                _showOnlyUsedFonts = false;
            else
                _showOnlyUsedStyles = false;
            RefreshList(TxB_SearchField.Text);
        }

        // Insert ZWNJ With Shift+Space
        private void TxB_SearchField_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    e.Handled = true;
                    int cursorPosition = ((TextBox)sender).SelectionStart;
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Insert(cursorPosition, "\u200C");
                    ((TextBox)sender).SelectionStart = cursorPosition + 1;
                }
            }
        }
    }
}
