/*
 * Holds one ignored-word entry for data binding. Only IsChecked raises PropertyChanged, so the
 * interface sees changes to the checked state, while the other properties change without
 * notifying.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace Belvenix.Panels
{
    public class N_IgnoredWords : INotifyPropertyChanged
    {
        public string word { get; set; }
        public int id;
        /// <summary>
        /// Nullable, so it can be true, false or unset, and it starts unset.
        /// </summary>
        public bool? show_at_wordList { get; set; } = null;
        public string IgnoreWordHint { get; set; }
        public bool ignore_word { get; set; } = false;
        public string showString { get; set; }
        public string user;
        public string code { get; set; }
        public List<string> documents = null;
        public string code_label = null;
       
        private bool _isChecked;

        public bool IsInAllDocs { get; set; } = false;
        /// <summary>
        /// Setting IsChecked always raises PropertyChanged, even when the new value equals the old
        /// one.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string v)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }
        public N_IgnoredWords DeepCopy()
        {
            N_IgnoredWords c = (N_IgnoredWords)MemberwiseClone();
            // The copy gets its own document list and no listeners of the original.
            c.documents = documents == null ? null : new List<string>(documents);
            c.PropertyChanged = null;
            return c;
        }
    }
}
