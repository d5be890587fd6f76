/*
 * Singleton view model that reads installed regions and error state from ContentFileManager and
 * passes region-deletion choices on to RegionManager. It holds no state of its own, so each getter
 * reflects the managers' current values.
 */
using System.Collections.ObjectModel;
using System.Windows;
using MaploaderLibrary;
using Maploader.Resources.Lang;
using System.Windows.Controls;


namespace Maploader
{
    public class MainViewModel
    {
        public static MainViewModel Instance 
        {
            get
            {
                return instance;
            }
        }
        private static MainViewModel instance = new MainViewModel();

        /// <summary>
        /// Any nonzero OperationError yields the localized message, with a newline as argument {0}
        /// and the manager's ErrorText as {1}. Zero yields null.
        /// </summary>
        public string InitializationError
        {
            get
            {
                if (ContentFileManager.Instance.OperationError != 0)
                {
                    return string.Format(StringResources.wp7_maploader_connect_to_network, "\n", ContentFileManager.Instance.ErrorText);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Only records the choice in RegionManager; the actual deletion happens elsewhere.
        /// </summary>
        public void SelectRegionForDeletion(string regionName)
        {
            RegionManager.Instance.SelectRegionForDeletion(regionName);
        }

        public Collection<RegionItem> InstalledRegions
        {
            get
            {
                return ContentFileManager.Instance.InstalledRegions;
            }
        }

        public string DeleteConfirmation
        {
            get
            {
                return StringResources.wp7_maploader_confirm_delete_map_hdr;
            }
        }
    }
}
