/*
 * A dialog that shows a message passed in by the caller and closes when the user clicks the cancel
 * button or presses Escape.
 */
using System.Windows;
using System.Windows.Input;
using Belvenix.Classes;
using Belvenix.Singleton;

namespace Belvenix.Windows
{
    public partial class HintDialog : Window
    {
        private DocumentInfo curDocInfo;

        public HintDialog(DocumentInfo docInfoInit, string msgInit)
        {
            curDocInfo = docInfoInit;
            InitializeComponent();
            // The message is set after InitializeComponent, which is what creates the named text
            // block.
            msgLbl.Text = msgInit;
            DataContext = this;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChkBxShowDlg_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as System.Windows.Controls.CheckBox;
        }

        /// <summary>
        /// The window itself handles KeyDown, so Escape closes the dialog wherever focus is inside
        /// it.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
