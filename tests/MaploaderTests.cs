/*
 * Shared setup for the Maploader tests. MapServerFixture starts one map data server from the
 * "mapdata" folder next to the test binaries; xUnit shares it through IClassFixture with every
 * test of a class and disposes it afterwards. The MaploaderTest constructor points the app at that
 * server, empties the map and download folders, clears the settings, answers message boxes with OK
 * and rescans installed content, so each test starts with no regions. Tests then place regions
 * with Installed, launch with Start and read lists with Listed.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MaploaderLibrary;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One map data server replacement for the process, serving the map data shipped with it.
    /// </summary>
    public class MapServerFixture : IDisposable
    {
        public MapServerFixture()
        {
            // Serves the map data copied beside the test binaries.
            Server = new MapDataServer.MapDataServer(Path.Combine(AppContext.BaseDirectory, "mapdata"));
        }

        public MapDataServer.MapDataServer Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Maploader as the phone runs it, against the map data server replacement, starting each
    /// test with an empty map store.
    /// </summary>
    public abstract class MaploaderTest : ProgramTest, IClassFixture<MapServerFixture>
    {
        protected MaploaderTest(MapServerFixture fixture)
        {
            Server = fixture.Server;
            // The app reads its server from this variable. A test can overwrite it before Start,
            // as the unreachable-server test does.
            Environment.SetEnvironmentVariable("MAPLOADER_SERVER", Server.Uri.ToString());
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Folders never created are skipped. The clearing expects at most one level of
                // subfolders, because DeleteDirectory on a folder that still holds entries throws.
                foreach (string folder in new[] { "Maps", "Downloads" }.Where(store.DirectoryExists))
                {
                    foreach (string sub in store.GetDirectoryNames(folder + "/*"))
                    {
                        foreach (string file in store.GetFileNames(folder + "/" + sub + "/*"))
                        {
                            store.DeleteFile(folder + "/" + sub + "/" + file);
                        }
                        store.DeleteDirectory(folder + "/" + sub);
                    }
                    foreach (string file in store.GetFileNames(folder + "/*"))
                    {
                        store.DeleteFile(folder + "/" + file);
                    }
                }
            }
            // Clears saved settings, such as a map version left by an earlier test.
            IsolatedStorageSettings.ApplicationSettings.Clear();
            MessageBox.Answer = MessageBoxResult.OK;
            // The rescan makes the content manager match the now empty store.
            ContentFileManager.Instance.Scan();
        }

        protected MapDataServer.MapDataServer Server { get; private set; }

        /// <summary>
        /// The exceptions the program left unhandled on the UI thread.
        /// </summary>
        protected System.Collections.Generic.List<Exception> Errors { get; } = new System.Collections.Generic.List<Exception>();

        /// <summary>
        /// Starts Maploader and waits for the catalogue.
        /// </summary>
        protected void Start()
        {
            // Hooks unhandled UI-thread exceptions into Errors once the app is running. It then
            // waits until the progress control collapses, meaning the catalogue has finished
            // loading.
            Phone.Start("Maploader");
            Screen.Run(() => Application.Current.UnhandledException += (s, e) => Errors.Add(e.ExceptionObject));
            WaitFor(() => Screen.Find("ctlProgress").Visibility == Visibility.Collapsed);
        }

        /// <summary>
        /// Puts a region in the map store as an installation leaves it.
        /// </summary>
        protected static void Installed(int id, string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Writes a map file and a region.xml giving the id, name, an empty description and
                // size 5.
                store.CreateDirectory("Maps/" + id);
                using (StreamWriter writer = new StreamWriter(store.OpenFile("Maps/" + id + "/roads.map", FileMode.Create)))
                {
                    writer.Write("roads");
                }
                using (StreamWriter writer = new StreamWriter(store.OpenFile("Maps/" + id + "/region.xml", FileMode.Create)))
                {
                    writer.Write("<region id=\"" + id + "\" name=\"" + name + "\" description=\"\" size=\"5\" />");
                }
            }
            // Rescans so the app sees the region as soon as it starts.
            ContentFileManager.Instance.Scan();
        }

        protected static string[] Listed(string list)
        {
            // Assumes the list's items are RegionItem; any other item type throws
            // InvalidCastException.
            return Screen.Run(() => Element<ListBox>(list).ItemsSource.Cast<RegionItem>().Select(r => r.RegionName).ToArray());
        }
    }

    public class MaploaderTests : MaploaderTest
    {
        public MaploaderTests(MapServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void InstalledMapsAreListed()
        {
            Installed(11, "Finland");
            Installed(122, "Berlin");
            Start();
            // Regions are listed by name, so Berlin comes before Finland even though it was placed
            // second.
            Assert.Equal(new[] { "Berlin", "Finland" }, Listed("lstInstalled"));
            Assert.Contains("Delete all (ApplicationBarMenuItem)\n", Screen.Describe());
            // With regions installed, Delete all is shown and not disabled.
            Assert.DoesNotContain("Delete all (ApplicationBarMenuItem) [disabled]", Screen.Describe());
        }

        [Fact]
        public void VersionsAndCatalogueLoadAtStart()
        {
            Start();
            Assert.Equal("1.2.0.0", Settings.MapVersionString);
            Assert.True(RegionManager.Instance.Initialized);
            Assert.Contains("Install (ApplicationBarIconButton)\n", Screen.Describe());
            Assert.True(Screen.Run(() => Screen.Find("_messageArea").Visibility == Visibility.Visible));
        }

        [Fact]
        public void UnreachableServerShowsNetworkError()
        {
            // Points the app at a local port that does not answer. Install is disabled and the
            // network notice is shown.
            Environment.SetEnvironmentVariable("MAPLOADER_SERVER", "http://127.0.0.1:9/");
            Start();
            Assert.StartsWith("Please connect to the network via WiFi\nor move", Text("_messageArea"));
            Assert.Contains("Install (ApplicationBarIconButton) [disabled]", Screen.Describe());
            // With no server reply, MapVersionString is set to 255.255.255.255.
            Assert.Equal("255.255.255.255", Settings.MapVersionString);
        }

        [Fact]
        public void KnownMapVersionGoesStraightToCatalogue()
        {
            // With a version already saved, startup makes exactly one server request, and the
            // saved version is kept.
            Settings.MapVersionString = "1.1.0.0";
            int before = Server.Requests;
            Start();
            Assert.Equal(before + 1, Server.Requests);
            Assert.Equal("1.1.0.0", Settings.MapVersionString);
        }

        [Fact]
        public void RegionsAreBrowsedDownTheHierarchy()
        {
            Start();
            Screen.Tap("Install");
            Assert.Equal("/Maploader;component/Views/RegionsPage.xaml", Page);
            // Each selection goes one level down. Europe row 1 is Germany, region 12 at level 2,
            // and its row 1 is Berlin, region 122 at level 3.
            Assert.Equal(new[] { "Europe", "North America" }, Listed("lstRegions"));
            Screen.Select("lstRegions", 0);
            Assert.Equal("Europe", Text("PageTitle"));
            Screen.Select("lstRegions", 1);
            Assert.Equal("/Maploader;component/Views/RegionsPage.xaml?RegionId=12&Level=2", Page);
            Assert.Equal(new[] { "Bavaria", "Berlin" }, Listed("lstRegions"));
            Screen.Select("lstRegions", 1);
            Assert.Equal("/Maploader;component/Views/AddRegionPage.xaml?RegionId=122&Level=3", Page);
            // The add page shows the region's download size.
            Assert.Equal("17.8 KB", Text("txtRequirements"));
            Phone.Back();
            // Back returns to the Germany list with its title intact.
            Assert.Equal("Germany", Text("PageTitle"));
        }

        [Fact]
        public void InstalledRegionIsViewed()
        {
            Installed(11, "Finland");
            Start();
            Screen.Select("lstInstalled", 0);
            // Opening an installed region asks its page to remove the back entry.
            Assert.Equal("/Maploader;component/Views/RegionPage.xaml?RegionId=11&removeBackEntry=true", Page);
            Assert.Equal("Finland", Text("PageTitle"));
            Assert.Contains("Delete (ApplicationBarIconButton)", Screen.Describe());
        }
    }
}
