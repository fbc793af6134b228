/*
 * Backs a settings page shown inside one document's task pane. It loads check toggles from
 * application-wide Settings.Default, and loads the save-error-list flag and the font and style
 * exclusion lists from the pane's FileSettings. Every pane-specific lookup goes through
 * SingletonGlobal.DicsTaskPane keyed by uniquePanelId, so that entry must exist before the
 * constructor runs. Fonts and styles live in two ObservableCollections bound to the list boxes,
 * and the add and delete buttons change them through modal dialogs. Escape or the back button
 * calls SaveSetting, which writes only the lists that changed, stores the toggles and routes to
 * the main panel.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using NetOffice.WordApi.Enums;
using Belvenix.Classes;
using Belvenix.Properties;
using Belvenix.Services;
using Belvenix.Singleton;
using Belvenix.Utils;
using Belvenix.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Threading;


namespace Belvenix.Panels
{
    /// <summary>
    /// Interaction logic for PanelSetting.xaml
    /// </summary>
    public partial class PanelSetting : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Win32 call that releases mouse capture for the current thread; ColorZone_MouseDown calls
        /// it on a left-button press.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

            

        /// <summary>
        /// Read once when the page is created; the root Grid binds TextElement.FontSize to
        /// RootFontSize, so all text inherits this size.
        /// </summary>
        private double _rootFontSize = BelvenixAddin.GetRootFontSize();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting this raises PropertyChanged, so the bound font size on the root grid updates
        /// without rebuilding the page.
        /// </summary>
        public double RootFontSize
        {
            get { return _rootFontSize; }
            set
            {
                _rootFontSize = value;
                OnPropertyChanged(nameof(RootFontSize));
            }
        }

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// Key into SingletonGlobal.DicsTaskPane that selects this document's pane, settings and
        /// main panel; it is also passed to ReadProperty, ModifyProperty and Router.
        /// </summary>
        string uniquePanelId;
        /// <summary>
        /// ItemsSource of listBoxFonts, so adding or removing entries updates the list at once;
        /// SaveSetting compares its contents with the stored font list.
        /// </summary>
        public ObservableCollection<string> lstFonts { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// ItemsSource of listBoxStyle, handled the same way as lstFonts but compared with the
        /// stored style list.
        /// </summary>
        public ObservableCollection<string> lstStyles { get; } = new ObservableCollection<string>();
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// InitializeComponent must run before TabViewEnable and InitializeControls touch named
        /// controls, and DataContext points the bindings to lstFonts, lstStyles and RootFontSize at
        /// this page. Any exception is logged and swallowed, which can leave a partly built page.
        /// </summary>
        public PanelSetting(string uniquePanelIdInit)
        {
            uniquePanelId = uniquePanelIdInit;
            try
            {
                InitializeComponent();
                Loaded += PanelSetting_Loaded;
                Unloaded += PanelSetting_Unloaded;
                // This is a static event, so PanelSetting_Unloaded removes the handler; otherwise
                // the add-in would keep a reference to this page and keep calling into it.
                BelvenixAddin.RibbonBtnChange += BelvenixAddin_RibbonBtnChange;
                TabViewEnable(0);
                DataContext = this;
                InitializeControls();
                listBoxFonts.SelectionChanged += ListBoxFonts_SelectionChanged;
                listBoxStyle.SelectionChanged += ListBoxStyle_SelectionChanged;
              
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelSetting:PanelSetting", ex, "","");
            }
        }

        /// <summary>
        /// Undoes the ribbon subscription made in the constructor and then calls ResetRibbonBtn.
        /// </summary>
        private void PanelSetting_Unloaded(object sender, RoutedEventArgs e)
        {
            BelvenixAddin.RibbonBtnChange -= BelvenixAddin_RibbonBtnChange;
            BelvenixAddin.ResetRibbonBtn();
        }

        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        // Set and monitor when item selection changes.
        private bool isUpdatingFontItems = false;
        /// <summary>
        /// This flag and isUpdatingFontItems are reentrancy guards. Each is set while the code
        /// itself changes a list box's selection or its select-all box, so the SelectionChanged and
        /// Checked/Unchecked handlers raised by that change return early instead of triggering each
        /// other again.
        /// </summary>
        private bool isUpdatingStyleItems = false;

        /// <summary>
        /// Item enabling comes from ReadProperty for the Emlayi and MSVB error types, and the three
        /// Emlayi-related items share one state. Check toggles come from Settings.Default, while
        /// SaveErrorList and both lists come from the pane's FileSettings.
        /// </summary>
        private void InitializeControls()
        {
            try
            {
                Item_Hamze.IsEnabled = BelvenixAddin.ReadProperty(ErrorType.Emlayi.ToString(), typeof(bool), uniquePanelId);
                Item_Peyvaste.IsEnabled = Item_Hamze.IsEnabled;
                Item_TakHarf.IsEnabled = Item_Hamze.IsEnabled;
                Item_EngMSVB.IsEnabled = BelvenixAddin.ReadProperty(ErrorType.MSVB.ToString(), typeof(bool), uniquePanelId);
                FileSettings settings = SingletonGlobal.DicsTaskPane[uniquePanelId].Settings;

                // One bool sets both radio buttons as opposites: true selects radio_Hamze_Nim and
                // false selects radio_Hamze_Shesh. SaveSetting writes back radio_Hamze_Nim's
                // state.
                radio_Hamze_Nim.IsChecked = Settings.Default.HamzeSetting;
                radio_Hamze_Shesh.IsChecked = !Settings.Default.HamzeSetting;
                toggle_takHarf.IsChecked = Settings.Default.TakHarfSetting;
                toggle_EngMosavab.IsChecked = Settings.Default.EngMSVBSetting;
                toggle_AutoCorrectAll.IsChecked = Settings.Default.AutoCorrectAllSetting;
                toggle_SaveErrorList.IsChecked = settings.SaveErrorList;
                // The toggle is only enabled when the document's SaveFormat equals
                // wdFormatXMLDocument; for any other format it shows the stored value but cannot
                // be changed.
                toggle_SaveErrorList.IsEnabled = ((NetOffice.WordApi._Document)SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document).SaveFormat == (int)
                WdSaveFormat.wdFormatXMLDocument;

                // Fonts
                // Font Settings to view
                List<string> myfonts = SingletonGlobal.DicsTaskPane[uniquePanelId].Settings.Fonts;
                
                for (int i = 0; i < myfonts.Count; i++)
                {
                    
                    // Entries of length 0 or 1 are not shown; for example, a stored list {"Arial",
                    // "", "X"} puts only Arial in the view.
                    if (myfonts[i].Length > 1)
                        lstFonts.Add(myfonts[i]);
                }

                // The same variable is reused for the style list, with the same length filter.
                myfonts = SingletonGlobal.DicsTaskPane[uniquePanelId].Settings.Styles;
                for (int i = 0; i < myfonts.Count; i++)
                {
                    
                    if (myfonts[i].Length > 1)
                        lstStyles.Add(myfonts[i]);
                }

            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelSetting:InitializeControls", ex, "","");
            }
        }

        /// <summary>
        /// Raised by the ribbon when a check type is switched on or off, and mirrors the enabling
        /// done in InitializeControls; other error types are ignored.
        /// </summary>
        private void BelvenixAddin_RibbonBtnChange(ErrorType Type, bool bEnable)
        {
            if (Type == ErrorType.Emlayi)
            {
                Item_Hamze.IsEnabled = bEnable;
                Item_Peyvaste.IsEnabled = bEnable;
                Item_TakHarf.IsEnabled = bEnable;
            }
            if (Type == ErrorType.MSVB)
            {
                Item_EngMSVB.IsEnabled = bEnable;
            }
        }

        /// <summary>
        /// Clears FlagReProcessBtn on the pane's main panel. When ShowSettingHelp is false, it
        /// waits one second and then shows the setting help dialog. Because the method is async
        /// void, exceptions are caught and logged here rather than reaching the caller.
        /// </summary>
        private async void PanelSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainPanel mainPanelObj = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;
                mainPanelObj.FlagReProcessBtn = false;
                bool bShowHelp = Belvenix.Properties.Settings.Default.ShowSettingHelp;
                if (!bShowHelp)
                {
                    await Task.Delay(1000);
                    ModalHelp helpWindow = new ModalHelp(ShowHelpDlg.Setting);
                    ShowDialog(helpWindow);
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelSetting:PanelSetting_Loaded", ex, "", "");
            }
        }

        /// <summary>
        /// Only a left-button press releases capture; other buttons are ignored.
        /// </summary>
        private void ColorZone_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                PanelSetting.ReleaseCapture();
            }
        }

        /// <summary>
        /// Each list is written only when CheckFontANDStyle reports a change, and each write also
        /// calls ResetTotalError. The stored list is rebuilt by splitting the same comma string
        /// that ModifyProperty receives under ListFont or ListStyle. If any step throws, the catch
        /// logs it and skips all later steps, including navigation.
        /// </summary>
        private void SaveSetting()
        {
            try
            {
                MainPanel mainPanelObj = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;
                string strFonts = CheckFontANDStyle(lstFonts.ToList(), SingletonGlobal.DicsTaskPane[uniquePanelId].Settings.Fonts);
                if (strFonts != "-1")
                {
                    SingletonGlobal.DicsTaskPane[uniquePanelId].Settings.Fonts = strFonts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    BelvenixAddin.ModifyProperty(AppConstants.CP_ListFont, strFonts, uniquePanelId);
                    mainPanelObj.ResetTotalError();
                }

                strFonts = CheckFontANDStyle(lstStyles.ToList(), SingletonGlobal.DicsTaskPane[uniquePanelId].Settings.Styles);
                if (strFonts != "-1")
                {
                    SingletonGlobal.DicsTaskPane[uniquePanelId].Settings.Styles = strFonts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    BelvenixAddin.ModifyProperty(AppConstants.CP_ListStyle, strFonts, uniquePanelId);
                    mainPanelObj.ResetTotalError();
                }

                // Written both through ModifyProperty and to the in-memory FileSettings, so later
                // reads of Settings in this pane see the new value.
                BelvenixAddin.ModifyProperty(AppConstants.CP_SaveErrors, toggle_SaveErrorList.IsChecked.Value, uniquePanelId);
                SingletonGlobal.DicsTaskPane[uniquePanelId].Settings.SaveErrorList = toggle_SaveErrorList.IsChecked.Value;
               
                Settings.Default["HamzeSetting"] = radio_Hamze_Nim.IsChecked.Value;
                Settings.Default["TakHarfSetting"] = toggle_takHarf.IsChecked.Value;
                Settings.Default["EngMSVBSetting"] = toggle_EngMosavab.IsChecked.Value;
                Settings.Default["AutoCorrectAllSetting"] = toggle_AutoCorrectAll.IsChecked.Value;
                // Persists the four application-wide values set through the indexer just above;
                // without this call they last only for the current process.
                Settings.Default.Save();
                // Refreshes error visibility on the main panel from its current TotalErrors, which
                // one of the list writes above may have just reset.
                mainPanelObj.ChangeErrorVisibility(mainPanelObj.TotalErrors);

                Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelSetting:SaveSetting", ex, "","");
            }
        }

        /// <summary>
        /// Joins the items with commas and compares the split result with the stored list, taking
        /// order into account. It returns the joined string when they differ and "-1" when they are
        /// equal. Example: items {"A","B"} give "A,B,", which splits to [A, B]; against stored [A,
        /// B] the result is "-1", and against [B, A] it is "A,B,". Empty items vanish in the split,
        /// and an item containing a comma splits into two entries.
        /// </summary>
        private string CheckFontANDStyle(List<string> listBoxFonts, List<string> beforeSave)
        {
            string strFonts = "";
            for (int i = 0; i < listBoxFonts.Count; i++)
            {
                strFonts += listBoxFonts[i];
                if (i < listBoxFonts.Count)
                    strFonts += ",";
            }
            List<string> AfterSave = strFonts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            bool IsTrue = beforeSave.SequenceEqual(AfterSave);
            if (!IsTrue)
                return strFonts;
            else
                return "-1";
        }

        /// <summary>
        /// Only persists Settings.Default; the handler changes no value itself.
        /// </summary>
        private void CheckBox_ParenthesisNoProcess_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.Save();
        }

        #region Event Handlers
        /// <summary>
        /// Index 0 shows the general list and 1 shows the exclusions grid; any other value behaves
        /// like 0. The active tab gets a 2-pixel bottom border, a #0097A7 foreground and font size
        /// 12, while the inactive tab gets no border, #96adb0 and size 11.
        /// </summary>
        private void TabViewEnable(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    stckVirastari.Visibility = Visibility.Visible;
                    GridNoProcess.Visibility = Visibility.Collapsed;
                    TabPublic.BorderThickness = new Thickness(0, 0, 0, 2);
                    TabPublic.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7"));
                    TabPublic.FontSize = 12;

                    TabNoProcess.BorderThickness = new Thickness(0);
                    TabNoProcess.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0"));
                    TabNoProcess.FontSize = 11;
                    break;
                case 1:
                    GridNoProcess.Visibility = Visibility.Visible;
                    stckVirastari.Visibility = Visibility.Collapsed;
                    TabNoProcess.BorderThickness = new Thickness(0, 0, 0, 2);
                    TabNoProcess.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7"));
                    TabNoProcess.FontSize = 12;

                    TabPublic.BorderThickness = new Thickness(0);
                    TabPublic.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0"));
                    TabPublic.FontSize = 11;
                    break;
                default:
                    stckVirastari.Visibility = Visibility.Visible;
                    GridNoProcess.Visibility = Visibility.Collapsed;
                    TabPublic.BorderThickness = new Thickness(0, 0, 0, 2);
                    TabPublic.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7"));
                    TabPublic.FontSize = 12;

                    TabNoProcess.BorderThickness = new Thickness(0);
                    TabNoProcess.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0"));
                    TabNoProcess.FontSize = 11;
                    break;

            }
        }

        private void TabNoProcess_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(1);
        }

        private void TabPublic_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(0);
        }

        /// <summary>
        /// Keeps the two radio buttons opposite in both directions. Setting the other button's
        /// IsChecked raises this handler once more, but that second pass assigns a value that
        /// already holds, so the exchange stops there.
        /// </summary>
        private void Radio_Changed(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;

            if (sender == radio_Hamze_Nim)
                radio_Hamze_Shesh.IsChecked = !radio_Hamze_Nim.IsChecked;

            else if (sender == radio_Hamze_Shesh)
                radio_Hamze_Nim.IsChecked = !radio_Hamze_Shesh.IsChecked;

        }

        /// <summary>
        /// Passes the current fonts to the AddItem dialog with true as its third argument (the
        /// style button passes false). On a true result it appends only selections not already
        /// present, so no duplicates are added. The guard flag stays raised while the select-all
        /// box is recomputed, so that box's handler does not change the selection.
        /// </summary>
        private async void AddFontBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new AddItem(lstFonts.ToList(), uniquePanelId, true);
                bool? result = await ShowDialog(dialog);


                if (result == true)
                {
                    foreach (string item in dialog.SelectedItems)
                    {
                        if (!lstFonts.Contains(item)) lstFonts.Add(item);
                    }
                    isUpdatingFontItems = true;
                    SelectAllFont.IsChecked = UpdateSelectAllCheckBox(listBoxFonts);
                    isUpdatingFontItems = false;
                }
            }
            catch (Exception ex)
            {

                ServiceAddInReporter.Instance.makeLog("PanelSetting:AddFontBtn_Click", ex, "","");
            }
        }

        /// <summary>
        /// Copies the selection before removing, because SelectedItems is a live view that changes
        /// as items leave lstFonts. It does nothing when no item is selected. Only an explicit
        /// false from the confirmation dialog cancels and clears the selection; true or null
        /// proceeds to removal.
        /// </summary>
        private async void DelFontBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> selectedItems = listBoxFonts.SelectedItems.Cast<string>().ToList();
                if (selectedItems.Count == 0)
                    return;
                
                
                
                    string delMsg = "آیا مطمئن هستید؟";
                CustomMessageBox msgBox = new CustomMessageBox(delMsg, AddinStrings.STR_MSG_BOX_CAPTION, false);
                bool? result = await ShowDialog(msgBox);
                if (result == false)
                {
                    listBoxFonts.SelectedItems.Clear();
                    return;
                }
                foreach (string item in selectedItems)
                {
                    lstFonts.Remove(item);
                }
                SelectAllFont.IsChecked = UpdateSelectAllCheckBox(listBoxFonts);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelSetting:DelFontBtn_Click", ex, "","");
            }
        }

        /// <summary>
        /// Same flow as DelFontBtn_Click but with no empty-selection check, so the confirmation
        /// dialog appears even when nothing is selected, and the removal loop then does nothing.
        /// </summary>
        private async void DelStyleSBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> selectedItems = listBoxStyle.SelectedItems.Cast<string>().ToList();
                string delMsg = "آیا مطمئن هستید؟";
                CustomMessageBox msgBox = new CustomMessageBox(delMsg, AddinStrings.STR_MSG_BOX_CAPTION, false);
                bool? result = await ShowDialog(msgBox);
                if (result == false)
                {
                    listBoxStyle.SelectedItems.Clear();
                    return;
                }
                foreach (string item in selectedItems)
                {
                    lstStyles.Remove(item);
                }
                SelectAllStyle.IsChecked = UpdateSelectAllCheckBox(listBoxStyle);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelSetting:DelStyleSBtn_Click", ex, "", "");
            }
                    
        }

        /// <summary>
        /// Mirrors AddFontBtn_Click for styles, passing false as AddItem's third argument and
        /// adding only styles not already in lstStyles.
        /// </summary>
        private async void AddStyleBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new AddItem(lstStyles.ToList(), uniquePanelId, false);
                bool? result = await ShowDialog(dialog);


                if (result == true)
                {
                    foreach (string item in dialog.SelectedItems)
                    {
                        if (!lstStyles.Contains(item)) lstStyles.Add(item);
                    }
                    isUpdatingStyleItems = true;
                    SelectAllStyle.IsChecked = UpdateSelectAllCheckBox(listBoxStyle);
                    isUpdatingStyleItems = false;
                }
            }
            catch (Exception ex)
            {

                ServiceAddInReporter.Instance.makeLog("PanelSetting:AddStyleBtn_Click", ex, "","");
            }
        }

        /// <summary>
        /// Hands CustomDialog.ShowCustomDialog the current document's active Word window, this
        /// page's presentation source, its top-left screen point and its actual size, then returns
        /// the dialog's nullable result.
        /// </summary>
        async Task<bool?> ShowDialog(System.Windows.Window dlg)
        {
            CustomDialog custDlg = new CustomDialog();
            Point screenPos = PointToScreen(new Point(0, 0));
            var source = PresentationSource.FromVisual(this);
            var curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            return await custDlg.ShowCustomDialog(((NetOffice.WordApi._Document)curDoc).ActiveWindow, dlg, source, screenPos, this.ActualWidth, this.ActualHeight);
        }
        #endregion

        /// <summary>
        /// Recomputes the select-all box after a selection change; while the flag is set, the box's
        /// Checked/Unchecked handler returns early instead of selecting or clearing all items.
        /// </summary>
        private void ListBoxFonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdatingFontItems) return;
            isUpdatingFontItems = true;
            SelectAllFont.IsChecked = UpdateSelectAllCheckBox(listBoxFonts);
            isUpdatingFontItems = false;
        }

        /// <summary>
        /// Same as ListBoxFonts_SelectionChanged, using the style list and its own guard flag.
        /// </summary>
        private void ListBoxStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdatingStyleItems) return;
            isUpdatingStyleItems = true;
            SelectAllStyle.IsChecked = UpdateSelectAllCheckBox(listBoxStyle);
            isUpdatingStyleItems = false;
        }
        // Take Care of Select  All CheckBox for Font 
        private void ChkBxAllFont_Changed(object sender, RoutedEventArgs e)
        {
            // Applies the select-all box to every item and then resets the box from the actual
            // selection. For example, checking it on an empty list selects nothing, and the box is
            // set back to false.
            if (isUpdatingFontItems) return;
            var cb = sender as CheckBox;
            isUpdatingFontItems = true;
            UpdateItemsWithCheckBoxAll(listBoxFonts, cb);
            isUpdatingFontItems = false;
            SelectAllFont.IsChecked = UpdateSelectAllCheckBox(listBoxFonts);
        }
        // Take Care of Select  All CheckBox for Style 
        private void ChkBxAllStyle_Changed(object sender, RoutedEventArgs e)
        {
            // Same as the font handler, using the style list and its own guard flag.
            if (isUpdatingStyleItems) return;
            CheckBox cb = sender as CheckBox;
            isUpdatingStyleItems = true;
            UpdateItemsWithCheckBoxAll(listBoxStyle, cb);
            isUpdatingStyleItems = false;
            SelectAllStyle.IsChecked = UpdateSelectAllCheckBox(listBoxStyle);
        }

        /// <summary>
        /// True only when every item is selected, and always false for an empty list. In
        /// single-selection mode only a one-item list with that item selected counts. Example: 3
        /// fonts with 2 selected give false, and with all 3 selected give true.
        /// </summary>
        private bool UpdateSelectAllCheckBox(ListBox lstbox)
        {
            int itemsCount = lstbox.Items.Count;
            if (itemsCount == 0)
                return false;
            else if (lstbox.SelectionMode == System.Windows.Controls.SelectionMode.Single)
            {
                return ((lstbox.SelectedIndex >= 0) && (itemsCount == 1));
            }
            else
                return lstbox.SelectedItems.Count == itemsCount;
        }

        /// <summary>
        /// A checked box selects all items; an unchecked or indeterminate box clears the selection.
        /// </summary>
        private void UpdateItemsWithCheckBoxAll(ListBox listBox, CheckBox checkBox)
        {
            if (checkBox.IsChecked == true)
            {
                listBox.SelectAll();
            }
            else
            {
                listBox.UnselectAll();
            }
        }

        /// <summary>
        /// Both ways back, this button and Escape, save; SaveSetting routes to the main panel once
        /// the settings are saved.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSetting();

        }

        /// <summary>
        /// Escape behaves like the back button; other keys are ignored.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SaveSetting();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T,
        /// checking each child before searching its subtree; returns null when no match is found.
        /// </summary>
        static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                else
                {
                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }
        /// <summary>
        /// Opens the same setting help dialog that PanelSetting_Loaded can show, but on demand and
        /// without the delay.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ModalHelp helpWindow = new ModalHelp(ShowHelpDlg.Setting);
            ShowDialog(helpWindow);
        }
    }
}
