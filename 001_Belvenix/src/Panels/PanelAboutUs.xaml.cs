/*
 * Drives the About page: on load it shows the version from ProjectUtils.AppVersion, and its
 * handlers route back, open the site and social addresses through SingletonGlobal.OpenUrl, and run
 * a network test. Back and Escape both go through NavigateBack, which chooses the main panel or
 * the login page from the current user's ID. A click on the status dot posts to the server and
 * turns the dot green or red.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using Belvenix.Classes;
using Belvenix.Models;
using Belvenix.Singleton;
using Belvenix.Utils;
using Application = System.Windows.Application;
using FontFamily = System.Windows.Media.FontFamily;

namespace Belvenix.Panels
{

    public partial class PanelAboutUs : System.Windows.Controls.Page, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts from the add-in's current root font size; the setter raises PropertyChanged so
        /// that bindings to RootFontSize follow later changes.
        /// </summary>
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

        private string uniquePanelId;

        /// <summary>
        /// The panel ID is kept so every navigation from this page targets the same task pane that
        /// created it.
        /// </summary>
        public PanelAboutUs(string uniquePanelIdInit)
        {
            this.uniquePanelId = uniquePanelIdInit;

            this.InitializeComponent();

            this.Loaded += PanelAboutUs_Loaded;
        }


        private void PanelAboutUs_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any failure while reading the version is swallowed, so the version text stays empty
            // and the page still loads.
            try
            {
                thisVersion.Text = "نسخهٔ‌ " + ProjectUtils.AppVersion;
            }
            catch { }

        }

        private enum UIStatus
        {
            LookingForUpdates,
            UpdateFound,
            NoUpdatesAvailable
        }


        // Method to update the UI
        private void UpdateUI(UIStatus status)
        {
            // LookingForUpdates matches neither branch and leaves both controls as they were; only
            // UpdateFound shows them, and NoUpdatesAvailable collapses them again.
            if (status == UIStatus.UpdateFound)
            {
                LatestVersion.Visibility = System.Windows.Visibility.Visible;
                UpdateButton.Visibility = System.Windows.Visibility.Visible;
            }
            else if (status == UIStatus.NoUpdatesAvailable)
            {
                LatestVersion.Visibility = System.Windows.Visibility.Collapsed;
                UpdateButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void UpdateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Router.NavigateTo(PanelType.Update, uniquePanelId);
        }

        private void Hyperlink_RequestNavigate(object _, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the address from settings rather than the hyperlink's NavigateUri; marking the
            // event handled stops WPF from navigating the page itself.
            SingletonGlobal.OpenUrl(Properties.Settings.Default.BaseAdderess);
            e.Handled = true;
        }

        private void IconLinkedin_PreviewMouseDown(object _, System.Windows.Input.MouseButtonEventArgs e)
        {
            SingletonGlobal.OpenUrl("https://www.linkedin.com/company/example-company");
        }

        private void IconInstagram_PreviewMouseDown(object _, System.Windows.Input.MouseButtonEventArgs e)
        {
            SingletonGlobal.OpenUrl("https://www.instagram.com/example.company/");
        }

        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigateBack();
        }

        private void Window_KeyDown(object _, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                NavigateBack();
        }
        
        private void NavigateBack()
        {
            // A user ID above zero goes to the main panel; zero or a negative ID goes to the login
            // page.
            var page = SingletonUser.Instance.ID > 0 ? PanelType.MainPanel : PanelType.Login;
            Router.NavigateTo(page, uniquePanelId);
        }

        private async void NetTest_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var httpClient = SingletonNetwork.Instance;
            var data = new { username = "a", password = "a" };
            try
            {
                // The reply is ignored: the dot turns green when the post completes and red only
                // when it throws HttpRequestException.
                var response = await httpClient.Post("/api-token-auth/", data, false);
                textBlock_netTest.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            }
            catch (HttpRequestException)
            {
                textBlock_netTest.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
        }
    }
}
