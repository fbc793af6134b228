/*
 * Drives a Word task pane that signs the user in and then hands over to the main panel.
 * PanelController hosts a navigation frame: on Loaded it routes to the configured panel, and it
 * slides each incoming page in with a margin animation. PanelLogin first tries a stored JWT. If
 * that fails, a button either opens a browser login whose token comes back over a local TCP
 * socket, or posts a username and password for a token. Each successful login checks the error
 * cache and resolves a document ID. The private CurrentState property is the single point through
 * which every step updates the UI, and reaching validDocID raises LoginCompleted, which navigates
 * to the main panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using Belvenix.Singleton;
using Newtonsoft.Json;
using Belvenix.Models;
using Belvenix.Classes;
using Microsoft.Win32;
using NetOffice.WordApi;
using NetOffice.OfficeApi;
using System.ComponentModel;
using Belvenix.Utils;
using System.Net.Http.Headers;
using System.Windows.Interop;
using Belvenix.Services;
using System.Globalization;
using System.Runtime.InteropServices;
using Task = System.Threading.Tasks.Task;
using Page = System.Windows.Controls.Page;

namespace Belvenix.Panels
{
    /// <summary>
    /// Short string codes collected as constants; the class holds no state.
    /// </summary>
    public class CorrectnessType
    {
        public const string All = "ALL";
        public const string Clk = "CLK";
        public const string User = "USR";
        public const string UserAll = "USRALL";
        public const string Pre = "PRE";
    }

    public static class WpfExtensions
    {
        // sets the element's visibility only when it differs from the requested one
        public static void SetVisibility(this UIElement element, bool isVisible)
        {
            var visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            if (element.Visibility != visibility)
            {
                element.Visibility = visibility;
            }
        }
    }

    /// <summary>
    /// Serializable record that pairs PrevDoc with the dismissed errors, each located by start/end
    /// offsets and its flagged word.
    /// </summary>
    public class SaveDismissedData
    {
        public string PrevDoc { get; set; }
        public List<DismissedErrorData> DismissedErrors { get; set; }
    }

    public class DismissedErrorData
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string BadWord { get; set; }
    }

    /// <summary>
    /// TotalError starts as an empty list, so callers can add to it at once unless the list is
    /// replaced with null.
    /// </summary>
    public class SaveErrorData
    {
        public string PrevDoc { get; set; }
        public List<Error> TotalError { get; set; } = new List<Error>();
    }

    /// <summary>
    /// Interaction logic for PanelController.xaml
    /// </summary>
    public partial class PanelController : UserControl, INotifyPropertyChanged
    {
        private string uniquePanelId;
        private PanelType navigationSource = PanelType.Login;
        /// <summary>
        /// The font size is read once, when the control is built; assigning RootFontSize raises
        /// PropertyChanged so that bindings pick up the new value.
        /// </summary>
        private double _rootFontSize = BelvenixAddin.GetRootFontSize();

        public PanelController()
        {
            try
            {
                InitializeComponent();
                // This sets the culture for the whole constructing thread, not just this control,
                // so later formatting and parsing on that thread follow en-US rules.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                // Navigation waits for Loaded, so SetDocInfo and SetNavigationSource must be
                // called after construction but before the control loads for their values to be
                // used.
                Loaded += UserEntryControl_Loaded;
            }
            catch (Exception e)
            {
                // Construction errors are only logged, so the control can exist without its
                // handlers wired.
                ServiceAddInReporter.Instance.makeLog(nameof(PanelController) + ":" + "PanelController", e);
            }
        }


        /// <summary>
        /// Returns the inner frame's NavigationService, so other code can change pages inside this
        /// control.
        /// </summary>
        internal NavigationService SetNavigationService()
        {
            return navigationFrame.NavigationService;
        }

        public void SetDocInfo(string uniquePanelIdInit)
        {
            uniquePanelId = uniquePanelIdInit;
        }

        public void SetNavigationSource(PanelType navigationSourceInit)
        {
            navigationSource = navigationSourceInit;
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

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        private void UserEntryControl_Loaded(object sender, RoutedEventArgs e)
        { 
            try
            {
                // If uniquePanelId is not a key in DicsTaskPane, the lookup on the next line
                // throws; the catch below logs it and the pane is not made visible.
                Router.NavigateTo(navigationSource, uniquePanelId);
                ((_CustomTaskPane)SingletonGlobal.DicsTaskPane[uniquePanelId].Ctp).Visible = true;
            }
            catch(Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog(nameof(PanelController) + ":" + "UserEntryControl_Loaded", ex);
            }
        }

        private void WrapperFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                // The margin animates to zero over 0.7 s. With a DecelerationRatio of 0.85, the
                // last 85% of that time is spent slowing down.
                ThicknessAnimation transition = new ThicknessAnimation()
                {
                    Duration = TimeSpan.FromSeconds(0.7),
                    DecelerationRatio = 0.85,
                    To = new Thickness(0.0, 0.0, 0.0, 0.0)
                };

                // A New navigation starts 40 units in from the left, and a Back navigation starts
                // with a 300-unit right margin. Other modes leave From unset, so the animation
                // runs from the page's current margin. If the content is not a Page, the cast
                // gives null and the call throws, which is logged.
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
                {
                    transition.From = new Thickness(40.0, 0.0, 0.0, 0.0);

                }
                else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
                {
                    transition.From = new Thickness(0.0, 0.0, 300, 0);
                }
                (e.Content as Page).BeginAnimation(MarginProperty, transition);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog(nameof(PanelController) + ":" + "WrapperFrame_Navigating", ex);
            }
        }

        private void NavigationFrame_Navigated(object sender, NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Applies the same slide-in as WrapperFrame_Navigating, for pages entering the navigation
        /// frame.
        /// </summary>
        private void NavigationFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                ThicknessAnimation transition = new ThicknessAnimation()
                {
                    Duration = TimeSpan.FromSeconds(0.7),
                    DecelerationRatio = 0.85,
                    To = new Thickness(0.0, 0.0, 0.0, 0.0)
                };

                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
                {
                    transition.From = new Thickness(40.0, 0.0, 0.0, 0.0);

                }
                else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
                {
                    transition.From = new Thickness(0.0, 0.0, 300, 0);
                }
                (e.Content as Page).BeginAnimation(MarginProperty, transition);
            }
            catch(Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog(nameof(PanelController) + ":" + "NavigationFrame_Navigating", ex);
            }
        }

        private void NavigationFrame_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }

    /// <summary>
    /// Interaction logic for PanelLogin.xaml
    /// </summary>
    public partial class PanelLogin : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor attaches PanelLogin_LoginCompleted to LoginCompleted. UpdateUI raises
        /// the event whenever the state becomes validDocID.
        /// </summary>
        public delegate void LoginInoorCompleted();
        private event LoginInoorCompleted LoginCompleted;
        /// <summary>
        /// ActiveCurDoc uses these two user32 calls to bring the document's window forward and
        /// focus it after a browser login.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        private string uniquePanelId;

        /// <summary>
        /// Each value maps to one layout in UpdateUI; validDocID is the only state that leaves the
        /// login page.
        /// </summary>
        enum loginState
        {
            startLogin,
            unsuccessLogin,
            firstUnsuccessLogin,
            failedLogin,
            validDocID,
            invalidDocID,
        }

        private loginState _currentState;

        /// <summary>
        /// The setter calls UpdateUI on every assignment, even when the value is unchanged, so
        /// setting validDocID twice raises LoginCompleted twice.
        /// </summary>
        private loginState CurrentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                if (_currentState != value)
                    _currentState = value;
                UpdateUI(_currentState);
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

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so RootFontSize already holds
        /// the add-in's root size when bindings first read it.
        /// </summary>
        private double _rootFontSize = BelvenixAddin.GetRootFontSize();


        public PanelLogin(string uniquePanelIdInit)
        {
            uniquePanelId = uniquePanelIdInit;
            InitializeComponent();
            LoginCompleted += this.PanelLogin_LoginCompleted;
            // Tries the stored JWT as a first attempt without awaiting it. Because firstTry is
            // set, a rejected or failed token just shows the sign-in grid with an empty message
            // instead of an error. Exceptions stay inside VerifyLogin.
            _ = VerifyLogin(SingletonGlobal.GetJwtToken(), false, true);
        }

        /// <summary>
        /// LoginINoor's result has three values: true means logged in, false means rejected, and
        /// null means the attempt failed. On a first try, false and null both become
        /// firstUnsuccessLogin. Otherwise false becomes unsuccessLogin and null becomes
        /// failedLogin. On true the final state is left to SetActiveDocID. A thrown exception
        /// returns null with failedLogin.
        /// </summary>
        private async Task<bool?> VerifyLogin(string token, bool sendLog = false, bool firstTry = false)
        {
            try
            {
                CurrentState = loginState.startLogin;
                bool? isLogined = await SingletonUser.Instance.LoginINoor(token);
                if (isLogined != true && firstTry)
                {
                    CurrentState = loginState.firstUnsuccessLogin;
                    return isLogined;
                }
                if (isLogined == true)
                {
                    if (sendLog) SendLog();
                    // SetErrorCacheReliability reads the pane's ActiveDocID before SetActiveDocID
                    // may replace it, so the cache check uses the ID already stored for the pane.
                    await SetErrorCacheReliability();
                    await SetActiveDocID();
                }
                else
                {
                    if (isLogined == false)
                    {
                        CurrentState = loginState.unsuccessLogin;
                    }
                    else
                    {
                        CurrentState = loginState.failedLogin;
                    }
                }
                return isLogined;
            }
            catch (Exception e)
            {
                CurrentState = loginState.failedLogin;
                ServiceAddInReporter.Instance.makeLog(nameof(PanelLogin) + ":" + nameof(VerifyLogin), e, forceLog:true);
                return null;
            }
        }

        /// <summary>
        /// Example: a stored ID of 42 that the server confirms gives validDocID and returns at
        /// once, with nothing written or saved. If 42 is rejected, the local copy becomes -1 and a
        /// new ID is requested. A positive new ID is stored on the pane, written as a document
        /// property and gives validDocID. Zero or less gives invalidDocID and stops there.
        /// </summary>
        private async Task SetActiveDocID()
        {
            var activeDocID=SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID;
            if (activeDocID > 0)
            {
                var isValid = await SingletonUser.Instance.VerifyDocumentID((int)activeDocID);
                if (isValid) CurrentState = loginState.validDocID;
                else activeDocID = -1;
            }

            if (activeDocID <= 0)
            {
                var docID=await SingletonUser.Instance.GetDocumentID();
                if (docID > 0)
                {
                    SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID = docID;
                    CurrentState = loginState.validDocID;
                }
                else
                {
                    CurrentState = loginState.invalidDocID;
                    return;
                }

                Document curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
                // Saved is read before the property is written, so a document that was clean
                // beforehand is saved again afterward. A document with an empty Path has never
                // been saved to disk and is skipped.
                bool isSaved = curDoc.Saved;
                BelvenixAddin.ModifyProperty(AppConstants.CP_DocumentID, SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID, uniquePanelId);
                if (isSaved)
                {
                    if (!String.IsNullOrEmpty(curDoc.Path))
                        curDoc.Save();
                }
            }
        }

        /// <summary>
        /// Finds the window handle of the document's active window, brings it to the foreground and
        /// gives it focus. Any failure is ignored.
        /// </summary>
        private void ActiveCurDoc()
        {
            try
            {
                Document curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
                IntPtr wpfInForegroundWindow = ProjectUtils.GetActiveWindowHwnd(curDoc.ActiveWindow);
                SetForegroundWindow(wpfInForegroundWindow);
                SetFocus(wpfInForegroundWindow);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs inside UpdateUI's Dispatcher.Invoke, so FlagRibbon is set and the main panel is
        /// navigated to on the UI thread.
        /// </summary>
        private void PanelLogin_LoginCompleted()
        {
            BelvenixAddin.FlagRibbon = true;
            Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
        }

        /// <summary>
        /// With no saved date (null or empty), the method returns early and leaves the pane's
        /// IsErrorCacheReliable unchanged.
        /// </summary>
        private async Task SetErrorCacheReliability()
        {
            string savedDate = GetLastErrorCacheSavedDate();
            if (string.IsNullOrEmpty(savedDate))
                return;
            string docID = (SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID).ToString();
            bool result = await SingletonGlobal.Instance.IsErrorCacheReliable(savedDate, docID);
            SingletonGlobal.DicsTaskPane[uniquePanelId].IsErrorCacheReliable = result;
        }
        /// <summary>
        /// Returns null when no custom XML part uses the errors namespace or the root has no
        /// SavedDate attribute. Returns an empty string if reading throws. SetErrorCacheReliability
        /// treats both cases the same.
        /// </summary>
        public string GetLastErrorCacheSavedDate()
        {
            Document curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
            string errorCacheNameSpaceString = AppConstants.NS_Errors;
            CustomXMLParts errorCacheXmlParts;
            try
            {
                errorCacheXmlParts = curDoc.CustomXMLParts.SelectByNamespace(errorCacheNameSpaceString);
                if (errorCacheXmlParts.Count == 0)
                    return null;
                CustomXMLPart errorCacheCustumXmlPart = errorCacheXmlParts[1];

                CustomXMLNode errorCacheDateNode = errorCacheCustumXmlPart.SelectSingleNode("/*/@SavedDate");
                return errorCacheDateNode?.Text;
            }
            catch (Exception ex)
            {
            }
            return "";
        }

        /// <summary>
        /// In token mode, a user who already has an ID skips the login and only redoes the cache
        /// and document-ID steps. Without an ID, the browser login page opens and the socket
        /// listener starts on a pool thread, so its polling does not block the UI. In
        /// username/password mode, the token request also runs on a pool thread.
        /// </summary>
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ctsKeyUp = new CancellationTokenSource();

                if (!BelvenixAddin.LoginWithUserPass)
                {
                    if (SingletonUser.Instance.ID > 0)
                    {
                        await SetErrorCacheReliability();
                        await SetActiveDocID();
                    }
                    else
                    {
                        SingletonGlobal.OpenUrl(SingletonNetwork.Instance.BaseAddress + "users/login/");

                        System.Threading.ThreadPool.QueueUserWorkItem(listenServer, ctsKeyUp);
                    }
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(LoginWithTempServer, ctsKeyUp);
                }

            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog(nameof(PanelLogin) + ":" + nameof(btnLogin_Click), ex, forceLog:true);
            }
        }

        /// <summary>
        /// Posts the configured username and password as JSON. On a success status it reads the
        /// response as a string-to-string map and passes its "token" entry to VerifyLogin as a
        /// normal, non-first attempt. A missing "token" key or non-string values throw and end as
        /// failedLogin.
        /// </summary>
        private async void LoginWithTempServer(object obj)
        {
            // ServicePointManager.SecurityProtocol is process-wide, so this setting applies to
            // every later connection made through it, not only this request.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            try
            {
                var data = new
                {
                    username = BelvenixAddin.LoginUser,
                    password = BelvenixAddin.LoginPass

                };
                using var httpClient = new HttpClient();

                using var Request = new HttpRequestMessage();
                Request.Method = HttpMethod.Post;
                Request.RequestUri = new Uri(SingletonNetwork.Instance.BaseAddress, "/api-token-auth/");
                Request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

                using var Response = await httpClient.SendAsync(Request);


                if (Response.IsSuccessStatusCode)
                {
                    string responseString = await Response.Content.ReadAsStringAsync();
                    var token = (IDictionary<string, string>)JsonConvert.DeserializeObject(responseString, typeof(IDictionary<string, string>));
                    _ = VerifyLogin(token["token"]);
                }
                else
                {
                    CurrentState = loginState.unsuccessLogin;
                }
            }
            catch (Exception ex)
            {
                CurrentState = loginState.failedLogin;
                ServiceAddInReporter.Instance.makeLog(nameof(PanelLogin) + ":" + nameof(LoginWithTempServer), ex, forceLog:true);
            }
        }

        /// <summary>
        /// Binds loopback port 9808 and polls for a pending connection every 500 ms. It accepts one
        /// connection and treats everything received as the token, logging the login when it
        /// succeeds. It then focuses the document window and leaves the loop. If the port cannot be
        /// bound, Start throws and the state becomes failedLogin. The finally block closes the
        /// socket and stops the listener in every case.
        /// </summary>
        private async void listenServer(object obj)
        {
            TcpListener myList = null;
            Socket s = null;
            try
            {
                IPAddress ipAd = IPAddress.Parse("127.0.0.1");
                myList = new TcpListener(ipAd, 9808);
                myList.Start();

                while (true)
                {
                    if (!myList.Pending())
                    {
                        Thread.Sleep(500);
                        continue;

                    }
                    else
                    {
                        s = myList.AcceptSocket();
                        byte[] ByData = new byte[1024];
                        int recv = 0;
                        string htmlBody = "";
                        // Receive returns 0 only when the sender closes its side, so the loop
                        // joins 1024-byte chunks until then. ASCII decoding turns any byte above
                        // 127 into '?'.
                        while ((recv = s.Receive(ByData)) > 0)
                        {
                            htmlBody += Encoding.ASCII.GetString(ByData, 0, recv);
                        }
                        var res = await VerifyLogin(htmlBody, true);

                        // After the await, the code may run on a pool thread, so CheckAccess
                        // decides whether ActiveCurDoc must be marshalled to the UI dispatcher.
                        // Both branches end the listening loop.
                        if (Dispatcher.CheckAccess())
                        {
                            if (SingletonUser.Instance.ID > 0)
                                ActiveCurDoc();
                            break;
                        }
                        else
                        {
                            Dispatcher.Invoke(() =>
                            {
                                if (SingletonUser.Instance.ID > 0)
                                {
                                    ActiveCurDoc();
                                }
                            });
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error..... " + e.StackTrace);
                CurrentState = loginState.failedLogin;
                ServiceAddInReporter.Instance.makeLog(nameof(PanelLogin) + ":" + nameof(listenServer), e, forceLog:true);
            }
            finally
            {
                if (s != null)
                    s.Close();

                if (myList != null)
                    myList.Stop();
            }
        }


        /// <summary>
        /// Sends one debug entry holding the local time in 12-hour form. Any failure is swallowed
        /// so that logging cannot affect the login.
        /// </summary>
        private void SendLog()
        {
            try
            {
                List<object> logMsgs = new List<object>();
                logMsgs.Add("Login -- " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"));
                ServiceAddInReporter.Instance.SubmitLog(LogMessageType.DebugInfo, logMsgs, null, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispatcher.Invoke lets pool threads such as the listener and the token request call this
        /// method, and it blocks them until the UI has changed. startLogin does not touch
        /// gridSignin, so the sign-in grid keeps whatever visibility it had before.
        /// </summary>
        private void UpdateUI(loginState state)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    switch (state)
                    {
                        case loginState.firstUnsuccessLogin:
                            loginMessage.Content = "";
                            invalidTokenGrid.Visibility = Visibility.Collapsed;
                            MainPanel.Visibility = Visibility.Visible;
                            gridSignin.Visibility = Visibility.Visible;
                            break;
                        case loginState.startLogin:
                            invalidTokenGrid.Visibility = Visibility.Collapsed;
                            MainPanel.Visibility = Visibility.Visible;
                            loginMessage.Content = "در حال ورود به پاک‌نویس...";
                            break;
                        case loginState.unsuccessLogin:
                        case loginState.failedLogin:
                            invalidTokenGrid.Visibility = Visibility.Collapsed;
                            MainPanel.Visibility = Visibility.Visible;
                            loginMessage.Content = "خطا در ورود به پاک‌نویس!\nلطفاً لحظاتی دیگر دوباره تلاش کنید.";
                            gridSignin.Visibility = Visibility.Visible;
                            break;
                        case loginState.validDocID:
                            invalidTokenGrid.Visibility = Visibility.Collapsed;
                            MainPanel.Visibility = Visibility.Visible;
                            // LoginCompleted runs synchronously here. When the state is set in
                            // SetActiveDocID, navigation to the main panel happens before that
                            // method goes on to write the document property.
                            LoginCompleted?.Invoke();
                            break;
                        case loginState.invalidDocID:
                            MainPanel.Visibility = Visibility.Collapsed;
                            invalidTokenGrid.Visibility = Visibility.Visible;
                            break;
                    }
                });

            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog(nameof(PanelLogin) + ":" + nameof(UpdateUI), ex);
            }
        }

        /// <summary>
        /// Builds the help URL from the settings' base address, not from SingletonNetwork's
        /// BaseAddress.
        /// </summary>
        private void btnReadHelp_Click(object sender, RoutedEventArgs e)
        {
            SingletonGlobal.OpenUrl(Properties.Settings.Default.BaseAdderess + "helpPlus/");
        }

        /// <summary>
        /// Reruns only the document-ID step without logging in again. The task is discarded, so the
        /// click returns immediately.
        /// </summary>
        private void RetryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _ = SetActiveDocID();
        }

        /// <summary>
        /// Marking the event handled stops it from reaching a parent navigation host, so only the
        /// URL opened here is used.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            SingletonGlobal.OpenUrl(Properties.Settings.Default.BaseAdderess);
            e.Handled = true;
        }
    }
}
