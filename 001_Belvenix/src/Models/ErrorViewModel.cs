/*
 * Wraps one Error for the panel and exposes display flags that raise PropertyChanged so that WPF
 * bindings can follow them. FlagCorrectAll follows the AutoCorrectAllSetting user setting until it
 * is set on this instance. Every instance listens to Settings.Default, so that it can renotify
 * when the setting changes while no local value exists.
 */
using Belvenix.Properties;
using Belvenix.Utils;
using System;
using System.ComponentModel;

namespace Belvenix.Models
{
    public class ErrorViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public Error Model { get; set; }

        /// <summary>
        /// Null means that no local choice has been made. While it is null, the getter reads the
        /// setting.
        /// </summary>
        private bool? _flagCorrectAllChange = null;
        /// <summary>
        /// Setting the same value as the current override raises nothing. A first explicit set
        /// always stores the value, even when it equals the setting, and from then on it ignores
        /// the setting.
        /// </summary>
        public bool FlagCorrectAll
        {
            get => _flagCorrectAllChange ?? Settings.Default.AutoCorrectAllSetting;

            set
            {
                if (_flagCorrectAllChange != value)
                {
                    _flagCorrectAllChange = value;
                    OnPropertyChanged("FlagCorrectAll");
                }
            }
        }



        private bool _flagCorrectAll { get; set; }

        private bool _FlagErrorExpand { get; set; }
        /// <summary>
        /// This setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged. FlagRoots and RepeatedError do the same.
        /// </summary>
        public bool FlagErrorExpand
        {
            set { _FlagErrorExpand = value; OnPropertyChanged("FlagErrorExpand"); }
            get { return _FlagErrorExpand; }
        }
        private bool _FlagRoots { get; set; }
        public bool FlagRoots
        {
            set { _FlagRoots = value; OnPropertyChanged("FlagRoots"); }
            get { return _FlagRoots; }
        }

        private bool _isExpanded { get; set; } = false;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool _isEditable { get; set; } = true;
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (value != _isEditable)
                {
                    _isEditable = value;
                    OnPropertyChanged("IsEditable");
                }
            }
        }
        private int repeatedError = 1;
        public int RepeatedError
        {
            get { return repeatedError; }
            set
            {
                repeatedError = value;
                OnPropertyChanged("RepeatedError");
            }
        }
        public enum States
        {
            None,
            Eml_PakCorrect,
            Eml_UserCorrect,
            Eml_Ignore,
            Nvs_PakCorrect,
            Nvs_Ignore,
            Num_PakCorrect,
            Num_Ignore,
            Neshan_PakCorrect,
            Neshan_Ignore,
            ED_PakCorrect,
            ED_Ignore,
            MSV_PakCorrect,
            MSV_UserCorrect,
            MSV_Ignore
        }


        private States _State { get; set; } = States.None;
        /// <summary>
        /// Unlike the other properties, State raises no PropertyChanged, so bindings to it do not
        /// refresh when it changes.
        /// </summary>
        public States State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;
            }
        }

        private int _currentRepeatedIndex = 0;
        public int CurrentRepeatedIndex
        {
            get => _currentRepeatedIndex;
            set
            {
                if (_currentRepeatedIndex != value)
                {
                    _currentRepeatedIndex = value;
                    OnPropertyChanged("CurrentRepeatedIndex");
                }
            }
        }


        public string SingleSuggestText => Model.Type == ErrorType.Nevise ? Model.Word : Model.Word;
        public string MultiSuggestText => Model.Type == ErrorType.Neshane ? Model.Word : Model.Word;
        public ErrorViewModel(Error errorModel)
        {
            // A weak subscription, so the shared settings do not keep discarded view models alive.
            PropertyChangedEventManager.AddHandler(Settings.Default, Settings_PropertyChanged, string.Empty);
            Model = errorModel;
        }

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshSettingDefault();
        }

        /// <summary>
        /// Renotifies only while no local value exists, so that bindings pick up the new setting.
        /// An instance with an explicit value keeps it.
        /// </summary>
        public void RefreshSettingDefault()
        {
            if (_flagCorrectAllChange == null)
            {
                OnPropertyChanged("FlagCorrectAll");
            }
        }
    }
}
