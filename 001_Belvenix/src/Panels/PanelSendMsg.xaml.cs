/*
 * Runs the feedback page. On load it fills in the current user's email. On send it checks that
 * both fields are filled, validates the address, and posts the message with a version line
 * appended. The post goes to one of two endpoints, depending on whether the user is signed in (ID
 * above zero). Results and errors appear in a status text that clears itself after four seconds.
 * Shift+Space in the message box inserts a zero-width non-joiner. Back or Escape returns signed-in
 * users to the profile page and others to the account page.
 */
using Belvenix.Classes;
using Belvenix.Services;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belvenix.Panels
{
    /// <summary>
    /// Interaction logic for PanelSendMsg.xaml
    /// </summary>
    public partial class PanelSendMsg : Page, System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The initial size comes from the add-in when the page is constructed; a later set
        /// notifies bindings.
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
		private void OnPropertyChanged(string v)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(v));
		}

		private static SingletonNetwork httpClient = SingletonNetwork.Instance;
		private string uniquePanelId;
        public PanelSendMsg(string uniquePanelIdInit)
        {
			uniquePanelId = uniquePanelIdInit;
			InitializeComponent();
			this.Loaded += PanelSendMsg_Loaded;
        }

		private void PanelSendMsg_Loaded(object sender, RoutedEventArgs e)
		{
			var email = SingletonUser.Instance.Email;
			// Only a non-empty stored email overwrites the box.
			if (email != "")
				emailBox.Text = email;
		}

		private async void SendMsgBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Whitespace-only input counts as empty, but the email validated and sent below is
				// the untrimmed text.
				if (msgContent.Text.Trim() == "" || emailBox.Text.Trim() == "")
				{
					ShowMessage("وارد‌کردن تمامی فیلدها ضروری است.");
					return;
				}

				string email = emailBox.Text;
				if (!IsValidEmail(email))
				{
					ShowMessage("ایمیل معتبر نیست.");
					return;
				}

				string responseString = "";
				// API call client commits in DB
				if (SingletonUser.Instance.ID > 0)
				{
                    // The signed-in branch sends email and comment. The anonymous branch below
                    // adds a fixed user field and posts to a different endpoint.
                    var data = new { email = email, comment = msgContent.Text + "\n#نسخۀ " + 2 };
                    var response = await httpClient.Post("/api/user-comments/", data, true);
                    responseString = await response.Content.ReadAsStringAsync();

					if (!response.IsSuccessStatusCode)
						ShowMessage("ثبت نظر شما با مشکل مواجه شد!");
					else
						ShowMessage("نظر شما با موفقیت ارسال شد.");
					// The message box is cleared whether or not the server accepted the post; the
					// email stays.
					msgContent.Clear();
				}
				else
				{
                    var data = new { user = "addin_user_noLogin", email = email, comment = msgContent.Text + "\n#نسخۀ " + 2 };
					var response = await httpClient.Post("/api/user-comments-chrome/", data,true);
                    responseString = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                        ShowMessage("ثبت نظر شما با مشکل مواجه شد!");
                    else
                        ShowMessage("نظر شما با موفقیت ارسال شد.");
                    msgContent.Clear();
                }
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
			{
				// A request error or a timeout is shown to the user and logged under this
				// method's name.
				ShowMessage("ثبت نظر شما با مشکل مواجه شد.");
				ServiceAddInReporter.Instance.makeLog("PanelSendMsg:SendMsgBtn_Click",ex);
			}
		}

		/// <summary>
		/// Runs fire-and-forget: it shows the text, waits four seconds without blocking the UI,
		/// then blanks it unless a newer message took its place.
		/// </summary>
		private async void ShowMessage(string msg)
		{
			int shown = ++messagesShown;
			TxtBlock_msg.Text = msg;
			await Task.Delay(4000);
			if (shown == messagesShown)
				TxtBlock_msg.Text = "";
		}
		private int messagesShown;

		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			SingletonGlobal.OpenUrl(Properties.Settings.Default.BaseAdderess + "faq/");
			e.Handled = true; // Prevent the default browser behavior
		}
		private void BackButton_Click(object sender, RoutedEventArgs e)
		{
			NavigateBack();
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				NavigateBack();
			}
		}

		private void NavigateBack()
		{
			// Signed-in users (ID above zero) go back to the profile page, others to the page for
			// users without an account.
			PanelType target = SingletonUser.Instance.ID > 0 ? PanelType.PanelProfile : PanelType.PanelWhyAccount;
			Router.NavigateTo(target, uniquePanelId);
		}

		private void Msg_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Reads the live keyboard state rather than e.Key, so Shift and Space must both be
			// down.
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				if (Keyboard.IsKeyDown(Key.Space))
				{
					// Prevent the default behavior of the space bar
					e.Handled = true;

					// Add a Zero Width Non-Joiner (ZWNJ) character at the current caret position
					var textBox = (TextBox)sender;
					int caretIndex = textBox.SelectionStart;
					// Setting Text moves the caret, so it is restored just after the inserted
					// ZWNJ. For example, a caret at 4 in "abcdef" gives "abcd", ZWNJ, "ef", with
					// the caret at 5.
					textBox.Text = textBox.Text.Insert(caretIndex, "\u200C");
					textBox.SelectionStart = caretIndex + 1;
				}
			}
		}

		private bool IsValidEmail(string email)
		{
			try
			{
				var addr = new MailAddress(email);
				return addr.Address == email;
			}
			catch
			{
				return false;
			}
		}
    }
}
