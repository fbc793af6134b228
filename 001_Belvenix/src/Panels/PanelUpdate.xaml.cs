/*
 * Runs the update page, which starts the shared updater and shows its progress. The constructor
 * makes the page its own binding source and subscribes to the updater's progress,
 * download-completed and setup-completed events. The update button resets the bound progress state
 * and starts the update. Each event handler switches to the UI thread and rewrites
 * DownloadProgress, DownloadStatus or IsDownloading, which the XAML displays. Loading the page
 * clears the add-in's ribbon flag and reloads the main panel's lines for this panel's id. Cancel
 * navigates to the main panel.
 */
using Belvenix.Classes;
using Belvenix.Models;
using Belvenix.Services;
using Belvenix.Singleton;
using Belvenix.Utils;
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;

namespace Belvenix.Panels
{
    public partial class PanelUpdate : Page, System.ComponentModel.INotifyPropertyChanged
	{
		private static SingletonNetwork httpClient = SingletonNetwork.Instance;
		private string uniquePanelId;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string v)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(v));
		}

		#region UI state enum
		private enum UIStatus
		{
			LookingForUpdates,
			UpdateFound,
			NoUpdatesAvailable
		}
		#endregion

		private int _downloadProgress;
		public int DownloadProgress
		{
			get => _downloadProgress; set { _downloadProgress = value; OnPropertyChanged(nameof(DownloadProgress)); } }

		private string _downloadStatus;
		public string DownloadStatus
		{
			get => _downloadStatus;
			set
			{
				_downloadStatus = value;
				OnPropertyChanged(nameof(DownloadStatus));
			}
		}

		private bool _isDownloading;
		public bool IsDownloading
		{
			get => _isDownloading;
			set { _isDownloading = value; OnPropertyChanged(nameof(IsDownloading)); }
		}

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

		public PanelUpdate(string uniquePanelIdInit)
		{
			this.uniquePanelId = uniquePanelIdInit;
			InitializeComponent();
			// The page is its own data context, so the notifying properties above feed the XAML
			// bindings.
			this.DataContext = this;
			Loaded += PanelUpdate_Loaded;
			Unloaded += PanelUpdate_Unloaded;
		}

		// A page that is left lets go of the shared updater; it attaches again when shown again.
		private void PanelUpdate_Unloaded(object sender, RoutedEventArgs e)
		{
			SingletonUpdater.Instance.ProgressChanged -= OnDownloadProgressChanged;
			SingletonUpdater.Instance.DownloadCompleted -= OnDownloadCompleted;
			SingletonUpdater.Instance.SetupCompleted -= OnSetupCompleted;
		}

		private void PanelUpdate_Loaded(object sender, RoutedEventArgs e)
		{
			// Attaches handlers to the single shared updater instance while the page is shown; its
			// callbacks drive all status changes on this page.
			SingletonUpdater.Instance.ProgressChanged += OnDownloadProgressChanged;
			SingletonUpdater.Instance.DownloadCompleted += OnDownloadCompleted;
			SingletonUpdater.Instance.SetupCompleted += OnSetupCompleted;
			BelvenixAddin.FlagRibbon = false;
			SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.ReloadLines();
		}

		private void OnDownloadProgressChanged(int progressPercentage, long bytesReceived, long totalBytesToReceive)
		{
			// Invoke runs the assignments on the page's UI thread and waits for them, so bound
			// controls are updated from the thread that owns them.
			this.Dispatcher.Invoke(() =>
			{
				DownloadProgress = progressPercentage;
				DownloadStatus = $"در حال دانلود... ({FormatBytes(bytesReceived)} از {FormatBytes(totalBytesToReceive)})";
			});
		}

		private void OnDownloadCompleted(bool success, string errorMessage)
		{
			this.Dispatcher.Invoke(() =>
			{
				// A finished download clears the downloading flag either way. Success moves the
				// status to the install step; failure shows the updater's error text and lets the
				// user try again.
				IsDownloading = false;
				if (success)
				{
					DownloadStatus = "در حال نصب...";
				}
				else
				{
					DownloadStatus = $"خطا در دانلود: {errorMessage}";
					UpdateButton.IsEnabled = true;
				}
			});
		}

		private void OnSetupCompleted(bool success)
		{
			this.Dispatcher.Invoke(() =>
			{
				if (success)
				{
					DownloadStatus = "پاک‌نویس با موفقیت نصب شد. " +
					"\n" +
					"نرم‌افزار  وُرد را ببندید و دوباره اجرا کنید.";
				}
				else
				{
					// A failed setup re-enables the button so the user can try again.
					UpdateButton.IsEnabled = true;
					DownloadStatus = "نصب پاک‌نویس با خطا مواجه شد!";
				}
			});
		}

		private string FormatBytes(long bytes)
		{
			string[] Suffix = { "B", "KB", "MB", "GB" };
			int i = 0;
			decimal dValue = bytes;
			// Divides by 1024 while the rounded quotient is at least 1. For example, 1536 gives
			// 1.5 KB, and 600 rounds 0.59 up to 1, so it shows as 0.6 KB. Zero stays 0.0 B.
			while (Math.Round(dValue / 1024) >= 1)
			{
				dValue /= 1024;
				i++;
			}
			var formatted = dValue.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
			// The left-to-right mark keeps number and unit in order inside the right-to-left
			// status text.
			return "\u200E" + formatted + " " + Suffix[i]; // Force LTR
		}

		private void UpdateButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				UpdateButton.IsEnabled = false; // Disable until update is complete
				IsDownloading = true;
				DownloadProgress = 0;
				DownloadStatus = "شروع دانلود...";
				// The call only starts the update; progress and results arrive later through the
				// handlers subscribed in the constructor.
				SingletonUpdater.Instance.UpdateToLatestVersion(true, true);
			}
			catch (Exception)
			{
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Router.NavigateTo(PanelType.MainPanel, uniquePanelId);
		}
	}
}
