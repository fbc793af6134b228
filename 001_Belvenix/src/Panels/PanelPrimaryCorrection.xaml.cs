/*
 * Tallies the open document's correctable errors into four category lists (orthography,
 * characters, digits, spacing) and lets the user switch subgroups on or off before opening the
 * correction dialog. Each list item holds a collection of error codes. The constructor and the
 * add, remove and dismiss handlers on mainPanel.TotalErrors put each error's code into the item
 * whose text matches that code's group in localUsersSetting. A category's "selected" count sums
 * the codes of its checked items, and its total sums the codes of all its items. UpdateTotalItems
 * combines these into TotalCorrections and SelectedItems and sets the footer labels and the
 * correct button from them. CorrectBtn_Click maps the checked group names back to error codes and
 * opens a modal; when that modal closes with no corrections left, the panel returns to the main
 * panel.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Belvenix.Models;
using Belvenix.Classes;
using Belvenix.Utils;
using Belvenix.Services;
using Belvenix.Singleton;
using Belvenix.Properties;
using static Belvenix.Models.PrimaryCorrectionSetting;
using Belvenix.GraphicEngine;

namespace Belvenix.Panels
{
    /// <summary>
    /// Interaction logic for PanelPrimaryCorrection.xaml
    /// </summary>
    public partial class PanelPrimaryCorrection : Page, INotifyPropertyChanged
    {
        #region VARs

        /// <summary>
        /// Each item's CorrectionText is the subgroup's Display string. That text is the key
        /// matched against PrimaryCorrectionSetting.GroupName and against the toggle's Tag, so a
        /// code lands in an item only when its GroupName equals this text. Items that don't set
        /// IsChecked take whatever default Corrections gives.
        /// </summary>
        private List<Corrections> lstDastoorKhatSetting = new List<Corrections>()
        {
            new Corrections{ CorrectionType = new CorrectionType { CorrectionText = SubGroup.Pishvand.Display, CorrectionGroup = SubGroup.Pishvand, CorrectionTooltip = "می شود، میشود --- می\u200Cشود" } },
            new Corrections{ CorrectionType = new CorrectionType { CorrectionText = SubGroup.Pasvand.Display, CorrectionGroup = SubGroup.Pasvand, CorrectionTooltip = "کتابها، کتاب ها --- کتاب\u200Cها"  } },
            new Corrections{ CorrectionType = new CorrectionType { CorrectionText = SubGroup.Tanvin.Display, CorrectionGroup = SubGroup.Tanvin, CorrectionTooltip = "قطعا --- قطعاً" } },
        };
        /// <summary>
        /// HeYeToNim and HeYeToShish are kept mutually exclusive by PanelPrimaryCorrection_Loaded
        /// and Toggle_Changed. HeYeToShish starts off here, and Loaded then sets both from
        /// Settings.Default.HamzeSetting.
        /// </summary>
        private List<Corrections> lstNeviseSetting = new List<Corrections>()
        {
            new Corrections{ CorrectionType = new CorrectionType { CorrectionText = SubGroup.ArabicChars.Display, CorrectionGroup = SubGroup.ArabicChars, CorrectionTooltip = "ي ، ك --- ی ، ک" }, },
            new Corrections{ CorrectionType = new CorrectionType { CorrectionText = SubGroup.UnicodeChars.Display, CorrectionGroup = SubGroup.UnicodeChars, CorrectionTooltip= "| -" }, },
            new Corrections{ CorrectionType = new CorrectionType { CorrectionText = SubGroup.HeYeToNim.Display, CorrectionGroup = SubGroup.HeYeToNim, CorrectionTooltip= "خانه ی ---- خانه\u200Cی" }, },
            new Corrections{ IsChecked=false, CorrectionType = new CorrectionType { CorrectionText = SubGroup.HeYeToShish.Display, CorrectionGroup = SubGroup.HeYeToShish, CorrectionTooltip= "خانه ی، خانه\u200Cی ---- خانۀ" }}
        };
        /// <summary>
        /// Both digit items start unchecked, so their codes count toward the total but not toward
        /// SelectedNumber until toggled on. For example, 3 EnglishNum codes give totalNumber 3 and
        /// SelectedNumber 0.
        /// </summary>
        private List<Corrections> lstNumberSetting = new List<Corrections>()
        {
            new Corrections{ IsChecked=false, CorrectionType = new CorrectionType { CorrectionText = SubGroup.EnglishNum.Display, CorrectionGroup = SubGroup.EnglishNum, CorrectionTooltip = "" }, },
            new Corrections{ IsChecked=false, CorrectionType = new CorrectionType { CorrectionText = SubGroup.ArabicNum.Display, CorrectionGroup = SubGroup.ArabicNum, CorrectionTooltip = "" }}
        };
        /// <summary>
        /// Spacing subgroups. Their codes are routed here by ErrorKind.Fasele in
        /// UpdateSettingListsCount.
        /// </summary>
        private List<Corrections> lstFaseleSetting = new List<Corrections>()
        {
            new Corrections{  CorrectionType = new CorrectionType { CorrectionText = SubGroup.BeforePunctuation.Display, CorrectionGroup = SubGroup.BeforePunctuation, CorrectionTooltip = "" }, },
            new Corrections{  CorrectionType = new CorrectionType { CorrectionText = SubGroup.AfterPunctuation.Display, CorrectionGroup = SubGroup.AfterPunctuation, CorrectionTooltip = "" }}
        };
        /// <summary>
        /// Key into SingletonGlobal.DicsTaskPane for this pane's entry. It is used to reach
        /// MainPanel and the current document, and to navigate with Router.
        /// </summary>
        private string uniquePanelId;
        public MainPanel mainPanel { get; }
        public NetOffice.WordApi.Application _wordApplication = BelvenixAddin.Application;
        private int _SelectedItems { get; set; } = 0;
        private int _TotalCorrections { get; set; } = 0;
        /// <summary>
        /// Per-category selected counts: the sum of CorrectionCodes.Count over the checked items of
        /// each list. The public wrappers below raise PropertyChanged so the tab counters update.
        /// </summary>
        private int selectedDastoorKhat { get; set; } = 0;
        private int selectedNevise { get; set; } = 0;
        private int selectedNumber { get; set; } = 0;
        private int selectedFasele { get; set; } = 0;
        /// <summary>
        /// Per-category totals: the sum of CorrectionCodes.Count over all items of a list, checked
        /// or not. They are recomputed only inside UpdateSettingListsCount.
        /// </summary>
        private int totalDastoorKhat = 0;
        private int totalNevise = 0;
        private int totalNumber = 0;
        private int totalFasele = 0;
        /// <summary>
        /// Snapshot of HamzeSetting taken in the constructor. Loaded compares the current setting
        /// against it to detect a change made while the page was away, then rebuilds the code
        /// lists.
        /// </summary>
        private bool hamzeChange = false;
        private static SingletonNetwork httpClient = SingletonNetwork.Instance;
        /// <summary>
        /// Lookup table from error code to kind and group name. UpdateSettingListsCount uses it to
        /// route codes, and CorrectBtn_Click uses it to collect codes for the checked groups.
        /// </summary>
        private List<PrimaryCorrectionSetting> localUsersSetting;
        /// <summary>
        /// Bound to the Page's FontSize in the markup, so setting RootFontSize rescales the whole
        /// panel.
        /// </summary>
        private double _rootFontSize = BelvenixAddin.GetRootFontSize();
        /// <summary>
        /// Reentrancy guard for Toggle_Changed. Setting tg.IsChecked back to false inside the
        /// handler raises Unchecked again, and this flag makes that nested call return at once.
        /// </summary>
        private bool _isUpdatingToggle = false;
        #endregion
        #region Properties

        // INotifyPropertyChanged is used to update bindings after datacontext is changed
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        private void OnPropertyChanged(string v)
        {
            // Raising only when a handler is attached avoids invoking a null delegate before any
            // binding has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(v));
            }
        }
        /// <summary>
        /// Sum of the four per-category selected counts, set by UpdateTotalItems and shown in the
        /// "some selected" footer label.
        /// </summary>
        public int SelectedItems
        {
            get
            {
                return _SelectedItems;
            }
            set
            {
                _SelectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }
        /// <summary>
        /// Count of all routed codes across the four lists, whether checked or not. It is shown in
        /// the footer and checked after the correction dialog closes.
        /// </summary>
        public int TotalCorrections
        {
            get
            {
                return this._TotalCorrections;
            }
            set
            {
                this._TotalCorrections = value;
                OnPropertyChanged("TotalCorrections");
            }
        }
        /// <summary>
        /// Bound to the orthography tab's counter. Toggle_Changed adjusts it by the toggled item's
        /// code count rather than re-summing the list.
        /// </summary>
        public int SelectedDastoorKhat
        {
            get
            {
                return selectedDastoorKhat;
            }

            set
            {
                selectedDastoorKhat = value;
                OnPropertyChanged("SelectedDastoorKhat");
            }
        }
        public int SelectedNevise
        {
            get
            {
                return selectedNevise;
            }

            set
            {
                selectedNevise = value;
                OnPropertyChanged("SelectedNevise");
            }
        }
        public int SelectedNumber
        {
            get
            {
                return selectedNumber;
            }

            set
            {
                selectedNumber = value;
                OnPropertyChanged("SelectedNumber");
            }
        }
        public int SelectedFasele
        {
            get
            {
                return selectedFasele;
            }

            set
            {
                selectedFasele = value;
                OnPropertyChanged("SelectedFasele");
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
        #endregion
        /// <summary>
        /// Order matters here. The page registers itself in its task-pane entry and reads MainPanel
        /// from it, so that entry must already exist for uniquePanelId. The Hamze snapshot is taken
        /// before Loaded can compare against it. Handlers are attached before Startup counts the
        /// existing errors, and DataContext and ItemsSource are set after the counts are filled.
        /// </summary>
        public PanelPrimaryCorrection(string uniquePanelIdInit)
        {
            uniquePanelId = uniquePanelIdInit;
            SingletonGlobal.DicsTaskPane[uniquePanelId].PrimaryCorrection = this;
            mainPanel = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;
            hamzeChange = Settings.Default.HamzeSetting;
            InitializeComponent();
            PrimaryCorrectionSetting c = new PrimaryCorrectionSetting();
            localUsersSetting = c.FillGlobalPrimaryCorrectionSetting();
            this.Loaded += PanelPrimaryCorrection_Loaded;

            // New, removed or reset errors update the counts through
            // TotalErrors_CollectionChanged. The loop below covers errors that already exist, so
            // dismissing or restoring them also updates the counts.
            mainPanel.TotalErrors.CollectionChanged += TotalErrors_CollectionChanged;
            foreach (var item in mainPanel.TotalErrors)
            {
                item.PropertyChanged += TotalErrors_PropertyChanged;
            }
            // Seeds every list from the current errors and shows the first tab before the bindings
            // attach.
            Startup();
            TabViewEnable(0);
            this.DataContext = this;
            lvDastoorKhat.ItemsSource = lstDastoorKhatSetting;
            lvNevise.ItemsSource = lstNeviseSetting;
            lvNumber.ItemsSource = lstNumberSetting;
            lvFasele.ItemsSource = lstFaseleSetting;
        }
        /// <summary>
        /// Runs each time the page is loaded into the visual tree, not only once. It clears
        /// mainPanel.FlagReProcessBtn, shows the help modal when ShowCorrectionHelp is false, and
        /// re-syncs the two HeYe toggles with the current Hamze setting.
        /// </summary>
        private void PanelPrimaryCorrection_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                mainPanel.FlagReProcessBtn = false;
                // show modal
                var showModalHelp = Settings.Default.ShowCorrectionHelp;
                if (!showModalHelp)
                {
                    Belvenix.Windows.ModalHelp dlg = new Belvenix.Windows.ModalHelp(Belvenix.Utils.ShowHelpDlg.PrimaryCorrection);
                    ShowDialog(dlg, true);
                }



                // Both lookups match on display text. A missing item makes temp null, and the
                // exception is logged by the catch below. With HamzeSetting true, HeYeToNim ends
                // up checked and HeYeToShish unchecked; with false, the reverse.
                Corrections temp = lstNeviseSetting.Find(x => x.CorrectionType.CorrectionText == SubGroup.HeYeToNim.Display);
                bool hamzeOn = Settings.Default.HamzeSetting;
                temp.IsChecked = hamzeOn;
                Corrections temp2 = lstNeviseSetting.Find(x => x.CorrectionType.CorrectionText == SubGroup.HeYeToShish.Display);
                temp2.IsChecked = !temp.IsChecked;
                // The SC3_1 code is routed to HeYeToNim or HeYeToShish according to HamzeSetting.
                // If the setting changed, existing codes sit in the wrong item, so all lists are
                // emptied and Startup re-adds every non-dismissed error under the new rule.
                if (hamzeOn != hamzeChange)
                {
                    hamzeChange = hamzeOn;
                    ClearTotalItems();
                    Startup();
                }
                // Gives the page keyboard focus so Window_KeyDown receives Escape.
                this.Focusable = true;
                this.Focus();
                Keyboard.Focus(this);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelPrimaryCorrection:PanelPrimaryCorrection_Loaded", ex);
            }
        }
        /// <summary>
        /// Returns to the caller at its first await and never blocks it. When onInitialize is set,
        /// it waits one second before reading the panel's screen position and size, so those values
        /// reflect layout at that later moment. The dialog is shown over the active window of this
        /// pane's document.
        /// </summary>
        private async void ShowDialog(Window dlg, bool onInitialize = false)
        {
            CustomDialog customDlg = new CustomDialog();
            if (onInitialize)
                await System.Threading.Tasks.Task.Delay(1000);
            Point screenPos = this.PointToScreen(new Point(0, 0));
            PresentationSource source = PresentationSource.FromVisual(this);
            var curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            customDlg.ShowCustomDialog(curDoc.ActiveWindow, dlg, source, screenPos, this.ActualWidth, this.ActualHeight);
        }
        private void Corrections_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItems")
            {
            }
        }
        /// <summary>
        /// Adds a code only for errors that are not dismissed, so dismissed errors never enter the
        /// counts. The selected sums are then recomputed once more so they are set even when there
        /// are no errors. For example, one error routed to EnglishNum and one routed to a checked
        /// Pishvand give TotalCorrections 2 and SelectedItems 1, which shows the "some selected"
        /// label.
        /// </summary>
        private void Startup()
        {
            for (int i = 0; i < mainPanel.TotalErrors.Count; i++)
            {
                if (!mainPanel.TotalErrors[i].Model.IsDismissed)
                    UpdateSettingListsCount(mainPanel.TotalErrors[i].Model.Code, true);
            }
            SelectedDastoorKhat = lstDastoorKhatSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
            SelectedNevise = lstNeviseSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
            SelectedNumber = lstNumberSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
            SelectedFasele = lstFaseleSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
            UpdateTotalItems();
        }
        /// <summary>
        /// Adds (bAdded true) or removes one code for one error. The code's Kind picks the list,
        /// and GroupName picks the item by its CorrectionText. The category's total and selected
        /// sums are then recomputed and the footer refreshed. Codes absent from localUsersSetting
        /// are ignored.
        /// </summary>
        private void UpdateSettingListsCount(string errCodeInit, bool bAdded)
        {
            try
            {
                // When there is no setting entry for this code, nothing changes and
                // UpdateTotalItems is not called.
                PrimaryCorrectionSetting temp = localUsersSetting.Find(x => x.ErrorCode == errCodeInit);
                if (temp != null)
                {
                    string grpName = "";
                    switch (temp.Kind)
                    {
                        case ErrorKind.dastooreKhat:
                            if (bAdded) lstDastoorKhatSetting.Find(x => x.CorrectionType.CorrectionText == temp.GroupName).CorrectionType.CorrectionCodes.Add(temp.ErrorCode);
                            else lstDastoorKhatSetting.Find(x => x.CorrectionType.CorrectionText == temp.GroupName).CorrectionType.CorrectionCodes.Remove(temp.ErrorCode);
                            totalDastoorKhat = lstDastoorKhatSetting.Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            SelectedDastoorKhat = lstDastoorKhatSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            break;
                        case ErrorKind.Nevise:
                            grpName = temp.GroupName;
                            // SC3_1 ignores its GroupName and goes to HeYeToShish when
                            // HamzeSetting is false, or to HeYeToNim when it is true. Removal
                            // follows the same rule, which is why Loaded rebuilds all lists when
                            // the setting changes between an add and a remove.
                            if (errCodeInit == "SC3_1")
                            {
                                if (Settings.Default.HamzeSetting == false)
                                    grpName = SubGroup.HeYeToShish.Display;
                                else
                                    grpName = SubGroup.HeYeToNim.Display;
                            }
                            // If no item has the chosen text, Find returns null and the exception
                            // is swallowed by the outer catch, so that error is not counted.
                            if (bAdded) lstNeviseSetting.Find(x => x.CorrectionType.CorrectionText == grpName).CorrectionType.CorrectionCodes.Add(temp.ErrorCode);
                            else lstNeviseSetting.Find(x => x.CorrectionType.CorrectionText == grpName).CorrectionType.CorrectionCodes.Remove(temp.ErrorCode);
                            totalNevise = lstNeviseSetting.Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            SelectedNevise = lstNeviseSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            break;
                        case ErrorKind.Number:
                            if (bAdded) lstNumberSetting.Find(x => x.CorrectionType.CorrectionText == temp.GroupName).CorrectionType.CorrectionCodes.Add(temp.ErrorCode);
                            else lstNumberSetting.Find(x => x.CorrectionType.CorrectionText == temp.GroupName).CorrectionType.CorrectionCodes.Remove(temp.ErrorCode);
                            totalNumber = lstNumberSetting.Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            SelectedNumber = lstNumberSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            break;
                        case ErrorKind.Fasele:
                            if (bAdded) lstFaseleSetting.Find(x => x.CorrectionType.CorrectionText == temp.GroupName).CorrectionType.CorrectionCodes.Add(temp.ErrorCode);
                            else lstFaseleSetting.Find(x => x.CorrectionType.CorrectionText == temp.GroupName).CorrectionType.CorrectionCodes.Remove(temp.ErrorCode);
                            totalFasele = lstFaseleSetting.Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            SelectedFasele = lstFaseleSetting.FindAll(x => x.IsChecked).Sum(x => x.CorrectionType.CorrectionCodes.Count);
                            break;
                        default:
                            break;
                    }
                    UpdateTotalItems();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Exposes the current total to callers outside the page.
        /// </summary>
        public int GetTotalCorrectionsCount()
        {
            return TotalCorrections;
        }
        /// <summary>
        /// The checks run in sequence and later ones override earlier ones. With total 0 and
        /// selected 0, the first block shows "all selected", then the second switches to "no error"
        /// and disables the button. With total 5 and selected 5, the panel shows "all selected"
        /// with the button on. With total 5 and selected 2, it shows "some selected". With total 5
        /// and selected 0, it shows "some selected", and the last check disables the button.
        /// </summary>
        private void UpdateTotalItems()
        {
            TotalCorrections = totalDastoorKhat + totalNevise + totalNumber + totalFasele;
            SelectedItems = SelectedDastoorKhat + SelectedNevise + SelectedNumber + SelectedFasele;


            if (SelectedItems == TotalCorrections)
            {
                lblAllSelected.Visibility = Visibility.Visible;
                lblSomeSelected.Visibility = Visibility.Hidden;
                lblNoError.Visibility = Visibility.Hidden;
                CorrectBtn.IsEnabled = true;
            }

            if (TotalCorrections == 0)
            {
                lblAllSelected.Visibility = Visibility.Hidden;
                lblSomeSelected.Visibility = Visibility.Hidden;
                lblNoError.Visibility = Visibility.Visible;
                CorrectBtn.IsEnabled = false;
            }
            if (SelectedItems < TotalCorrections)
            {
                lblAllSelected.Visibility = Visibility.Hidden;
                lblSomeSelected.Visibility = Visibility.Visible;
                lblNoError.Visibility = Visibility.Hidden;
                CorrectBtn.IsEnabled = true;
            }

            if (SelectedItems == 0)
            {
                CorrectBtn.IsEnabled = false;
            }
        }
        /// <summary>
        /// Empties the code collections of every item and zeroes the per-category sums, then
        /// refreshes the footer. UpdateSettingListsCount refreshes those sums when codes are added
        /// again, as Startup does after this call in Loaded.
        /// </summary>
        private void ClearTotalItems()
        {
            foreach (var item in lstNeviseSetting)
                item.CorrectionType.CorrectionCodes.Clear();
            foreach (var item in lstDastoorKhatSetting)
                item.CorrectionType.CorrectionCodes.Clear();
            foreach (var item in lstFaseleSetting)
                item.CorrectionType.CorrectionCodes.Clear();
            foreach (var item in lstNumberSetting)
                item.CorrectionType.CorrectionCodes.Clear();
            totalDastoorKhat = totalNevise = totalNumber = totalFasele = 0;
            SelectedDastoorKhat = SelectedNevise = SelectedNumber = SelectedFasele = 0;
            UpdateTotalItems();           
        }
        /// <summary>
        /// Reacts only to IsDismissed changes. Dismissing an error removes its code from the
        /// counts, and restoring it adds the code back. A sender that isn't an ErrorViewModel
        /// throws, and the exception is swallowed.
        /// </summary>
        private void TotalErrors_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "IsDismissed")
                {
                    ErrorViewModel newErr = (ErrorViewModel)sender;
                    if (newErr.Model.IsDismissed)
                    {
                        UpdateSettingListsCount(newErr.Model.Code, false);
                    }
                    else
                    {
                        UpdateSettingListsCount(newErr.Model.Code, true);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reset is handled by clearing every list, because a Reset notification carries no
        /// OldItems to remove one by one. A Replace supplies both NewItems and OldItems, so both
        /// blocks below run for it.
        /// </summary>
        private void TotalErrors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    ClearTotalItems();
                }
                if (e.NewItems != null)
                {
                    foreach (ErrorViewModel newErr in e.NewItems)
                    {
                        // New errors get the dismissal handler so later IsDismissed changes keep
                        // the counts in step.
                        newErr.PropertyChanged += TotalErrors_PropertyChanged;
                        if (!newErr.Model.IsDismissed)
                            UpdateSettingListsCount(newErr.Model.Code, true);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (ErrorViewModel oldErr in e.OldItems)
                    {
                        // Detaching from removed errors stops them from updating this panel's
                        // counts after they leave the collection. A dismissed error's code left
                        // the counts when it was dismissed.
                        oldErr.PropertyChanged -= TotalErrors_PropertyChanged;
                        if (!oldErr.Model.IsDismissed)
                            UpdateSettingListsCount(oldErr.Model.Code, false);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Handles both Checked and Unchecked for every row's toggle, and reads Item.IsChecked,
        /// which the two-way binding ties to the toggle, as the new state. The two HeYe subgroups
        /// are enforced here: one can be turned on only when HamzeSetting allows it, and turning it
        /// on switches its partner off.
        /// </summary>
        private void Toggle_Changed(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingToggle) return;
            try
            {
                _isUpdatingToggle = true;

                ToggleButton tg = sender as ToggleButton;
                // HeYeToNim may be checked only when HamzeSetting is true. Otherwise a warning is
                // shown and the toggle is reverted, and the early return skips the count update.
                if ((string)tg.Tag == PrimaryCorrectionSetting.SubGroup.HeYeToNim.Display && tg.IsChecked.Value)
                {
                    // اگر ممیز حمزه ای مشخص نشده، هشدار بده و ست نکن
                    if (Settings.Default.HamzeSetting == false)
                    {
                        ShowWarningDialog();
                        tg.IsChecked = false;
                        return;
                    }
                    lstNeviseSetting.FirstOrDefault(x => x.CorrectionType.CorrectionText == PrimaryCorrectionSetting.SubGroup.HeYeToShish.Display).IsChecked = !tg.IsChecked.Value;
                }
                // This mirrors the rule above: HeYeToShish may be checked only when HamzeSetting
                // is false, and turning it on sets HeYeToNim's IsChecked to false.
                if ((string)tg.Tag == PrimaryCorrectionSetting.SubGroup.HeYeToShish.Display && tg.IsChecked.Value)
                {
                    // اگر ممیز الفی مشخص نشده، هشدار بده و ست نکن
                    if (Settings.Default.HamzeSetting == true)
                    {
                        ShowWarningDialog();
                        tg.IsChecked = false;
                        return;
                    }
                    lstNeviseSetting.FirstOrDefault(x => x.CorrectionType.CorrectionText == PrimaryCorrectionSetting.SubGroup.HeYeToNim.Display).IsChecked = !tg.IsChecked.Value;
                }
                // The category is found by which list holds an item with the same text, and its
                // selected count moves by this item's code count. For example, unchecking an item
                // with 4 codes while SelectedDastoorKhat is 6 leaves it at 2.
                Corrections Item = ((FrameworkElement)sender).DataContext as Corrections;
                if (lstDastoorKhatSetting.Any(x => x.CorrectionType.CorrectionText == Item.CorrectionType.CorrectionText))
                {
                    if (!Item.IsChecked)
                    {
                        SelectedDastoorKhat = SelectedDastoorKhat - Item.CorrectionType.CorrectionCodes.Count;
                    }
                    else
                    {
                        SelectedDastoorKhat = SelectedDastoorKhat + Item.CorrectionType.CorrectionCodes.Count;
                    }
                }
                else if (lstNeviseSetting.Any(x => x.CorrectionType.CorrectionText == Item.CorrectionType.CorrectionText))
                {
                    if (!Item.IsChecked)
                    {
                        SelectedNevise = SelectedNevise - Item.CorrectionType.CorrectionCodes.Count;
                    }
                    else
                    {
                        SelectedNevise = SelectedNevise + Item.CorrectionType.CorrectionCodes.Count;
                    }
                }
                else if (lstNumberSetting.Any(x => x.CorrectionType.CorrectionText == Item.CorrectionType.CorrectionText))
                {
                    if (!Item.IsChecked)
                    {
                        SelectedNumber = SelectedNumber - Item.CorrectionType.CorrectionCodes.Count;
                    }
                    else
                    {
                        SelectedNumber = SelectedNumber + Item.CorrectionType.CorrectionCodes.Count;
                    }
                }
                else if (lstFaseleSetting.Any(x => x.CorrectionType.CorrectionText == Item.CorrectionType.CorrectionText))
                {
                    if (!Item.IsChecked)
                    {
                        SelectedFasele = SelectedFasele - Item.CorrectionType.CorrectionCodes.Count;
                    }
                    else
                    {
                        SelectedFasele = SelectedFasele + Item.CorrectionType.CorrectionCodes.Count;
                    }
                }
                // Recomputes SelectedItems from the adjusted category counts, then resets the
                // footer labels and the button.
                UpdateTotalItems();

            }
            catch
            {
            }
            finally
            {
                // Runs even after the early returns above, so the guard never stays set.
                _isUpdatingToggle = false;
            }
        }
        /// <summary>
        /// Shown when the user turns on a HeYe subgroup that HamzeSetting does not allow.
        /// ShowDialog is not awaited, so the caller continues at once.
        /// </summary>
        private void ShowWarningDialog()
        {
            string text = "برای اصلاح این نوع خطا، ابتدا آن را در تنظیمات فعال کنید.";
            Belvenix.Windows.CustomMessageBox dlg = new Belvenix.Windows.CustomMessageBox(text, "", true);
            ShowDialog(dlg);
        }
        /// <summary>
        /// Collects the display names of checked items from all four lists; Union removes repeated
        /// names. Each localUsersSetting entry whose GroupName is in that set contributes its
        /// ErrorCode. For example, with Pasvand and ArabicChars checked, the modal receives every
        /// code grouped under those two names, together with SelectedItems as the count.
        /// </summary>
        private void CorrectBtn_Click(object sender, RoutedEventArgs e)
        {

            List<string> lstSelectedDastoorName = lstDastoorKhatSetting.Where(x => x.IsChecked).Select(x => x.CorrectionType.CorrectionText).ToList();
            List<string> lstSelectedNeviseName = lstNeviseSetting.Where(x => x.IsChecked).Select(x => x.CorrectionType.CorrectionText).ToList();
            List<string> lstSelectedNumberName = lstNumberSetting.Where(x => x.IsChecked).Select(x => x.CorrectionType.CorrectionText).ToList();
            List<string> lstSelectedFaseleName = lstFaseleSetting.Where(x => x.IsChecked).Select(x => x.CorrectionType.CorrectionText).ToList();
            List<string> lstUnique = lstSelectedDastoorName.Union(lstSelectedNeviseName).Union(lstSelectedNumberName).Union(lstSelectedFaseleName).ToList();

            List<string> myErrCode = new List<string>();
            // Counts clicks of this button in the ribbon usage counters.
            BelvenixAddin.RibbonCount[enumRibbonCountNames.eslahAvalieClick]++;
            for (int i = 0; i < localUsersSetting.Count; i++)
            {
                if (lstUnique.Any(item => item == localUsersSetting[i].GroupName))
                    myErrCode.Add(localUsersSetting[i].ErrorCode);

            }



            Belvenix.Windows.ModalCorrection dlg = new Belvenix.Windows.ModalCorrection(uniquePanelId, SelectedItems, 0, null, myErrCode);
            var curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            ShowModalDialog(curDoc.ActiveWindow, dlg);


        }
        /// <summary>
        /// نمایش مودال کورکشن
        /// </summary>
        /// <param name="ocActiveWin">پنجره مورد نظر برای پیدا کردن هندل</param>
        /// <param name="dlg">مودال پنجره</param>
        private void ShowModalDialog(NetOffice.WordApi.Window ocActiveWin, Window dlg)
        {
            // The modal's owner is set to Word's active window handle. When GetWindowRect
            // succeeds, the modal takes that window's width and height. ShowDialog blocks until
            // the modal closes.
            var helper = new WindowInteropHelper(dlg);
            IntPtr appHdl = ProjectUtils.GetActiveWindowHwnd(ocActiveWin);
            helper.Owner = appHdl;
            if (ocActiveWin != null)
            {
                if (NWinApi.GetWindowRect(appHdl, out var rect))
                {
                    dlg.Width = rect.Right - rect.Left;
                    dlg.Height = rect.Bottom - rect.Top;
                }
            }
            dlg.ShowDialog();
            // TotalCorrections is read after the modal closes, so it reflects any count updates
            // that arrived while the modal was open. When nothing is left, the panel returns to
            // the main panel.
            if (TotalCorrections == 0)
                Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
        }
        private void TabKhat_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(0);
        }
        private void TabNevise_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(1);
        }
        private void TabNumber_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(2);
        }
        private void TabFasele_Click(object sender, RoutedEventArgs e)
        {
            TabViewEnable(3);
        }
        /// <summary>
        /// Indexes 0 to 3 follow the tab order: orthography, characters, digits, spacing. The
        /// chosen tab's list is made visible and the other three are hidden in the shared grid row.
        /// The active tab gets a 2-pixel bottom border, a highlight colour and size 12, and the
        /// others size 11. Any other index changes nothing.
        /// </summary>
        private void TabViewEnable(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    {
                        lvDastoorKhat.Visibility = Visibility.Visible;
                        lvNevise.Visibility = Visibility.Hidden;
                        lvNumber.Visibility = Visibility.Hidden;
                        lvFasele.Visibility = Visibility.Hidden;
                        TabKhatBtn.BorderThickness = new Thickness(0, 0, 0, 2);
                        TabNeviseBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabFaseleBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabNumBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabKhatLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7")); 
                        TabKhatLbl.FontSize = 12;
                        TabKhatSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a31e1e"));
                        TabNeviseLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabNeviseLbl.FontSize = 11;
                        TabNeviseSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabNumLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabNumLbl.FontSize = 11;
                        TabNumSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabFaseleLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabFaseleLbl.FontSize = 11;
                        TabFaseleSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        break;
                    }
                case 1:
                    {
                        lvNevise.Visibility = Visibility.Visible;
                        lvFasele.Visibility = Visibility.Hidden;
                        lvNumber.Visibility = Visibility.Hidden;
                        lvDastoorKhat.Visibility = Visibility.Hidden;
                        TabKhatBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabNeviseBtn.BorderThickness = new Thickness(0, 0, 0, 2);
                        TabNumBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabFaseleBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabKhatLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabKhatLbl.FontSize = 11;
                        TabKhatSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabNeviseLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7")); TabNeviseLbl.FontSize = 12;
                        TabNeviseSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a31e1e"));
                        TabNumLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabNumLbl.FontSize = 11;
                        TabNumSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabFaseleLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabFaseleLbl.FontSize = 11;
                        TabFaseleSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        break;
                    }
                case 2:
                    {
                        lvNumber.Visibility = Visibility.Visible;
                        lvNevise.Visibility = Visibility.Hidden;
                        lvFasele.Visibility = Visibility.Hidden;
                        lvDastoorKhat.Visibility = Visibility.Hidden;
                        TabKhatBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabNeviseBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabNumBtn.BorderThickness = new Thickness(0, 0, 0, 2);
                        TabFaseleBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabKhatLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabKhatLbl.FontSize = 11;
                        TabKhatSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabNeviseLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabNeviseLbl.FontSize = 11;
                        TabNeviseSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabNumLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7")); TabNumLbl.FontSize = 12;
                        TabNumSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a31e1e"));
                        TabFaseleLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabFaseleLbl.FontSize = 11;
                        TabFaseleSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        break;
                    }
                case 3:
                    {
                        lvFasele.Visibility = Visibility.Visible;
                        lvNevise.Visibility = Visibility.Hidden;
                        lvNumber.Visibility = Visibility.Hidden;
                        lvDastoorKhat.Visibility = Visibility.Hidden;
                        TabKhatBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabNeviseBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabNumBtn.BorderThickness = new Thickness(0, 0, 0, 0);
                        TabFaseleBtn.BorderThickness = new Thickness(0, 0, 0, 2);
                        TabKhatLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabKhatLbl.FontSize = 11;
                        TabKhatSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabNeviseLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabNeviseLbl.FontSize = 11;
                        TabNeviseSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabNumLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96adb0")); TabNumLbl.FontSize = 11;
                        TabNumSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b59696"));
                        TabFaseleLbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0097A7")); TabFaseleLbl.FontSize = 12;
                        TabFaseleSelectedTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a31e1e"));
                        break;
                    }
            }
        }
        /// <summary>
        /// Returns to the main panel of this task pane without applying anything.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
        }
        /// <summary>
        /// Escape does the same as the back button. It relies on the focus taken in Loaded.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
            }
        }
        /// <summary>
        /// Opens the help modal on demand, without the one-second delay used on first load.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            Belvenix.Windows.ModalHelp dlg = new Belvenix.Windows.ModalHelp(Belvenix.Utils.ShowHelpDlg.PrimaryCorrection);
            ShowDialog(dlg);
        }
    }
}
