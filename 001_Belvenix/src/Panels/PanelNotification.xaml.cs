/*
 * Fetches server notifications, lists them newest first with relative Persian-calendar dates, and
 * keeps the IDs already seen in a comma-separated user setting. The constructor loads the seen IDs
 * from that setting. On Loaded the page clears a flag on its task pane's main panel, awaits
 * GatherData to mark unseen items and rebuild the list, and then saves the fetched IDs with
 * UpdateReadNotification. Because of that order, each item is compared against the IDs saved on
 * the previous load, and the saved set is then replaced by the IDs fetched this time.
 */
using Newtonsoft.Json;
using Belvenix.Models;
using Belvenix.Services;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Data;
using static Belvenix.Models.NotificationUtils;

namespace Belvenix.Panels
{
    public partial class PanelNotification : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double _rootFontSize = BelvenixAddin.GetRootFontSize();
        public double RootFontSize
        {
            get { return _rootFontSize; }
            set
            {
                _rootFontSize = value;
                OnPropertyChanged("RootFontSize");
            }
        }

        void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }


        public ObservableCollection<NotificationUtils.NotifData> NotifList { get; set; } = new ObservableCollection<NotificationUtils.NotifData>();

        private ICollectionView _NotifView;

        private string uniquePanelId;

        /// <summary>
        /// Holds single IDs after the constructor, but after a successful GatherData it holds one
        /// comma-joined string of all fetched IDs.
        /// </summary>
        private List<string> readNotifs = new List<string>();

        public PanelNotification(string uniquePanelIdInit)
        {
            uniquePanelId = uniquePanelIdInit;

            this.InitializeComponent();

            DataContext = this;
            lvNotifs.ItemsSource = NotifList;
            _NotifView = CollectionViewSource.GetDefaultView(NotifList);

            // RemoveEmptyEntries drops the empty pieces left by trailing commas, so the saved text
            // "7,5,," reads back as the IDs 7 and 5.
            readNotifs = Properties.Settings.Default.Notification.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            this.Loaded += PanelNotification_Loaded;
        }

        private async void PanelNotification_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            MainPanel mainPanel = SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel;
            mainPanel.FlagReProcessBtn = false;
            await GatherData();
            UpdateReadNotification();
        }

        private void UpdateReadNotification()
        {
            Properties.Settings.Default.Notification = "";
            string readIds = "";
            // Every entry gets a trailing comma; the single entry "7,5," is stored as "7,5,,",
            // which the constructor's split turns back into separate IDs.
            for (int i = 0; i < readNotifs.Count; i++)
                readIds += readNotifs[i] + ",";
            Properties.Settings.Default.Notification = readIds;
            Properties.Settings.Default.Save();
        }
        private async Task GatherData()
        {
            NotifList.Clear();
            string IDTemp = "";
            try
            {
                // A higher ID is listed first. A failure while fetching or building the list is
                // logged and leaves readNotifs unchanged, so the earlier seen set is written back.
                List<NotificationUtils.NotifData> NotifTemp = (await NotificationUtils.FetchNotifications()).OrderByDescending(x => x.id).ToList();
                for (int idx = 0; idx < NotifTemp.Count; idx++)
                {
                    var item = NotifTemp[idx];
                    if (!readNotifs.Contains(item.id.ToString()))
                    {
                        item.new_notif = true;
                    }

                    // The displayed copy holds the formatted relative text in created_at instead
                    // of the raw timestamp, and its id is not copied.
                    NotifList.Add(new NotificationUtils.NotifData
                    {
                        created_at = GetTimeAgo(item.created_at),
                        title = item.title,
                        content = item.content,
                        new_notif = item.new_notif
                    });

                    IDTemp += item.id + ",";
                }
                // Replacing the list instead of appending to it means IDs the server no longer
                // returns drop out of the saved set.
                readNotifs.Clear();
                readNotifs.Add(IDTemp);

            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("PanelNotification:GatherData", ex);
            }



        }

        public static string GetTimeAgo(string dateString, string format = "yyyy-MM-dd HH:mm:ss")
        {


            // The timestamp must match the format exactly under the invariant culture; otherwise
            // the invalid-date text is returned.
            if (!DateTime.TryParseExact(dateString, format,
                System.Globalization.CultureInfo.InvariantCulture,
                DateTimeStyles.None, out DateTime gregorianDate))
            {
                return "تاریخ نامعتبر";
            }

            PersianCalendar persianCalendar = new PersianCalendar();

            // The parsed value is compared with local DateTime.Now, so it is treated as local
            // time; a future timestamp gives a negative difference and falls through to the
            // minutes-ago text.
            TimeSpan difference = DateTime.Now - gregorianDate;

            // Anything older than two days shows the Persian year/month/day with a two-digit month
            // and day; 24 hours up to two days shows one day ago; 5.7 hours truncates to 5 hours
            // ago; under an hour shows minutes ago.
            if (difference.TotalDays > 2)
            {
                return $"{persianCalendar.GetYear(gregorianDate)}/{persianCalendar.GetMonth(gregorianDate):00}/{persianCalendar.GetDayOfMonth(gregorianDate):00}";
            }

            if (difference.TotalHours >= 24)
            {
                return "1 روز قبل";
            }

            if (difference.TotalHours < 24 && difference.TotalHours >= 1)
            {
                return $"{(int)difference.TotalHours} ساعت پیش";
            }

            return "دقایقی پیش";
        }

        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
            }
        }
    }
}
