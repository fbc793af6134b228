/*
 * Adds a word to the user's ignore list, or edits an existing entry, through Models.IgnoreUtils,
 * and shows a message for each server status. In edit mode, the passed entry is kept as tempIW
 * while a deep copy, IW, is bound to the text box and the all-documents radio button, so comparing
 * the two after editing shows what changed. AddWordToDictionary validates the text and sends an
 * add or edit request. It uses document ID "0" for all documents or the task pane's active
 * document ID otherwise, and closes with DialogResult true on 201 or 202.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belvenix.Panels;
using Belvenix.Services;
using Belvenix.Singleton;
using static Belvenix.Singleton.SingletonGlobal;

namespace Belvenix.Windows
{
    /// <summary>
    /// Interaction logic for AddtoDic.xaml
    /// </summary>
    public partial class AddtoDic : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The original entry, or null in add mode. Whether it is null decides between edit and add
        /// throughout the dialog.
        /// </summary>
        private N_IgnoredWords tempIW;
        public N_IgnoredWords IW { get; set; }
        private string uniquePanelId;

        /// <summary>
        /// Gets/Sets Root Font Size
        /// </summary>
        public double RootFontSize { get => _rootFontSize; set { _rootFontSize = value; OnPropertyChanged(nameof(RootFontSize)); } }
        double _rootFontSize = BelvenixAddin.GetRootFontSize();

        public event PropertyChangedEventHandler PropertyChanged;

        private string _errorMsg { get; set; }
        public string ErrorMsg { get => _errorMsg; set { _errorMsg = value; OnPropertyChanged(nameof(ErrorMsg)); } }

        public AddtoDic(string uniquePanelIdInit, N_IgnoredWords IWInit = null)
        {
            uniquePanelId = uniquePanelIdInit;
            InitializeComponent();
            tempIW = IWInit;

            // Edits through the bindings land on this copy, so the caller's entry is unchanged if
            // the dialog is cancelled.
            IW = IWInit != null ? IWInit.DeepCopy() : new N_IgnoredWords();

            this.DataContext = this;
            if (tempIW != null)
            {
                WndLabel.Content = "ویرایش واژه";
            }
            else
            {
                // Only AllDoc_Radio is bound, to IW.IsInAllDocs. Checking ThisDoc_Radio in the
                // same group unchecks it and pushes false into IW. In edit mode the bound value
                // alone picks the radio.
                ThisDoc_Radio.IsChecked = true;
                WndLabel.Content = "افزودن واژه";
            }
        }

        // invoke ProeprtyCHange
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        private void AddWordBtn_Click(object sender, RoutedEventArgs e)
        {
            AddWordToDictionary();
        }

        private async void AddWordToDictionary()
        {
            // Any exception in this method is caught at the end and logged, leaving the dialog
            // open with the failure message.
            try
            {
                string inputText = InputTextBox.Text;

                if (inputText.Trim() == String.Empty)
                {
                    ErrorMsg = "لطفاً واژهٔ موردنظر را وارد کنید.";
                    return;
                }

                // No digit allowed
                if (!string.IsNullOrEmpty(inputText) && inputText.All(char.IsDigit))
                {
                    ErrorMsg = "وارد کردن عدد مجاز نیست!";
                    return;
                }
                ErrorMsg = "";

                var user = new Models.IgnoreUtils();


                HttpStatusCode IgnResponse = HttpStatusCode.NoContent;

                // Edit dic
                if (tempIW != null)
                {
                    List<string> strDocID = new List<string>();
                    List<string> strprevDocID = new List<string>();

                    bool changeIgnoreDomain = IW.IsInAllDocs != tempIW.IsInAllDocs;

                    // No Change
                    if (changeIgnoreDomain == false && IW.word == tempIW.word)
                    {
                        this.DialogResult = false;
                        return;
                    }

                    // "0" marks the all-documents scope. Example: moving an entry from document 42
                    // to all documents sends new ["0"] and previous ["42"].
                    strDocID.Add(IW.IsInAllDocs ? "0" : SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID.ToString());
                    strprevDocID.Add(tempIW.IsInAllDocs ? "0" : SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID.ToString());

                    IgnResponse = await user.EditIgnoreList(inputText, IW.id, strDocID, strprevDocID);

                    // Error counts are reset only when the server took a changed word text. A
                    // change of scope alone skips the reset.
                    if (IW.word != tempIW.word && (IgnResponse == HttpStatusCode.Created || IgnResponse == HttpStatusCode.Accepted)) // Invoke Error Count Update
                        SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.ResetTotalError();
                }
                // Add to dic
                else
                {
                    string strDocID = "0";
                    if (IW.IsInAllDocs == false)
                        strDocID = SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID.ToString();

                    // Input containing an ASCII space is sent with a different category code than
                    // a single word. A ZWNJ is not a space here, so a compound joined by ZWNJ
                    // counts as one word.
                    bool hasSpace = CheckIfWordHasSpace(inputText);
                    if (hasSpace == false)
                        IgnResponse = await user.AddToIgnoreList(inputText, "SC5", strDocID, null, null);
                    else
                        IgnResponse = await user.AddToIgnoreList(inputText, "SC", strDocID, null, null);
                }

                // The dialog stays open with the message, so the user can change the word and
                // retry.
                if (IgnResponse == HttpStatusCode.Conflict) //409 - Conflict
                {
                    ErrorMsg = "این واژه در واژه\u200Cنامه موجود است.";
                }
                else if (IgnResponse == HttpStatusCode.Created || IgnResponse == HttpStatusCode.Accepted) //201 && 202
                {
                    // On success, the panel's error totals are updated for the new text, and
                    // setting DialogResult closes the dialog.
                    SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.UpdateTotalErrors(inputText, false);
                    this.DialogResult = true;
                }
                else
                {
                    ErrorMsg = "امکان اضافه\u200Cکردن واژه وجود ندارد!";
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("AddtoDic:AddWordToDictionary", ex);
                ErrorMsg = "امکان اضافه\u200Cکردن واژه وجود ندارد!";
            }
        }

        private bool CheckIfWordHasSpace(string inputText)
        {
            if (string.IsNullOrEmpty(inputText)) return false;
            else return inputText.Contains(" ");
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }

            // Enter submits through the same path as the save button. The text binding updates on
            // every change, so IW.word is already current.
            if (e.Key == Key.Return)
            {
                AddWordToDictionary();
            }
        }

        // Insert ZWNJ With Shift+Space
        private void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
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
