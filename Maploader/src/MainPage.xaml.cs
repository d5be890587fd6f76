using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Maploader.Resources.Lang;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using MaploaderLibrary;

namespace Maploader
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Height in pixels of one installed-region row; it has to match the Height="94" set on the
        /// item template in MainPage.xaml, because the context menu offset is computed from it.
        /// </summary>
        private const int ListboxItemHeight = 94;

        /// <summary>
        /// Which asynchronous request the page is waiting for. Unknown means none, and the version
        /// and region callbacks ignore events that arrive in any state other than the one they
        /// handle.
        /// </summary>
        private enum States
        {
            Unknown,
            VersionRetrieval,
            VersionAndRegionRetrieval,
            RegionRetrieval
        }

        private MainViewModel viewModel
        {
            get
            {
                return MainViewModel.Instance;
            }
        }

        /// <summary>
        /// Only StartAsyncOperation and StopAsyncOperation write this field. They also use it to
        /// decide whether the manager event handlers are currently attached.
        /// </summary>
        private States currentState;
        private VersionManager versionManager = VersionManager.Instance;
        private RegionManager regionManager = RegionManager.Instance;
        private ApplicationBarIconButton _btnInstall;
        private ApplicationBarMenuItem _btnDeleteAll;

        // protects idle detection state during page navigation
        private IdleDetectionMode storedIdledetectionMode;

        public MainPage()
        {
            InitializeComponent();

            // The application bar must be built before OnPageLoaded runs, because that handler
            // dereferences _btnInstall and _btnDeleteAll.
            InitializeApplicationBar();

            // disable screen lock during maploader execution
            storedIdledetectionMode = PhoneApplicationService.Current.UserIdleDetectionMode;
            // The previous mode is saved first so that OnBackKeyPress can put it back when the
            // user leaves this page.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            Application.Current.Exit += Current_Exit;

            // show error dialog to user if needed
            if (viewModel.InitializationError != null)
            {
                MessageBox.Show(viewModel.InitializationError);
            }
        }

        /// <summary>
        /// Both buttons start disabled and the message is hidden. The region catalog callback
        /// enables them again once the list is known.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            _btnInstall.IsEnabled = false;
            _messageArea.Visibility = Visibility.Collapsed;
            _btnDeleteAll.IsEnabled = false;

            // decide which on which type of data to retrieve initially
            if (Settings.MapVersionString == "255.255.255.255")
            {
                // With this version string the version list is fetched first and the regions
                // afterwards. Any other value goes straight to the region catalog.
                StartAsyncOperation(States.VersionAndRegionRetrieval, StringResources.wp7_maploader_looking_for_maps);
            }
            else
            {
                StartAsyncOperation(States.RegionRetrieval, StringResources.wp7_maploader_looking_for_maps);
            }

            OverrideBackgroundColor();
        }

        // there is a problem avith the theme resources
        // white theme seems not to be handled correclty by the resource system so we override the application color here
        private void OverrideBackgroundColor()
        {
            // The resource is a Color, so ToString gives "#AARRGGBB"; opaque white is how the
            // light theme shows up here.
            string currentTheme = Application.Current.Resources["PhoneBackgroundColor"].ToString();
            if(currentTheme == "#FFFFFFFF")
            {
                PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
                frame.Background = new SolidColorBrush(Colors.White);
            }
        }

        // see OverrideBackgroundColor
        private void ResetBackgroundColor()
        {
            PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            // When the light-theme visibility resource is Visible this sets a black brush;
            // otherwise it clears the background so the frame falls back to its default.
            frame.Background = (Visibility)Resources["PhoneLightThemeVisibility"] == Visibility.Visible ? new SolidColorBrush(Colors.Black) : null;
        }

        private void InitializeApplicationBar()
        {
            ApplicationBar = new ApplicationBar();

            _btnInstall = new ApplicationBarIconButton()
            {
                IconUri = new Uri("/Resources/appbar.add.rest.png", UriKind.Relative),
                IsEnabled = true,
                Text = StringResources.wp7_maploader_install_btn
            };
            _btnInstall.Click += new EventHandler(btnDownload_Click);
            ApplicationBar.Buttons.Add(_btnInstall);


            _btnDeleteAll = new ApplicationBarMenuItem()
            {
                IsEnabled = false,
                Text = StringResources.wp7_maploader_delete_all_btn
            };
            _btnDeleteAll.Click += OnDeleteAllClick;
            ApplicationBar.MenuItems.Add(_btnDeleteAll);

        }

        private void OnDeleteAllClick(object sender, EventArgs e)
        {
            string deleteConfirmationText = StringResources.wp7_maploader_confirm_delete_all_maps;
            string deleteConfirmationCaption = StringResources.wp7_maploader_confirm_delete_all_maps_hdr;

            MessageBoxResult result =
                MessageBox.Show(deleteConfirmationText, deleteConfirmationCaption, MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                // The region selected for deletion is cleared, so DeletionProgressPage finds null
                // and deletes every region instead of one.
                regionManager.ClearRegionForDeletion();
                

                MapLoaderHelper.NavigateLocal("/Views/DeletionProgressPage.xaml");

            }
        }

        /// <summary>
        /// ItemsSource is reset on every arrival on this page, including returns from the deletion
        /// page, so the list shows the current set of installed regions.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Binding doesn't work properly in this case, so we need to assign it manually
            SetListboxItemSource();
        }

        /// <summary>
        /// Restores the frame background when navigating back.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The background is reset only when the page is being left by going back; forward
            // navigation keeps the overridden color.
            if (e.NavigationMode == NavigationMode.Back)
            {
                ResetBackgroundColor();
            }
        }

        private void Current_Exit(object sender, EventArgs e)
        {
        }

        // overridden handler for back button key press that restores idle detection for other pages
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // This does not cancel the key press, so the normal back navigation still takes place.
            PhoneApplicationService.Current.UserIdleDetectionMode = storedIdledetectionMode;
        }

        /// <summary>
        /// Gets called when asynchronous download of information completes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VersionListRetrieved(object sender, VersionListRetrievedEventArgs e)
        {
            switch (this.currentState)
            {
                case States.VersionRetrieval:
                    ProcessVersionRetrieval(e);
                    break;

                case States.VersionAndRegionRetrieval:
                    ProcessVersionAndRegionRetrieval(e);
                    break;
            }
        }

        /// <summary>
        /// process return values of the first async operation
        /// </summary>
        /// <param name="e"></param>
        private void ProcessVersionRetrieval(VersionListRetrievedEventArgs e)
        {
            StopAsyncOperation();
            // Error code 0 means success, and on success nothing further is shown.
            if (e.errorCode == 0)
            {
                return;
            }

            MessageBox.Show(string.Format(StringResources.wp7_maploader_connect_to_network, "\n", versionManager.ErrorText));
        }

        private void ProcessVersionAndRegionRetrieval(VersionListRetrievedEventArgs e)
        {
            // This detaches the handlers and resets the state before the follow-up request starts,
            // so StartAsyncOperation sees Unknown and does not log a conflict.
            StopAsyncOperation();
            if (e.errorCode == 0)
            {
                // save map data version which only exists when network connection was successfule
                RegionManager.Instance.WriteMapDataVersion();

                // The region catalog is loaded only after a successful version fetch. On failure
                // no region request is made and the error text is shown instead.
                StartAsyncOperation(States.RegionRetrieval, StringResources.wp7_maploader_looking_for_maps);
                return;
            }

            ShowErrorMessage(string.Format(StringResources.wp7_maploader_connect_to_network, "\n", versionManager.ErrorText));
        }

        /// <summary>
        /// Only the install button is disabled here; the delete-all state is left unchanged.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            _messageArea.Text = message;
            _messageArea.Visibility = Visibility.Visible;
            _btnInstall.IsEnabled = false;
        }

        /// <summary>
        /// Gets called when asynchronous load of region catalog completes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegionCatalogLoaded(object sender, RegionCatalogLoadedEventArgs e)
        {
            switch (this.currentState)
            {
                case States.RegionRetrieval:
                    ProcessRegionCatalogRetrieval(e);
                    break;
            }
        }

        private void ProcessRegionCatalogRetrieval(RegionCatalogLoadedEventArgs e)
        {
            // The outcome is read from the manager's own state, not from the event arguments.
            if (regionManager.Initialized)
            {
                _btnInstall.IsEnabled = true;
                UpdateItemsVisibility();
            }
            else if (regionManager.OperationError != 0)
            {
                ShowErrorMessage(string.Format(StringResources.wp7_maploader_connect_to_network, "\n", regionManager.ErrorText));
            }
            else
            {
                Tracer.TraceError("region manager not initialized but no error was reported => unexpected");
            }


            // This runs on every path, so the handlers are detached and the progress indicator
            // hidden even after an error.
            StopAsyncOperation();
        }

        private void UpdateItemsVisibility()
        {
            // An empty list shows the message area and disables delete-all. A non-empty list hides
            // the message and enables delete-all.
            if (viewModel.InstalledRegions.Count == 0)
            {
                _messageArea.Visibility = Visibility.Visible;
                _btnDeleteAll.IsEnabled = false;
            }
            else
            {
                _messageArea.Visibility = Visibility.Collapsed;
                _btnDeleteAll.IsEnabled = true;
            }
        }

        private void StopAsyncOperation()
        {
            // The guard stops handlers from being removed twice. The progress control is hidden
            // even if no operation was running.
            if (currentState != States.Unknown)
            {
                currentState = States.Unknown;
                versionManager.VersionListRetrieved -= VersionListRetrieved;
                regionManager.RegionCatalogLoaded -= RegionCatalogLoaded;
            }

            // turn off progress indicator
            ctlProgress.Visibility = Visibility.Collapsed;
        }

        // must not get called in case there is another data request ongoing
        private void StartAsyncOperation(States operation, string progressText)
        {
            // we expect not other requests 
            if (currentState != States.Unknown)
            {
                Tracer.TraceError("Multiple async operations not handled yet!");
            }

            // The state is set before the handlers are attached and before the request starts, so
            // a callback that arrives at once is routed correctly.
            this.currentState = operation;

            // assign event handlers for requested action and progress
            versionManager.VersionListRetrieved += VersionListRetrieved;
            // Both handlers are attached for every operation; the state switch in each callback
            // filters out events that do not belong to it.
            regionManager.RegionCatalogLoaded += RegionCatalogLoaded;

            // configure and show progress bar
            ProgressBar bar = ctlProgress.progressBar;
            bar.IsIndeterminate = true;
            ctlProgress.txtProgress.Text = progressText;
            ctlProgress.Visibility = Visibility.Visible;

            // trigger the asynchronous operation
            if (States.VersionRetrieval == currentState || States.VersionAndRegionRetrieval == currentState)
            {
                versionManager.LoadVersionsAsync();
            }
            else if (States.RegionRetrieval == currentState)
            {
                regionManager.LoadRegionsCatalogAsync();
            }

        
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            // Disabling the button stops a second tap from starting another navigation while this
            // one is in progress.
            _btnInstall.IsEnabled = false;

            string pageNamePath = "/Views/RegionsPage.xaml";
            MapLoaderHelper.NavigateLocal(pageNamePath);
        }

        /// <summary>
        /// Called if list item was selected for deletion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a tap that lands on a row's TextBlock selects a region; taps on empty space do
            // nothing.
            if (e.OriginalSource is TextBlock)
            {
                TextBlock block = e.OriginalSource as TextBlock;

                viewModel.SelectRegionForDeletion(block.Text);

                SetContextMenuPosition((ListBox)sender, e);

            }
        }

        /// <summary>
        /// Positions context menu next top bar (or above if not space left) depending on orientation)
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="eventArgs"></param>
        private void SetContextMenuPosition(ListBox listBox, MouseEventArgs eventArgs)
        {
            PhoneApplicationFrame frame = ((PhoneApplicationFrame)Application.Current.RootVisual);
            bool isPortrait = frame.Orientation == PageOrientation.Portrait;
            double screenEdge = isPortrait ? frame.ActualHeight : frame.ActualWidth;

            TextBlock block = eventArgs.OriginalSource as TextBlock;
            double underTouchLocation = eventArgs.GetPosition(block).Y;
            double originalClickLocation = eventArgs.GetPosition(listBox).Y;//the position of the mouse click in the box
            //this will position the menu so that the orange baloon appears right at thee click location
            double positionOnScreen = originalClickLocation - underTouchLocation + 2 * ListboxItemHeight;

            // move the menu up if it would go beyond the screen edge
            if (positionOnScreen > screenEdge)
            {
                // Moving the menu up by the same two row heights keeps it on screen when the row
                // is near the bottom edge.
                positionOnScreen -= 2 * ListboxItemHeight;
            }

            contextMenu.VerticalOffset = positionOnScreen;
        }

        /// <summary>
        /// Handle Delete click in listbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            string deleteConfirmation = viewModel.DeleteConfirmation;
            string text = StringResources.wp7_maploader_confirm_delete_map;
            // When DeleteConfirmation is null no dialog appears and the page does not navigate.
            if (deleteConfirmation != null &&  MessageBoxResult.OK == MessageBox.Show(text, deleteConfirmation, MessageBoxButton.OKCancel))
            {

                MapLoaderHelper.NavigateLocal("/Views/DeletionProgressPage.xaml");
            }

        }

        private void SetListboxItemSource()
        {
            // Setting the source to null first makes the ListBox rebuild even when the same
            // collection instance is assigned again.
            lstInstalled.ItemsSource = null;
            lstInstalled.ItemsSource = viewModel.InstalledRegions;
        }

        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // exactly one item got selcted
            if (1 == e.AddedItems.Count && e.AddedItems[0] is RegionItem)
            {
                RegionItem item = (RegionItem)e.AddedItems[0];
                // Example: a region with Id 7 produces "?RegionId=7&removeBackEntry=true".
                // RegionPage.xaml.cs reads the "RegionId" key.
                string urlQueryString = string.Format("?{0}={1}&removeBackEntry=true", "RegionId", item.Id);
                MapLoaderHelper.NavigateLocal("/Views/RegionPage.xaml" + urlQueryString);
            }
        }
    }
}
