/*
 * Shows the subregions of one region, with the region and the depth both taken from the query
 * string. OnNavigatedTo stores the parent region and the level. The Loaded handler then relies on
 * that parent region to fill the list and the title. Tapping an item with subregions opens another
 * RegionsPage one level deeper; tapping a leaf opens AddRegionPage with the same parameters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using Maploader.Resources.Lang;
using MaploaderLibrary;

namespace Maploader
{
    public partial class RegionsPage : PhoneApplicationPage
    {
        RegionManager regionManager = RegionManager.Instance;
        RegionList regionList = RegionList.Instance;
        /// <summary>
        /// Depth of this page in the region tree, read from the "Level" query value and 0 when that
        /// value is absent.
        /// </summary>
        private int navigationLevel = 0;

        public RegionsPage()
        {
            InitializeComponent();

            LayoutRoot.DataContext = RegionManager.Instance;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (1 == e.AddedItems.Count)
            {
                if (e.AddedItems[0] is RegionItem)
                {
                    RegionItem selectedItem = (RegionItem)e.AddedItems[0];

                    // An item with Id 5 picked at level 1 gives "?RegionId=5&Level=2".
                    string navigationString = string.Format("?{0}={1}&{2}={3}", "RegionId", selectedItem.Id,"Level", navigationLevel+1);
                    if (selectedItem.SubRegions.Count > 0)
                    {
                        MapLoaderHelper.NavigateLocal("/Views/RegionsPage.xaml" + navigationString);
                    }
                    else
                    {
                        MapLoaderHelper.NavigateLocal("/Views/AddRegionPage.xaml" + navigationString);
                    }
                }
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }

        RegionItem parentRegion;

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Clearing the selection lets a later tap on the same item raise SelectionChanged
            // again after returning to this page.
            lstRegions.SelectedItem = null;

            int regionId = 0;
            if (NavigationContext.QueryString.ContainsKey("RegionId"))
            {
                // A missing or unparseable value leaves regionId at 0, so GetRegionItem(0) is
                // asked for the parent.
                int.TryParse(NavigationContext.QueryString["RegionId"], out regionId);
            }
            parentRegion = regionManager.GetRegionItem(regionId);

            if (NavigationContext.QueryString.ContainsKey("Level"))
            {
                int.TryParse(NavigationContext.QueryString["Level"], out navigationLevel);
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {

            // The raw resource key is replaced with the localized continent text. The check below
            // therefore has to accept both forms.
            if (null != parentRegion && parentRegion.Description == "wp7_maploader_continent")
            {
                parentRegion.Description = StringResources.wp7_maploader_continent;
            }
            // Detaching the old source first lets the item template be swapped before the new
            // items bind.
            lstRegions.ItemsSource = null;
            
            if (null != parentRegion)
            {
                // Only parents that are not continents switch to SubRegionsTemplate; continent
                // parents keep the list's existing template.
                if (parentRegion.Description != "wp7_maploader_continent" &&
                    parentRegion.Description != StringResources.wp7_maploader_continent)
                {
                    DataTemplate template = (DataTemplate)this.Resources["SubRegionsTemplate"];
                    lstRegions.ItemTemplate = template;
                }

                lstRegions.ItemsSource = parentRegion.SubRegionsList;
                this.PageTitle.Text = parentRegion.RegionName;
            }
        }
    }
}
