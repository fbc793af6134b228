/*
 * Shows a version heading and a list of release-note lines in a window that closes from either
 * button or from Escape.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Belvenix.Properties;
using Belvenix.Utils;

namespace Belvenix.Windows
{
    /// <summary>
    /// Interaction logic for ReleaseNoteDialog.xaml
    /// </summary>
    public partial class ReleaseNoteDialog : Window
    {
        public List<string> ReleaseNotes { get; set; }
        public string VersionNumber { get; set; }
        /// <summary>
        /// DataContext is set after both properties because they raise no change notification; the
        /// bindings read the values at the moment the context is assigned.
        /// </summary>
        public ReleaseNoteDialog(string version, List<string> msgInit)
        {
            this.InitializeComponent();
            this.VersionNumber = version;
            this.ReleaseNotes = msgInit;
            this.DataContext = this;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
    }
}
