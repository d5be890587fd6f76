/*
 * xUnit tests drive the Analytics singleton against a local replacement server, which a class
 * fixture starts once and points the library at through an environment variable, after wiping
 * isolated storage and the settings. The server and its received list are shared by every test, so
 * each test's constructor resets the server's knobs and records how many bundles and configuration
 * requests came before it, and the helpers look only at traffic after that mark. The library works
 * on background threads, so tests sleep or poll with WaitFor rather than assert right away.
 * Received bundles are JSON whose e.b array holds the events, flattened by ReceivedEvents into "et
 * ev" strings such as "8 sessionStart".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using System.Threading;
using InAppAnalytics;
using Microsoft.Phone.Shell;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One analytics server replacement for the process; Analytics reads its address once.
    /// </summary>
    public class AnalyticsServerFixture : IDisposable
    {
        public AnalyticsServerFixture()
        {
            // The library's background workers run on the thread pool while a test waits.
            ThreadPool.SetMinThreads(16, 16);
            Server = new AnalyticsServer.AnalyticsServer();
            // Must be set before any test creates Analytics, which reads the address once; the
            // class fixture is built before the first test constructor runs.
            Environment.SetEnvironmentVariable("ANALYTICS_CONFIG_URI", Server.ConfigUri.ToString());
            // A fresh install: no files, and no settings that another test has already read.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            IsolatedStorageSettings.ApplicationSettings.Clear();
        }

        public AnalyticsServer.AnalyticsServer Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class AnalyticsTests : IClassFixture<AnalyticsServerFixture>, IDisposable
    {
        readonly AnalyticsServer.AnalyticsServer server;
        readonly int receivedBefore;
        readonly int configBefore;
        readonly Analytics analytics;

        /// <summary>
        /// Earlier tests change AnnouncedCollector, ExpirationMinutes and CollectorStatus on the
        /// shared server, so each test starts from these values. The baselines taken here let
        /// assertions count only what this test caused.
        /// </summary>
        public AnalyticsTests(AnalyticsServerFixture fixture)
        {
            server = fixture.Server;
            server.AnnouncedCollector = null;
            server.ExpirationMinutes = 30;
            server.CollectorStatus = HttpStatusCode.OK;
            receivedBefore = server.Received.Count;
            configBefore = server.ConfigRequests;
            analytics = Analytics.Instance();
            // Every test starts with an instance initialized with "test-key"; tests that need
            // another setup dispose this one first.
            analytics.Initialize("test-key", "1.0");
        }

        public void Dispose()
        {
            // Lets work still queued or in flight finish before the next test.
            Thread.Sleep(500);
            analytics.Dispose();
        }

        /// <summary>
        /// Polls at most 100 times with 100 ms between checks, about 10 s in all. It then checks
        /// once more, so a condition that becomes true during the last sleep still passes.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        List<JsonElement> Received()
        {
            // Each received entry is a raw JSON string; the ones received before this test's
            // constructor are skipped.
            return server.Received.Skip(receivedBefore).Select(json => JsonDocument.Parse(json).RootElement).ToList();
        }

        /// <summary>
        /// The events of every bundle received since the test began, as "et ev".
        /// </summary>
        List<string> ReceivedEvents()
        {
            // et is read as a number and ev as a string, so a tap activity event becomes "3 tap".
            return Received().SelectMany(e => e.GetProperty("e").GetProperty("b").EnumerateArray())
                .Select(ev => ev.GetProperty("et").GetInt32() + " " + ev.GetProperty("ev").GetString()).ToList();
        }

        static int CachedFiles()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Counts only files matching analytics-events*.dat in the analytics folder, and
                // gives 0 while that folder does not exist.
                return store.DirectoryExists("analytics") ? store.GetFileNames("analytics/analytics-events*.dat").Length : 0;
            }
        }

        /// <summary>
        /// Logs activity events one bundle each, after the session start has run.
        /// </summary>
        void LogBundles(int count)
        {
            // A minimum bundle size of 1 makes each logged event send its own bundle. The pauses
            // give the background work time to run, so the bundles arrive in order.
            analytics.MinimumBundleSize = 1;
            analytics.Start("Main");
            Thread.Sleep(200);
            for (int i = 0; i < count; i++)
            {
                analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "tap" + i);
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void InitializeTakesCollectorFromConfiguration()
        {
            LogBundles(1);
            Assert.True(WaitFor(() => Received().Count == 1));
            // The configuration is asked for exactly once for this instance, and the bundle's
            // header carries the key passed to Initialize.
            Assert.Equal(configBefore + 1, server.ConfigRequests);
            JsonElement envelope = Received()[0].GetProperty("e");
            Assert.Equal("test-key", envelope.GetProperty("h").GetProperty("ak").GetString());
            Assert.Equal(0, server.Rejected);
        }

        [Fact]
        public void SessionIsBundledCachedAndSent()
        {
            analytics.Start("Main");
            analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "tap");
            analytics.LogEvent(Analytics.EventTypes.ErrorEvent, "Main", "failed");
            Thread.Sleep(500);
            // Stop caches the session as one file and sends nothing; the next Start sends it and
            // removes the file.
            analytics.Stop("Main");
            Assert.Equal(1, CachedFiles());
            Assert.Empty(Received());

            analytics.Start("Main");
            Assert.True(WaitFor(() => Received().Count == 1 && CachedFiles() == 0));
            // Event type numbers as the bundle carries them: 8 for the session start, 3 for the
            // activity, 2 for the error, 9 for the close that Stop logged.
            Assert.Equal(new[] { "8 sessionStart", "3 tap", "2 failed", "9 appClose" }, ReceivedEvents());
            JsonElement first = Received()[0].GetProperty("e").GetProperty("b")[0];
            Assert.Equal(JsonValueKind.Number, first.GetProperty("tz").ValueKind);
        }

        [Fact]
        public void OptOutClosesSessionAndOptInOpensOne()
        {
            analytics.Start("Main");
            Thread.Sleep(200);
            // Turning logging off is itself sent as an optOut event. The event logged while off
            // must never appear, and turning logging back on logs an optIn.
            Analytics.LoggingEnabled = false;
            Assert.True(WaitFor(() => ReceivedEvents().Contains("9 optOut")));
            analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "ignored");
            Analytics.LoggingEnabled = true;
            // Set after re-enabling so that the single "counted" event is enough to send a bundle.
            analytics.MinimumBundleSize = 1;
            Thread.Sleep(200);
            analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "counted");
            Assert.True(WaitFor(() => ReceivedEvents().Contains("3 counted")));
            Assert.Contains("8 optIn", ReceivedEvents());
            Assert.DoesNotContain("3 ignored", ReceivedEvents());
        }

        /// <summary>
        /// The app run again: the phone platform and the library loaded anew, reading the
        /// settings that the first run saved.
        /// </summary>
        sealed class NextRun : AssemblyLoadContext
        {
            /// <summary>
            /// Passing true makes the context collectible. Load supplies fresh copies of only the
            /// phone platform and the library from the test's folder; returning null for other
            /// names falls back to the default context.
            /// </summary>
            public NextRun() : base(true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                return name.Name == "Microsoft.Phone" || name.Name == "InAppAnalytics" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
            }
        }

        [Fact]
        public void OptOutIsKeptForTheNextRun()
        {
            analytics.Start("Main");
            // Waiting for this per-key setting shows that the library has written its settings
            // before the opt-out.
            Assert.True(WaitFor(() => IsolatedStorageSettings.ApplicationSettings.Contains("analytics-unclosed-session-test-key")));
            Analytics.LoggingEnabled = false;
            Assert.True(WaitFor(() => ReceivedEvents().Contains("9 optOut")));
            // The phone writes the settings when the app closes.
            IsolatedStorageSettings.ApplicationSettings.Save();
            Type nextRun = new NextRun().LoadFromAssemblyName(new AssemblyName("InAppAnalytics")).GetType("InAppAnalytics.Analytics");
            // The static LoggingEnabled of the freshly loaded library copy must read false from
            // the saved settings.
            Assert.False((bool)nextRun.GetProperty("LoggingEnabled").GetValue(null));
            // LoggingEnabled is static and saved, so it is turned back on for the tests that
            // follow.
            Analytics.LoggingEnabled = true;
        }

        [Fact]
        public void SaveStateLocksTheApiUntilRestored()
        {
            analytics.Start("Main");
            Thread.Sleep(200);
            analytics.SaveState("Main");
            Thread.Sleep(300);
            Assert.Empty(Received());
            Assert.Equal(1, CachedFiles());
            // After SaveState nothing is sent, the session sits in one cache file, and the
            // library's data is kept in the phone's page state.
            Assert.True(PhoneApplicationService.Current.State.ContainsKey("analytics-data"));
            // xUnit's Assert.Throws passes only for exactly System.Exception, not for a subclass.
            Assert.Throws<Exception>(() => analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "tap"));

            // While the instance still exists, RestoreAnalytics hands back that same object.
            Assert.Same(analytics, Analytics.RestoreAnalytics());
            Thread.Sleep(200);
            analytics.Stop("Main");
            analytics.Start("Main");
            Assert.True(WaitFor(() => ReceivedEvents().Contains("9 appClose")));
            Assert.Contains("3 stateSaved", ReceivedEvents());
            Assert.Contains("3 stateRestored", ReceivedEvents());
        }

        [Fact]
        public void DisposeRemovesCacheAndSettings()
        {
            // With 503 the collector still records the bundle it rejects, yet the bundle stays in
            // the cache.
            server.CollectorStatus = HttpStatusCode.ServiceUnavailable;
            LogBundles(1);
            Assert.True(WaitFor(() => Received().Count == 1));
            Analytics.LoggingEnabled = false;
            Assert.True(CachedFiles() > 0);
            analytics.Dispose();
            Assert.Equal(0, CachedFiles());
            // The opt-out set before Dispose is still reported after Dispose has removed the cache
            // files.
            Assert.False(Analytics.LoggingEnabled);
            Analytics.LoggingEnabled = true;
        }

        [Fact]
        public void RestoredInstanceIsReleasedByItsDispose()
        {
            analytics.Start("Main");
            Thread.Sleep(200);
            analytics.SaveState("Main");
            // Tombstoned: the app's instance is gone, its state kept by the phone.
            analytics.Dispose();
            Analytics restored = Analytics.RestoreAnalytics();
            // After the tombstone, RestoreAnalytics builds a new instance from the kept state.
            // Once that one is disposed, Instance creates yet another.
            Assert.NotSame(analytics, restored);
            restored.Dispose();
            Analytics next = Analytics.Instance();
            Assert.NotSame(restored, next);
            next.Dispose();
        }

        [Fact]
        public void EnvelopeIsBuiltWithoutDeviceId()
        {
            // The constructor's instance is disposed so that a new one is built after the device
            // id has been cleared.
            analytics.Dispose();
            PhoneStandIn.Device.Set("DeviceUniqueId", null);
            try
            {
                Analytics app = Analytics.Instance();
                app.Initialize("test-key", "1.0");
                app.MinimumBundleSize = 1;
                app.Start("Main");
                Thread.Sleep(200);
                app.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "tap");
                Assert.True(WaitFor(() => Received().Count == 1));
                // With no device id the envelope's mi field is the empty string rather than
                // missing.
                Assert.Equal("", Received()[0].GetProperty("e").GetProperty("c").GetProperty("mi").GetString());
                app.Dispose();
            }
            finally
            {
                PhoneStandIn.Device.Set("DeviceUniqueId", "stand-in-device-1");
            }
        }

        [Fact]
        public void BundleWaitsForMinimumSize()
        {
            analytics.MinimumBundleSize = 0;
            analytics.MinimumBundleSize = 101;
            // Neither 0 nor 101 is taken: the property reads 10 after both.
            Assert.Equal(10, analytics.MinimumBundleSize);
            analytics.MinimumBundleSize = 3;
            analytics.Start("Main");
            analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "a");
            analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "b");
            Thread.Sleep(500);
            // Two events below the minimum of 3 are neither cached nor sent. The third sends one
            // bundle that also carries the session start.
            Assert.Equal(0, CachedFiles());
            Assert.Empty(Received());
            analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "c");
            Assert.True(WaitFor(() => Received().Count == 1));
            Assert.Equal(new[] { "8 sessionStart", "3 a", "3 b", "3 c" }, ReceivedEvents());
        }

        [Fact]
        public void FullCacheDropsNewBundles()
        {
            Analytics.MaxBundlesInCache = 0;
            Analytics.MaxBundlesInCache = 51;
            // Neither 0 nor 51 is taken: the limit reads 20 after both.
            Assert.Equal(20, Analytics.MaxBundlesInCache);
            Analytics.MaxBundlesInCache = 2;
            server.CollectorStatus = HttpStatusCode.ServiceUnavailable;
            LogBundles(4);
            Thread.Sleep(500);
            // With the limit at 2 and every send rejected with 503, four bundles leave only two
            // cache files.
            Assert.Equal(2, CachedFiles());
        }

        [Fact]
        public void StatusDecidesWhetherCacheIsKept()
        {
            server.CollectorStatus = HttpStatusCode.NotFound;
            LogBundles(1);
            Assert.True(WaitFor(() => Received().Count == 1));
            Thread.Sleep(200);
            // After a 404 the received bundle is still cached. After a 500 on the next send the
            // cache ends up empty.
            Assert.Equal(1, CachedFiles());

            server.CollectorStatus = HttpStatusCode.InternalServerError;
            analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "Main", "again");
            Assert.True(WaitFor(() => CachedFiles() == 0));
        }

        [Fact]
        public void EmptyCollectorAddressTurnsKillSwitchOn()
        {
            server.AnnouncedCollector = "";
            LogBundles(2);
            // An empty collector address keeps both bundles cached and sends none, and the
            // configuration is not asked for again.
            Assert.True(WaitFor(() => server.ConfigRequests == configBefore + 1 && CachedFiles() == 2));
            Thread.Sleep(300);
            Assert.Empty(Received());
            Assert.Equal(configBefore + 1, server.ConfigRequests);
        }

        [Fact]
        public void ExpiredConfigurationIsAskedForAgain()
        {
            server.ExpirationMinutes = 0;
            LogBundles(1);
            // With a lifetime of 0 minutes the configuration is fetched, but no bundle is sent on
            // it.
            Assert.True(WaitFor(() => server.ConfigRequests == configBefore + 1));
            Thread.Sleep(300);
            Assert.Empty(Received());

            server.ExpirationMinutes = 30;
            analytics.Stop("Main");
            analytics.Start("Main");
            Assert.True(WaitFor(() => ReceivedEvents().Contains("9 appClose")));
            // A new Start with a 30-minute lifetime fetches the configuration a second time and
            // sends the cached session, including its close.
            Assert.Equal(configBefore + 2, server.ConfigRequests);
        }

        [Fact]
        public void SecondInitializeWithOtherKeyIsRefused()
        {
            analytics.Initialize("test-key", "1.0");
            // Repeating the same key is accepted, while a different key throws exactly
            // System.Exception.
            Assert.Throws<Exception>(() => analytics.Initialize("other-key", "1.0"));
        }
    }
}
