/*
 * Shows one installed region and lets the user delete it. On arrival, the RegionId query value
 * picks the RegionItem that becomes the data context. The delete button asks for confirmation,
 * selects that region in RegionManager by name, and opens the deletion progress page with
 * RemoveBackEntry set. That page removes this page's back entry before going back, so the user
 * returns to the page before this one.
 */
using Maploader.Resources.Lang;
using MaploaderLibrary;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace Maploader.Views
{
    public partial class RegionPage : PhoneApplicationPage
    {
        public RegionPage()
        {
            InitializeComponent();
            InitializeApplicationBar();
        }

        private RegionItem CurrentRegion
        {
            get
            {
                return DataContext as RegionItem;
            }
        }

        private void InitializeApplicationBar()
        {
            ApplicationBar = new ApplicationBar();


            ApplicationBarIconButton deleteButton = new ApplicationBarIconButton()
            {
                IconUri = new Uri("/Resources/appbar.delete.rest.png", UriKind.Relative),
                IsEnabled = true,
                Text = StringResources.wp7_maploader_delete_btn
            };
            deleteButton.Click += OnDeleteRegionClick;
            ApplicationBar.Buttons.Add(deleteButton);

        }

        private void OnDeleteRegionClick(object sender, EventArgs e)
        {
            string deleteConfirmationText = StringResources.wp7_maploader_confirm_delete_map;
            string deleteConfirmationCaption = StringResources.wp7_maploader_confirm_delete_map_hdr;

            MessageBoxResult result =
                MessageBox.Show(deleteConfirmationText, deleteConfirmationCaption, MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                // The region is selected by name rather than Id; CurrentRegion comes from the data
                // context set in OnNavigatedTo.
                RegionManager.Instance.SelectRegionForDeletion(CurrentRegion.RegionName);
                // Produces "/Views/DeletionProgressPage.xaml?RemoveBackEntry=true", which that
                // page reads with bool.TryParse.
                string urlQueryString = string.Format("/Views/DeletionProgressPage.xaml?{0}=true", "RemoveBackEntry");
                MapLoaderHelper.NavigateLocal(urlQueryString);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // int.Parse throws if RegionId is missing from the query string or is not a number.
            int id = int.Parse(this.NavigationContext.QueryString["RegionId"]);
            RegionItem selectedItem = RegionManager.Instance.GetRegionItem(id);
            this.DataContext = selectedItem;

            
        }
    }
}
