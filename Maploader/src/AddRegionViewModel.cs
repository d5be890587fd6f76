/*
 * Supplies the display text for the region download view as read-only properties. Each one is
 * computed on every read, either from string resources or from the shared RegionManager singleton,
 * so it reflects the manager's current archive size, error text and download region. The static
 * initializer creates one shared instance, and Instance returns it.
 */
using MaploaderLibrary;
using Maploader.Resources.Lang;

namespace Maploader
{
    public class AddRegionViewModel
    {
        public static AddRegionViewModel Instance 
        {
            get
            {
                return instance;
            }
        }

        private static AddRegionViewModel instance = new AddRegionViewModel();

        public string DownloadInformation
        {
            get
            {
                return StringResources.wp7_maploader_downloading_maps;
            }
        }

        public string DownloadRequirementsText
        {
            get
            {
                // This is recomputed on each read, so it shows whatever ArchiveSize the manager
                // holds at that moment.
                return Helper.FormattedSize(RegionManager.Instance.ArchiveSize);
            }
        }

        public string InstallationSuccessfullyCompleted
        {
            get
            {
                return "This page should be deleted. you shouldn't see this string";
            }
        }

        public string InstallationFailed
        {
            get
            {
                // As on the main page: a line break for {0} and the manager's error text for {1}.
                return string.Format(StringResources.wp7_maploader_connect_to_network, "\n", RegionManager.Instance.ErrorText);
            }
        }

        public string DownloadRegionName
        {
            get
            {
                return RegionManager.Instance.downloadRegion.RegionName;
            }
        }
    }
}
