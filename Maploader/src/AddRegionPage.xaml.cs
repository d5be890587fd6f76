/*
 * Runs the download and installation of one map region, chosen by the RegionId query parameter,
 * and shows its progress from the shared RegionManager on this page. OnNavigatedTo reads Level and
 * RegionId, selects the region, binds the requirements text and resumes installation when a
 * non-Idle state was restored. Progress events go through Dispatcher.BeginInvoke to the UI
 * handler, which records each state in currentState; the install button, back key and state backup
 * all read it. Completion or a storage shortage unsubscribes the handler and returns to Idle, and
 * cancelling from the app bar or the back key stops the installation and deletes the archive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using MaploaderLibrary;
using Maploader.Resources.Lang;

namespace Maploader
{
	public partial class AddRegionPage : PhoneApplicationPage
	{
		/// <summary>
		/// Held in a field so the progress handler can enable it once RegionSet succeeds and
		/// disable it during installing or after an error.
		/// </summary>
		private ApplicationBarIconButton _btnAbortInstallation;

		/// <summary>
		/// Reads the singleton on each access, so this page subscribes to the same manager that
		/// performs the installation.
		/// </summary>
		private RegionManager regionManager
		{
			get { return RegionManager.Instance; }
		}
		
		/// <summary>
		/// Set on the first OnNavigatedTo; a later arrival sets recoverFromDormant, which
		/// StartInstallRegion uses to avoid subscribing twice.
		/// </summary>
		private bool pageIsInitialized = false;
		private bool recoverFromDormant = false;
		/// <summary>
		/// Last progress state received, Idle when nothing runs; it is backed up on navigating away
		/// whenever it is not Idle.
		/// </summary>
		private ProgressState currentState = ProgressState.Idle;
		/// <summary>
		/// Number of back-stack entries removed after installation ends; it stays 0 when Level is
		/// missing or does not parse.
		/// </summary>
		private int navigationLevel = 0;
		
		public AddRegionPage()
		{
			InitializeComponent();
			InitializeApplicationBar();

			installationStatus.Text = "";
			ctlProgress.IsIndeterminate = false;
			ctlProgress.Minimum = 0;
			// The progress bar stays hidden until RegionSet reports success; its Maximum is set by
			// the download states.
			ctlProgress.Visibility = Visibility.Collapsed;
		}

		#region Setup and close methods

		private void InitializeApplicationBar()
		{
			// The bar starts hidden and appears only after a region has been accepted for
			// download.
			this.ApplicationBar = new ApplicationBar
									{
										IsMenuEnabled = false,
										IsVisible = false
									};

			_btnAbortInstallation = new ApplicationBarIconButton
			                       		{
			                       			IconUri = new Uri("/Resources/appbar.cancel.rest.png", UriKind.Relative),
			                       			IsEnabled = false,
			                       			Text = StringResources.wp7_maploader_cancel
			                       		};
			// After confirmation the install button, the cancel button and the bar are all turned
			// off so nothing can restart the attempt.
			_btnAbortInstallation.Click += (s, ea) =>
			                               	{
			                               		var result = MessageBox.Show(StringResources.wp7_maploader_exit_and_cancel_download,
			                               		                             StringResources.wp7_maploader_cancel_download,
			                               		                             MessageBoxButton.OKCancel);
			                               		if (result == MessageBoxResult.OK)
			                               		{
			                               			btnInstall.IsEnabled = false;
			                               			StopOngoingOperation(true);
			                               			_btnAbortInstallation.IsEnabled = false;
			                               			ApplicationBar.IsVisible = false;
			                               		}
			                               	};
			ApplicationBar.Buttons.Add(_btnAbortInstallation);
		}

		#endregion

		#region Progress handling

		void InstallationProgressHandler(object sender, InstallationProgressEventArgs e)
		{
			// The UI is updated through a BeginInvoke call on the page's Dispatcher, which queues
			// the handler on the UI thread.
			Dispatcher.BeginInvoke(()=> InternalInstallationProgressHandler(sender, e));
		}

		void InternalInstallationProgressHandler(object sender, InstallationProgressEventArgs e)
		{
			// Recorded before the switch so the back key and install button see the newest state;
			// some cases then reset it to Idle.
			currentState = e.currentState;

			switch(e.currentState)
			{
				case ProgressState.RegionSet:
					btnInstall.IsEnabled = false;
					// Storage is short: the page unsubscribes and returns to Idle
					// so no further progress is shown for this attempt.
					if (e.errorCode == ErrorCodes.NotEnoughStorage)
					{
						var sizeToFree = e.MissingFreeSpace;
						var msg = string.Format(StringResources.wp7_maploader_free_up_space_fmt, Helper.FormattedSize(sizeToFree), StringResources.wp7_maploader_install_btn);
						ShowErrorMessage(msg);
						regionManager.InstallationProgress -= InstallationProgressHandler;
						currentState = ProgressState.Idle;
					}
					else if (e.errorCode == 0)
					{
						// Error code 0 means the region was accepted: the information text gives
						// way to the progress bar and cancelling becomes possible.
						txtInformation.Visibility = Visibility.Collapsed;
						ctlProgress.Visibility = Visibility.Visible;
						_btnAbortInstallation.IsEnabled = true;
						ApplicationBar.IsMenuEnabled = true;
						ApplicationBar.IsVisible = true;
					}
					break;
				case ProgressState.DownloadPending:
					installationStatus.Text = StringResources.wp7_maploader_pending;
					// This Maximum is the scale that later DownloadProgress and Installing values
					// are measured against.
					ctlProgress.Maximum = e.maximumValue;
					ctlProgress.Value = 0;
					btnInstall.Visibility = Visibility.Collapsed;
					break;
				case ProgressState.Downloading:
					ctlProgress.Maximum =e.maximumValue;
					ctlProgress.Value = 0;
					// Shows the current value against the new maximum while the bar restarts at 0.
					installationStatus.Text = String.Format(StringResources.wp7_maploader_installing_number_fmt, Helper.FormattedSize((ulong) e.currentValue), Helper.FormattedSize((ulong)ctlProgress.Maximum));
					break;
				case ProgressState.DownloadProgress:
					ctlProgress.Value = e.currentValue;
					// Percent is taken against the Maximum set by an earlier pending or
					// downloading event and shown as a value out of 100.
					var percent = Helper.ToPercentage(e.currentValue, ctlProgress.Maximum);
					installationStatus.Text = String.Format(StringResources.wp7_maploader_downloading_number_fmt, percent, 100);
					break;
				case ProgressState.DownloadResuming:
					installationStatus.Text = StringResources.wp7_maploader_reconnecting;
					break;
				case ProgressState.Installing:
					// Cancelling is no longer offered once installation begins; the back key is
					// also blocked in this state.
					_btnAbortInstallation.IsEnabled = false;
					ctlProgress.Value = e.currentValue;
					var installPercent = Helper.ToPercentage(e.currentValue, ctlProgress.Maximum);
					installationStatus.Text = String.Format(StringResources.wp7_maploader_install_progress_fmt, AddRegionViewModel.Instance.DownloadRegionName, installPercent, 100);
					break;
				case ProgressState.InstallationCompleted:
					// Unsubscribing before showing the result keeps later events from this manager
					// off the page, and Idle lets the back key work again.
					regionManager.InstallationProgress -= InstallationProgressHandler;
					currentState = ProgressState.Idle;
					ShowInstallationResult(e.errorCode);
					break;
				case ProgressState.DownloadStatus:
					string txt = "Status message: " + e.currentValue.ToString() + " ";
					// The raw value is cast to the background transfer status enum so both the
					// number and its name are shown.
					txt += ((Microsoft.Phone.BackgroundTransfer.TransferStatus) e.currentValue).ToString();
					txtStatusMessages.Text = txt;
					break;
			}
		}

		void ShowInstallationResult(int errorCode)
		{
			// NotFound returns to the previous page without trimming the back stack.
			if (errorCode == ErrorCodes.NotFound)
			{
				if (NavigationService.CanGoBack)
					NavigationService.GoBack();
				return;
			}

			// getting back to main download dialogue
			for (int i = 0; i < navigationLevel; i++)
			{
				// For example, Level=2 removes two entries so that GoBack lands two pages further
				// back; entries are removed on failure too, although the page then stays open.
				NavigationService.RemoveBackEntry();
			}

			if (errorCode == 0)
			{
				NavigationService.GoBack();
				return;
			}
			else
			{
				// The failure text comes from the view model, not from the error code.
				var msg = AddRegionViewModel.Instance.InstallationFailed;
				ShowErrorMessage(msg);
			}
		}

		void ShowErrorMessage(string message)
		{
			txtInformation.Text = message;
			txtInformation.Foreground = (SolidColorBrush) Resources["InfoNoteColor"];
			txtInformation.Visibility = Visibility.Visible;
			txtRequirements.Visibility = Visibility.Collapsed;
			txtStatusMessages.Visibility = Visibility.Collapsed;
			_progressBar.Visibility = Visibility.Collapsed;
			_btnAbortInstallation.IsEnabled = false;
			btnInstall.Visibility = Visibility.Visible;
			// The button is shown but disabled, so a failed attempt cannot be restarted from this
			// page.
			btnInstall.IsEnabled = false;
		}

		#endregion

		private void btnInstall_Click(object sender, RoutedEventArgs e)
		{
			// Clicks are ignored while any operation is running, so only one installation can be
			// started.
			if (currentState == ProgressState.Idle)
			{
				StartInstallRegion();
			}
		}
		
		#region Navigation handling

		protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
		{
			switch(currentState)
			{
				case ProgressState.InstallationStarted:
				case ProgressState.RegionSet:
				case ProgressState.DownloadPending:
				case ProgressState.DownloadProgress:
				case ProgressState.DownloadResuming:
					// The navigation is cancelled even after OK; the page stays and later state
					// changes arrive through progress events.
					e.Cancel = true;
					var text = string.Format(StringResources.wp7_maploader_exit_and_cancel_download, "\n");
					var caption = StringResources.wp7_maploader_cancel_download;
					var result = MessageBox.Show(text, caption, MessageBoxButton.OKCancel);
					if (result == MessageBoxResult.OK)
					{
						StopOngoingOperation(true);
					}
					break;
				case ProgressState.Downloading:
				case ProgressState.Installing:
					// Downloading and Installing swallow the back key without offering to cancel.
					e.Cancel = true;
					break;
				case ProgressState.Idle:
					base.OnBackKeyPress(e);
					break;
				// Other states leave e.Cancel untouched and skip the base call.
				default:
					break;
			}
		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
			if (currentState != ProgressState.Idle)
			{
				// Saved so that OnNavigatedTo can restore it and resume; Idle is not saved.
				var storage = new TransientDataStorage();
				storage.Backup("currentState", currentState);
			}

			base.OnNavigatedFrom(e);
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			if (pageIsInitialized)
				recoverFromDormant = true;
			
			pageIsInitialized = true;

			// restore state
			var storage = new TransientDataStorage();
			// A restored non-Idle state causes StartInstallRegion to run further down in this
			// method.
			currentState = storage.Restore<ProgressState>("currentState");

			// get parameters
			if (NavigationContext.QueryString.ContainsKey("Level"))
			{
				var levelString = NavigationContext.QueryString["Level"];
				int.TryParse(levelString, out navigationLevel);
			}
			
			if (NavigationContext.QueryString.ContainsKey("RegionId"))
			{
				var regionIdString = NavigationContext.QueryString["RegionId"];
				var nRegionIdToDownload = 0;
				// An id that does not parse stays 0 and is still passed to SetDownloadRegion.
				int.TryParse(regionIdString, out nRegionIdToDownload);

				regionManager.SetDownloadRegion(nRegionIdToDownload);
				// set ui
				LayoutRoot.DataContext = AddRegionViewModel.Instance;
				// OneTime reads the requirements text once when bound; later changes to it do not
				// reach the page.
				var txtRequirementsBinding = new Binding
				                        	{
				                        		Source = LayoutRoot.DataContext,
				                        		Path = new PropertyPath("DownloadRequirementsText"),
				                        		Mode = BindingMode.OneTime
				                        	};
				txtRequirements.SetBinding(TextBlock.TextProperty, txtRequirementsBinding);
			}
			else
			{
				Tracer.TraceError("No region specified for download!");
			}


			if (currentState != ProgressState.Idle)
			{
				// Resumes the interrupted operation with the restored state.
				StartInstallRegion();
			}
			
			base.OnNavigatedTo(e);
		}

		#endregion

		#region Starting and stopping of installation
		
		void StartInstallRegion()
		{
			btnInstall.Visibility = Visibility.Collapsed;
			// After dormancy with an operation under way the handler is already attached, so it is
			// not added again, which would double every event.
			if (!recoverFromDormant || currentState == ProgressState.Idle)
			{
				// Set before InstallRegion is called, so the back key already asks for
				// confirmation while the operation starts.
				currentState = ProgressState.InstallationStarted;
				regionManager.InstallationProgress += InstallationProgressHandler;
			}
			// Called both for a fresh start and when resuming after dormancy.
			regionManager.InstallRegion();
		}

		void StopOngoingOperation(bool deleteDownloadArchive)
		{
			// Both callers pass true, so cancelling always deletes the downloaded archive.
			regionManager.StopInstallation(deleteDownloadArchive);
		}
		
		#endregion

	}
}
