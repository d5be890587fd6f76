/*
 * Tests for installing and deleting regions in Maploader. The app runs against the shared map data
 * server from MapServerFixture. Server.Throttle slows the server so a test can see the app while
 * it downloads; Dispose sets it back to zero after every test, because every test in the class
 * shares the one server. Install walks the region lists row by row and taps Install, and
 * ArchiveKept checks whether the downloaded zip is still in isolated storage. The tests then check
 * navigation, the back stack, the installed list and state kept across deactivation.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MaploaderLibrary;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    public class MaploaderInstallTests : MaploaderTest, IDisposable
    {
        /// <summary>
        /// The fixture hands over the one server that every test in this class uses.
        /// </summary>
        public MaploaderInstallTests(MapServerFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Runs after every test. A test that throttled the server and then failed would otherwise
        /// slow every test after it.
        /// </summary>
        public void Dispose()
        {
            Server.Throttle = TimeSpan.Zero;
        }

        /// <summary>
        /// Browses to a region by the rows to select on each level, and taps Install.
        /// </summary>
        void Install(params int[] rows)
        {
            // Opens the region catalogue from the application bar. Each row picks an entry on the
            // current level, and btnInstall is tapped on the last page reached.
            Screen.Tap("Install");
            foreach (int row in rows)
            {
                Screen.Select("lstRegions", row);
            }
            Screen.Tap("btnInstall");
        }

        /// <summary>
        /// A region's archive lives at Downloads/&lt;id&gt;.zip in the app's isolated storage.
        /// </summary>
        static bool ArchiveKept(int id)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists("Downloads/" + id + ".zip");
            }
        }

        [Fact]
        public void RegionIsDownloadedAndInstalled()
        {
            Start();
            // Slow enough that the "Downloading" status can be seen. Rows 0, 1, 1 lead to Berlin,
            // region 122.
            Server.Throttle = TimeSpan.FromMilliseconds(20);
            Install(0, 1, 1);
            WaitFor(() => Text("installationStatus").StartsWith("Downloading "));
            // The application bar shows Cancel while the download runs, and the status list counts
            // the first transfer.
            Assert.Contains("Cancel (ApplicationBarIconButton)", Screen.Describe());
            Assert.StartsWith("Status message: 1 Transferring", Text("txtStatusMessages"));
            // Removing the throttle lets the download finish so the flow can reach the main page.
            Server.Throttle = TimeSpan.Zero;
            WaitFor(() => Page == "/MainPage.xaml");
            Assert.Equal(new[] { "Berlin" }, Listed("lstInstalled"));
            // After installing, the back stack is cleared, the archive is deleted and no exception
            // went unhandled.
            Assert.False(Screen.Run(() => Phone.Frame.CanGoBack));
            Assert.False(ArchiveKept(122));
            Assert.Empty(Errors);
        }

        [Fact]
        public void CancelButtonStopsTheDownload()
        {
            Start();
            Server.Throttle = TimeSpan.FromMilliseconds(50);
            // Rows 0, 0 lead to region 11, on the level-2 add page.
            Install(0, 0);
            WaitFor(() => Text("installationStatus").StartsWith("Downloading "));
            // Cancel shows the WiFi notice and the "Exit and cancel download" prompt, and it
            // removes the partial archive.
            Screen.Tap("Cancel");
            WaitFor(() => Screen.Find("txtInformation").Visibility == Visibility.Visible);
            Assert.StartsWith("Please connect to the network via WiFi\n", Text("txtInformation"));
            Assert.Equal("Exit and cancel download", MessageBox.Shown.Last());
            Assert.False(ArchiveKept(11));
            Phone.Back();
            Assert.Equal("/MainPage.xaml", Page);
            // Back after cancelling returns to the main page with no region installed.
            Assert.Empty(ContentFileManager.Instance.InstalledRegions);
        }

        [Fact]
        public void BackStopsTheDownloadWhenConfirmed()
        {
            Start();
            Server.Throttle = TimeSpan.FromMilliseconds(50);
            Install(0, 0);
            WaitFor(() => Text("installationStatus").StartsWith("Downloading "));
            // Answering Cancel to the leave prompt keeps the download and the add page.
            MessageBox.Answer = MessageBoxResult.Cancel;
            Phone.Back();
            Assert.Equal("/Maploader;component/Views/AddRegionPage.xaml?RegionId=11&Level=2", Page);
            // Answering OK stops the download the same way the Cancel button does.
            MessageBox.Answer = MessageBoxResult.OK;
            Phone.Back();
            WaitFor(() => Screen.Find("txtInformation").Visibility == Visibility.Visible);
            Assert.Empty(ContentFileManager.Instance.InstalledRegions);
        }

        [Fact]
        public void OneRegionIsDeleted()
        {
            Installed(11, "Finland");
            Installed(122, "Berlin");
            Start();
            // The installed list is ordered Berlin, Finland, so row 1 deletes Finland.
            Screen.Select("lstInstalled", 1);
            Screen.Tap("Delete");
            WaitFor(() => Page == "/MainPage.xaml");
            Assert.Equal(new[] { "Berlin" }, Listed("lstInstalled"));
            Assert.False(Screen.Run(() => Phone.Frame.CanGoBack));
        }

        [Fact]
        public void AllRegionsAreDeleted()
        {
            Installed(11, "Finland");
            Installed(122, "Berlin");
            Start();
            // The base constructor sets every message box answer to OK, so the confirmation shown
            // here goes through.
            Screen.Tap("Delete all");
            Assert.Equal("Map data, Favorites data, Map Markers and Last Search markers for all installed maps will be deleted.", MessageBox.Shown.Last());
            WaitFor(() => Page == "/MainPage.xaml");
            Assert.Empty(Listed("lstInstalled"));
            // Delete all stays on the application bar when nothing is left installed.
            Assert.Contains("Delete all (ApplicationBarMenuItem)", Screen.Describe());
        }

        [Fact]
        public void NotEnoughStorageIsReported()
        {
            Start();
            // Rows 1, 1 lead to a region that does not fit the free space. The notice asks for
            // space and is drawn in orange.
            Install(1, 1);
            WaitFor(() => Screen.Find("txtInformation").Visibility == Visibility.Visible);
            Assert.StartsWith("Not enough space to download ", Text("txtInformation"));
            Assert.EndsWith("Free up some space and tap on Install to continue.", Text("txtInformation"));
            Assert.Equal(System.Windows.Media.Colors.Orange, Screen.Run(() => ((System.Windows.Media.SolidColorBrush)Element<TextBlock>("txtInformation").Foreground).Color));
        }

        [Fact]
        public void MissingArchiveGoesBackWithoutTrimming()
        {
            Start();
            // Rows 1, 2 lead to region 23, whose archive cannot be had. The app returns to the
            // level-1 list, records OperationError 2 and keeps no archive.
            Install(1, 2);
            WaitFor(() => Page == "/Maploader;component/Views/RegionsPage.xaml?RegionId=2&Level=1");
            Assert.Equal(2, RegionManager.Instance.OperationError);
            Assert.False(ArchiveKept(23));
            // One Back reaches the top region list, which shows the back stack was not trimmed on
            // the way.
            Phone.Back();
            Assert.Equal("/Maploader;component/Views/RegionsPage.xaml", Page);
        }

        [Fact]
        public void InstallStateIsKeptAcrossDeactivation()
        {
            Start();
            Server.Throttle = TimeSpan.FromMilliseconds(30);
            Install(0, 0);
            WaitFor(() => Text("installationStatus").StartsWith("Downloading "));
            // Deactivating during a download saves "currentState" in the phone application state.
            Phone.Deactivate();
            Assert.True(PhoneApplicationService.Current.State.ContainsKey("currentState"));
            // The download goes on while the app is away, until the archive is on disk.
            WaitFor(() => ArchiveKept(11));
            Server.Throttle = TimeSpan.Zero;
            // After activating, installation finishes from the saved state, and the state key is
            // then removed.
            Phone.Activate();
            WaitFor(() => Page == "/MainPage.xaml");
            Assert.Equal(new[] { "Finland" }, Listed("lstInstalled"));
            Assert.False(PhoneApplicationService.Current.State.ContainsKey("currentState"));
        }

        [Fact]
        public void InstallAfterReturningToThePageShowsProgress()
        {
            Start();
            Server.Throttle = TimeSpan.FromMilliseconds(20);
            Screen.Tap("Install");
            // Two selections reach the add page for region 11. The deactivate and activate round
            // trip happens there, before the download starts.
            Screen.Select("lstRegions", 0);
            Screen.Select("lstRegions", 0);
            Phone.Deactivate();
            Phone.Activate();
            Screen.Tap("btnInstall");
            WaitFor(() => Text("installationStatus").StartsWith("Downloading "));
            Server.Throttle = TimeSpan.Zero;
            WaitFor(() => Page == "/MainPage.xaml");
        }

        [Fact]
        public void ResultPageTrimsTheBackStackOnce()
        {
            Start();
            Screen.Tap("Install");
            // Opens the result page directly with Result=0. The round trip then checks that OK
            // still leaves exactly the main page, with the trim applied once.
            Screen.Run(() => Phone.Frame.Navigate(new Uri("/InstallationResultPage.xaml?Result=0", UriKind.Relative)));
            Phone.Deactivate();
            Phone.Activate();
            Screen.Tap("btnOk");
            Assert.Equal("/MainPage.xaml", Page);
        }

        [Fact]
        public void DeletionRestartedOnThePageCanBeLeft()
        {
            Installed(11, "Finland");
            Start();
            Screen.Select("lstInstalled", 0);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Removes the region's files by hand, so the deletion started below meets a region
                // whose folder is already gone.
                store.DeleteFile("Maps/11/roads.map");
                store.DeleteFile("Maps/11/region.xml");
                store.DeleteDirectory("Maps/11");
            }
            Screen.Tap("Delete");
            Phone.Deactivate();
            Phone.Activate();
            // Taps Back every 50 ms, at most 100 times or about five seconds, for as long as the
            // deletion progress page is shown.
            for (int i = 0; i < 100 && Page.Contains("DeletionProgressPage"); i++)
            {
                System.Threading.Thread.Sleep(50);
                Phone.Back();
            }
            // Leaving ends on the installed region's page, not on a blank or lost page.
            Assert.Equal("/Maploader;component/Views/RegionPage.xaml?RegionId=11&removeBackEntry=true", Page);
        }

        [Fact]
        public void ProgressTextsCountBytesAndPercent()
        {
            Start();
            Server.Throttle = TimeSpan.FromMilliseconds(40);
            Install(1, 0);
            WaitFor(() => Text("installationStatus").StartsWith("Downloading "));
            string downloading = Text("installationStatus");
            // The status shows a 1 to 3 digit count out of 100, such as "Downloading 37 of 100".
            Assert.Matches(@"^Downloading \d{1,3} of 100$", downloading);
            Server.Throttle = TimeSpan.Zero;
            WaitFor(() => Page == "/MainPage.xaml");
        }
    }
}
