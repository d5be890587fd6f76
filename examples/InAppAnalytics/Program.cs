using System;
using System.IO.IsolatedStorage;
using System.Threading;
using InAppAnalytics;

namespace InAppAnalyticsExample
{
    /// <summary>
    /// Plays an app that uses InAppAnalytics against the local server replacement.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (AnalyticsServer.AnalyticsServer server = new AnalyticsServer.AnalyticsServer())
            {
                Environment.SetEnvironmentVariable("ANALYTICS_CONFIG_URI", server.ConfigUri.ToString());
                // A fresh install: nothing cached or configured by an earlier run.
                IsolatedStorageFile.GetUserStoreForApplication().Remove();

                Analytics analytics = Analytics.Instance();
                analytics.Initialize("example-app-key", "1.0");
                analytics.Start("MainPage");
                analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "MainPage", "buttonTapped");
                analytics.LogEvent(Analytics.EventTypes.ActivityEvent, "SettingsPage", "settingsOpened");
                analytics.LogEvent(Analytics.EventTypes.ErrorEvent, "SettingsPage", "saveFailed");
                Thread.Sleep(500);
                analytics.Stop("SettingsPage");
                // The next session's start sends what the closed one left in the cache.
                analytics.Start("MainPage");

                for (int i = 0; i < 100 && server.Received.Count == 0; i++)
                {
                    Thread.Sleep(100);
                }
                Console.WriteLine("Configuration requests: " + server.ConfigRequests);
                foreach (string bundle in server.Received)
                {
                    Console.WriteLine("Collector received: " + bundle);
                }
                analytics.Stop("MainPage");
                analytics.Dispose();
            }
        }
    }
}
