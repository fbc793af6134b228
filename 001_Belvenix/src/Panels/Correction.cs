/*
 * Holds the data for a list of selectable corrections. Each Corrections entry pairs a
 * CorrectionType with a check state that starts as checked. The CorrectionType carries display
 * text, a tooltip, a subgroup and its correction codes. Both classes raise PropertyChanged, so
 * bound views refresh when the check state changes or the code collection is replaced.
 */
using Belvenix.Models;
using Belvenix.Singleton;
using System.Collections.ObjectModel;

namespace Belvenix.Panels
{
	public class Corrections : System.ComponentModel.INotifyPropertyChanged
	{
		public CorrectionType CorrectionType { get; set; }
		/// <summary>
		/// Starts true, so every correction is selected until the user clears it.
		/// </summary>
		private bool _isChecked = true;
		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				_isChecked = value;
				// Notifies on every set, even when the new value equals the old one.
				OnPropertyChanged("IsChecked");
			}
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string v)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(v));
		}
	}

	public class CorrectionType : System.ComponentModel.INotifyPropertyChanged
	{
		public string CorrectionText { get; set; }
		public string CorrectionTooltip { get; set; }
		public PrimaryCorrectionSetting.SubGroup CorrectionGroup { get; set; }
		private ObservableCollection<string> _correctionCodes = new ObservableCollection<string>();
		public ObservableCollection<string> CorrectionCodes
		{
			get { return _correctionCodes; }
			set
			{
				// Only a different collection reference raises a change here. Adding or removing
				// items inside the same collection is reported by the ObservableCollection itself.
				if (_correctionCodes != value)
				{
					_correctionCodes = value;
					OnPropertyChanged("CorrectionCodes");
				}
			}
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string v)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(v));
		}
	}
}
