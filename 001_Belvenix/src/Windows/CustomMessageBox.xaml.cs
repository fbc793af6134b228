/*
 * Shows a question, with an optional title, and Yes/No buttons or a single confirm button, placed
 * over the add-in's task pane. The answer comes back through Tag: true for Yes or Enter, false for
 * No or Escape, and null if the window is closed from its title bar.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Belvenix.Windows
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets/Sets Root Font Size
        /// </summary>
        public double RootFontSize { get => _rootFontSize; set { _rootFontSize = value; OnPropertyChanged(nameof(RootFontSize)); } }
        double _rootFontSize = BelvenixAddin.GetRootFontSize();

        public event PropertyChangedEventHandler PropertyChanged;
        // invoke ProeprtyCHange
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        public CustomMessageBox(string strQuestion, string strTitle = "", bool singleBtn = false)
        {
            InitializeComponent();
            lblQuestion.Text = strQuestion;
            lblTitle.Text = strTitle;
            if (string.IsNullOrWhiteSpace(strTitle))
                lblTitle.Visibility = Visibility.Collapsed;
            else
                lblTitle.Visibility = Visibility.Visible;

            // Centers the window horizontally over a task pane assumed to sit at the right screen
            // edge. Example: pane 400 and width 280 give diff 120, so Left = screen width − 400 +
            // 60. Top places the window's top edge at mid-screen.
            int diffPnlWidth = BelvenixAddin.taskpaneWidth - (int)Width;

            Left = SystemParameters.PrimaryScreenWidth - BelvenixAddin.taskpaneWidth + diffPnlWidth / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2;

            // In single-button mode, No is hidden and Yes is centered and relabeled, so the only
            // mouse answer is true.
            if (singleBtn)
            {
                YesBtn.HorizontalAlignment = HorizontalAlignment.Center;
                YesBtn.Content = "تأیید";
                NoBtn.Visibility = Visibility.Collapsed;
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Tag = false;
            Close();
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            Tag = true;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Tag = false;
                Close();
            }
            if (e.Key == Key.Return)
            {
                Tag = true;
                Close();
            }
        }

    }
}
