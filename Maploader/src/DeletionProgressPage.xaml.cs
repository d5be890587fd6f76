using MaploaderLibrary;
using Maploader.Resources.Lang;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Maploader
{
    public partial class DeletionProgressPage : PhoneApplicationPage
    {
        private RegionManager regionManager
        {
            get
            {
                return RegionManager.Instance;
            }    
        }
        private bool deletionOngoing;
        private bool pageIsInitialized;
        private RegionItem deletionRegion;
        private bool removeBackEntry;

        public DeletionProgressPage()
        {
            InitializeComponent();
            // The handler is attached once per page instance, removed after a completion that
            // is not a cancel, and attached again when a later arrival restarts the
            // deletion.
            regionManager.DeletionProgress += new DeletionProgressEventHandler(OnDeletionProgress);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The query key is case-sensitive. RegionPage sends "RemoveBackEntry", so this flag is
            // set only for deletions started from that page.
            if ( NavigationContext.QueryString.ContainsKey("RemoveBackEntry") )
            {
                bool.TryParse(NavigationContext.QueryString["RemoveBackEntry"], out removeBackEntry);
            }
            deletionRegion = regionManager.regionForDeletion;
            // The first arrival leaves the start to OnPageLoaded. A later arrival on the same
            // instance starts the deletion here, so the work does not start twice on first
            // display.
            if ( pageIsInitialized )
            {
                regionManager.DeletionProgress -= OnDeletionProgress;
                regionManager.DeletionProgress += OnDeletionProgress;
                StartDeleteRegion();
            }
            pageIsInitialized = true;
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            StartDeleteRegion();
        }

        private void StartDeleteRegion()
        {
            deletionOngoing = true;
            // A null region means every region is removed; otherwise only the selected region is
            // deleted.
            if (deletionRegion != null)
            {
                PageTitle.Text = deletionRegion.RegionName;
                messageArea.Text = StringResources.wp7_maploader_wait_delete;
                regionManager.DeleteSelectedRegion();
            }
            else
            {
                PageTitle.Text = StringResources.wp7_maploader_my_maps;
                messageArea.Text = StringResources.wp7_maploader_wait_delete_all;
                regionManager.RemoveAllMapDataAsync();
            }
        }

        private void OnDeletionProgress(object sender, DeletionProgressEventArgs e)
        {
            // Progress events are marshalled to the UI thread because they update controls.
            Dispatcher.BeginInvoke(
                () => InternalOnDeletionProgress(sender,e)
                );
        }

        private void InternalOnDeletionProgress(object sender, DeletionProgressEventArgs e)
        {
            switch (e.currentState)
            {
                case ProgressState.deleteInitialized:
                    {
                        progressBarDeletion.Value = e.currentValue;
                        progressBarDeletion.Maximum = e.maximumValue;
                        textBlockDeletion.Text = StringResources.wp7_maploader_deleting;
                        break;
                    }
                case ProgressState.contentDeleted:
                    {
                        progressBarDeletion.Value = e.currentValue;
                        break;
                    }
                case ProgressState.deletionCompleted:
                    {
                        // ignore completion caused by a user cancel
                        if (ErrorCodes.Cancelled != e.errorCode)
                        {
                            deletionOngoing = false;
                            // unregister deletion progress related event handler
                            regionManager.DeletionProgress -= OnDeletionProgress;

                            // With NotFound the page stays open. With any other code it optionally
                            // removes the back entry and then goes back.
                            if (ErrorCodes.NotFound != e.errorCode)
                            {
                                if (removeBackEntry)
                                {
                                    // When the flag is set, the previous page is removed from the
                                    // back stack before going back.
                                    NavigationService.RemoveBackEntry();
                                }
                                if (NavigationService.CanGoBack)
                                {
                                    NavigationService.GoBack();
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Cancel back key press event, so that bluring the application won't get the maploader library confused
        /// whilst the deletion is in progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackKeyPressed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back is blocked until a completion other than a cancel clears the flag.
            if (deletionOngoing)
            {
                e.Cancel = true;
            }

        }
    }
}
