/*
 * Exercises the navigation API through xUnit facts that share a few helpers. Plan builds a
 * RoutePlan from stopovers, Calculate runs a Router and blocks until its final progress event,
 * Search runs one Finder query and waits for its result, and WaitFor polls a condition. Engine
 * objects are created and called inside Screen.Run so the work happens on the UI thread, whose
 * timer delivers the callbacks, while the test thread polls the variables those callbacks fill.
 * Later facts feed routes from Calculate into Guidance, Finder.RouteGeoCode and map matching, and
 * the position facts drive Guidance through Hardware.ReportPosition and the SensorsAccess
 * switches.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Threading;
using MeldaNia;
using MeldaNia.GpsSim;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Routing, search, guidance, voices, simulated positions and the China module, over the
    /// engine stand-in; engine callbacks arrive on the UI thread's timer.
    /// </summary>
    public class NavigationTests : PhoneTest
    {
        // Three stopovers in Helsinki: east along one street, then a right turn to the south.
        static readonly GeoCoordinate A = new GeoCoordinate(60.1700, 24.9300);
        static readonly GeoCoordinate B = new GeoCoordinate(60.1700, 24.9400);
        /// <summary>
        /// C lies due south of B, so the leg from B to C is the right turn the route facts expect.
        /// The three points span latitudes 60.1650 to 60.1700, and their westernmost longitude,
        /// 24.9300, comes from A.
        /// </summary>
        static readonly GeoCoordinate C = new GeoCoordinate(60.1650, 24.9400);

        /// <summary>
        /// xUnit builds a new class instance for each fact, so the runtime singleton is touched on
        /// the UI thread before every test and exists before any engine object is created.
        /// </summary>
        public NavigationTests()
        {
            Screen.Run(() => RuntimeSingleton.GetInstance());
        }

        /// <summary>
        /// Polls up to 250 times with 20 ms sleeps on the test thread, about five seconds in all.
        /// It then asserts the condition once more, so a timeout fails the test instead of
        /// returning silently.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Each stopover is added in its own UI-thread call, in argument order, so index i of the
        /// plan holds the i-th argument. With no arguments the plan stays empty, which the
        /// NoStartPoint check relies on.
        /// </summary>
        static RoutePlan Plan(params GeoCoordinate[] stopovers)
        {
            RoutePlan plan = Screen.Run(() => new RoutePlan());
            foreach (GeoCoordinate stopover in stopovers)
            {
                Screen.Run(() => plan.AddStopover(stopover));
            }
            return plan;
        }

        /// <summary>
        /// Starts one fastest-route calculation in the given mode and blocks until the Router
        /// reports an event with InProgress false; that event carries the error code and, on
        /// success, the route. In-progress events only add their value to the optional list, and
        /// passing null skips recording.
        /// </summary>
        static RoutingProgressArgs Calculate(RoutePlan plan, RouteOptions.RouteMode mode = RouteOptions.RouteMode.MODE_CAR, List<int> progress = null)
        {
            RoutingProgressArgs done = null;
            Router router = Screen.Run(() => new Router());
            // The handler is attached before Calculate is called so no event is missed; done is
            // written by the callback and read by WaitFor.
            router.RoutingProgressChanged += (s, e) =>
            {
                if (e.InProgress)
                {
                    progress?.Add(e.ProgressValue);
                }
                else
                {
                    done = e;
                }
            };
            Screen.Run(() => router.Calculate(plan, mode, RouteOptions.RouteType.TYPE_FASTEST));
            WaitFor(() => done != null);
            return done;
        }

        [Fact]
        public void StopoversAreAddedInsertedAndRemoved()
        {
            RoutePlan plan = Plan(A, C);
            // Inserting at index 1 puts B between A and C, which shifts C to index 2.
            Screen.Run(() => plan.InsertStopover(B, 1));
            Assert.Equal(new[] { A, B, C }, Enumerable.Range(0, 3).Select(i => plan.GetStopoverAt((uint)i)));
            // Removing index 0 drops A, so B moves to index 0 and the count falls to 2.
            Screen.Run(() => plan.RemoveStopover(0));
            Assert.Equal(2u, plan.StopoversCount);
            Assert.Equal(B, plan[0]);
            // This call runs on the test thread, outside Screen.Run, and any exception type
            // satisfies the check for an out-of-range index.
            Assert.ThrowsAny<Exception>(() => plan.RemoveStopover(5));
            Screen.Run(() => plan.RemoveAllStopovers());
            Assert.Equal(0u, plan.StopoversCount);
        }

        [Fact]
        public void RouteHasLengthDurationManeuversAndBox()
        {
            List<int> progress = new List<int>();
            RoutingProgressArgs done = Calculate(Plan(A, B, C), RouteOptions.RouteMode.MODE_CAR, progress);
            Assert.Equal(Router.RouterError.ErrorNone, done.ErrorCode);
            // Only in-progress events are recorded, so the list holds the quarter steps 0, 25, 50
            // and 75 and not the final event.
            Assert.Equal(new[] { 0, 25, 50, 75 }, progress);
            Route route = done.Route;
            // The expected length is the sum of the straight leg distances: about 554 m east from
            // A to B plus about 556 m south from B to C, roughly 1110 m, checked with a 1 m
            // tolerance.
            double expected = A.GetDistanceTo(B) + B.GetDistanceTo(C);
            Assert.InRange(route.Length, expected - 1, expected + 1);
            // Duration is length divided by 60 km/h in m/s (60/3.6 ≈ 16.67), so about 1110 m gives
            // roughly 67 s. DurationAtSpeed(5) uses 5 km/h, about 1.39 m/s, which gives roughly
            // 800 s.
            Assert.InRange(route.Duration, route.Length / (60 / 3.6) - 1, route.Length / (60 / 3.6) + 1);
            Assert.InRange(route.DurationAtSpeed(5), route.Length / (5 / 3.6) - 1, route.Length / (5 / 3.6) + 1);
            List<Maneuver> maneuvers = route.Maneuvers;
            // The three maneuvers are the start, the stopover at B with a quite-right turn, and
            // the end.
            Assert.Equal(new[] { Maneuver.IconId.ICON_START, Maneuver.IconId.ICON_QUITE_RIGHT, Maneuver.IconId.ICON_END }, maneuvers.Select(m => m.Icon));
            Assert.Equal(Maneuver.ActionId.ACTION_STOPOVER, maneuvers[1].Action);
            Assert.Equal(Maneuver.TurnId.TURN_QUITE_RIGHT, maneuvers[1].Turn);
            // The turn maneuver lies one leg from the start, so its distance matches A to B within
            // 1 m after truncation to uint.
            Assert.InRange(maneuvers[1].DistanceFromStart, (uint)A.GetDistanceTo(B) - 1, (uint)A.GetDistanceTo(B) + 1);
            // North is the shared latitude of A and B, south is C's latitude, and west comes from
            // A.
            Assert.Equal(60.1700, route.BoundingBox.North, 4);
            Assert.Equal(60.1650, route.BoundingBox.South, 4);
            Assert.Equal(24.9300, route.BoundingBox.West, 4);

            // Pedestrian mode gives Duration at 5 km/h, the same speed that DurationAtSpeed(5)
            // used for the car route.
            Route walk = Calculate(Plan(A, B), RouteOptions.RouteMode.MODE_PEDESTRIAN).Route;
            Assert.InRange(walk.Duration, walk.Length / (5 / 3.6) - 1, walk.Length / (5 / 3.6) + 1);
        }

        [Fact]
        public void RoutingErrorsAndCancel()
        {
            // An empty plan fails with NoStartPoint and a single stopover fails with NoEndPoint.
            // Both still raise a final event, so Calculate returns.
            Assert.Equal(Router.RouterError.NoStartPoint, Calculate(Plan()).ErrorCode);
            Assert.Equal(Router.RouterError.NoEndPoint, Calculate(Plan(A)).ErrorCode);

            RoutingProgressArgs done = null;
            Router router = Screen.Run(() => new Router());
            // Ignores progress events and keeps the last event with InProgress false.
            router.RoutingProgressChanged += (s, e) => done = e.InProgress ? done : e;
            // Calculate and Cancel run in one UI-thread callback. No WaitFor follows, so the
            // cancelled result has to be reported by the time Screen.Run returns, or done would
            // still be null.
            Screen.Run(() =>
            {
                router.Calculate(Plan(A, B), RouteOptions.RouteMode.MODE_CAR, RouteOptions.RouteType.TYPE_FASTEST);
                router.Cancel();
            });
            Assert.Equal(Router.RouterError.RoutingCancelled, done.ErrorCode);
        }

        /// <summary>
        /// Uses the same pattern as Calculate, but for a Finder: subscribe, run the query delegate
        /// on the UI thread, then wait until a result event has arrived. The delegate may make
        /// several calls, as the cancel fact does.
        /// </summary>
        static FinderResultArgs Search(Action<Finder> search)
        {
            FinderResultArgs result = null;
            Finder finder = Screen.Run(() => new Finder());
            finder.ResultAvailableEvent += (s, e) => result = e;
            Screen.Run(() => search(finder));
            WaitFor(() => result != null);
            return result;
        }

        [Fact]
        public void SearchesBuildLocationsFromTheQuery()
        {
            // GeoCode splits the comma-separated query into street with house number, city and
            // country, and the single result is placed at the given coordinate A.
            Location address = Search(f => f.GeoCode("Mannerheimintie 5, Helsinki, Finland", A, 5, false, 0)).LocationsList.Single();
            Assert.Equal(("Mannerheimintie", "5", "Helsinki", "Finland"), (address.StreetName, address.HouseNumber, address.CityName, address.CountryName));
            Assert.Equal(Location.LocationType.TypeAddress, address.Type);
            Assert.Equal(A, address.GeoCoordinate);

            // Offline reverse geocoding of B yields one location whose street name is the
            // coordinate written with four decimals.
            Location reverse = Search(f => f.ReverseGeoCode(Finder.SearchType.SEARCH_TYPE_OFFLINE, B)).LocationsList.Single();
            Assert.Equal("60.1700 24.9400", reverse.StreetName);

            // A POI search for Cafe with a 300 m radius and a limit of 2 returns numbered names,
            // each within the radius and at least 1 m from A.
            Location[] places = Search(f => f.PlaceGeoCode("Cafe", "Restaurant", Finder.PlaceSearchType.PLACE_SEARCH_POI, A, 300, 2, false, 0)).LocationsList;
            Assert.Equal(new[] { "Cafe 1", "Cafe 2" }, places.Select(p => p.PlaceName));
            Assert.All(places, p => Assert.InRange(A.GetDistanceTo(p.GeoCoordinate), 1, 300));

            // Structured geocoding fills street, house number and city from its arguments; the
            // second argument is null here.
            Location structured = Search(f => f.StructuredGeoCode("Finland", null, "Espoo", "Otaniementie", "9", 1, 0)).LocationsList.Single();
            Assert.Equal(("Otaniementie", "9", "Espoo"), (structured.StreetName, structured.HouseNumber, structured.CityName));

            Route route = Calculate(Plan(A, B, C)).Route;
            // Searching along the three-stopover route with the value 100 returns three locations.
            Assert.Equal(3, Search(f => f.RouteGeoCode(route, 100)).LocationsList.Length);
        }

        [Fact]
        public void EmptyOrCancelledSearchesAreErrors()
        {
            // A query made only of a comma and spaces yields BadLocation.
            Assert.Equal(Finder.FinderError.BadLocation, Search(f => f.GeoCode(" , ", A, 5, false, 0)).ErrorCode);
            // Cancel is called right after GeoCode in the same UI callback, which turns the result
            // into Cancelled with an empty list.
            FinderResultArgs result = Search(f =>
            {
                f.GeoCode("Mannerheimintie", A, 5, false, 0);
                f.Cancel();
            });
            Assert.Equal(Finder.FinderError.Cancelled, result.ErrorCode);
            Assert.Empty(result.LocationsList);
        }

        [Fact]
        public void SimulatedGuidanceRunsToTheDestinationWithPrompts()
        {
            Route route = Calculate(Plan(A, B, C)).Route;
            Guidance guidance = Screen.Run(() => Guidance.Instance);
            List<string> events = new List<string>();
            // Handlers are attached on the UI thread, and the events list is read through
            // Screen.Run because the callbacks append to it there.
            Screen.Run(() =>
            {
                guidance.ManeuverAvailableEvent += (s, e) => events.Add("maneuver " + e.Maneuver.Icon);
                guidance.LaneInfoShowEvent += (s, e) => events.Add("lanes " + string.Join(" ", e.LaneInfo.Select(l => l.IsOnRoute ? "on" : "off")));
                guidance.LaneInfoHideEvent += (s, e) => events.Add("lanes hidden");
                guidance.SpeedExceededBeginEvent += (s, e) => events.Add("speeding " + e.Speed);
                guidance.DestinationReachedEvent += (s, e) => events.Add("destination");
            });
            int played;
            // Hardware.Played is locked while it is read. The count taken before simulation lets
            // the later check look only at sounds queued after this point.
            lock (Hardware.Played)
            {
                played = Hardware.Played.Count;
            }
            Screen.Run(() => guidance.Simulate(route, 100));
            WaitFor(() => Screen.Run(() => events.Contains("destination")));
            // The expected order is the start maneuver, a speeding warning at 50, the quite-right
            // turn at B with lanes where only the third is on the route, the lanes hidden again,
            // then the end maneuver and arrival.
            Assert.Equal(new[] { "maneuver ICON_START", "speeding 50", "maneuver ICON_QUITE_RIGHT", "lanes off off on", "lanes hidden", "maneuver ICON_END", "destination" }, Screen.Run(() => events.ToArray()));
            // After arrival guidance drops back to MODE_NONE, and the elapsed distance equals the
            // route length within 1 m.
            Assert.Equal(Guidance.Mode.MODE_NONE, Screen.Run(() => guidance.GuidanceMode));
            Assert.Equal((int)route.Length, Screen.Run(() => guidance.ElapsedDistance), 1.0);
            // The prompts queue up in the app's audio player, one after another.
            WaitFor(() =>
            {
                lock (Hardware.Played)
                {
                    // Skip(played) ignores sounds queued before simulation started. StartsWith
                    // accepts entries that carry more text after the file name.
                    return Hardware.Played.Skip(played).Any(p => p.StartsWith("voice/turn_right.wav"));
                }
            });
        }

        [Fact]
        public void GuidancePausesResumesAndStops()
        {
            Route route = Calculate(Plan(A, B, C)).Route;
            Guidance guidance = Screen.Run(() => Guidance.Instance);
            Screen.Run(() =>
            {
                // Pausing in the same UI callback as Simulate means no distance is covered, so
                // ElapsedDistance stays 0 across a 200 ms sleep.
                guidance.Simulate(route, 20);
                guidance.Pause();
            });
            Thread.Sleep(200);
            Assert.Equal(0, Screen.Run(() => guidance.ElapsedDistance));
            Screen.Run(() => guidance.Resume());
            // After Resume the distance grows while the mode stays MODE_SIMULATION.
            WaitFor(() => Screen.Run(() => guidance.ElapsedDistance) > 0);
            Assert.Equal(Guidance.Mode.MODE_SIMULATION, Screen.Run(() => guidance.GuidanceMode));
            Screen.Run(() => guidance.Stop());
            // Stop freezes ElapsedDistance and ends guidance, so a second read 200 ms later
            // returns the same value.
            int stopped = Screen.Run(() => guidance.ElapsedDistance);
            Thread.Sleep(200);
            Assert.Equal(stopped, Screen.Run(() => guidance.ElapsedDistance));
            Assert.Equal(Guidance.Mode.MODE_NONE, Screen.Run(() => guidance.GuidanceMode));
        }

        [Fact]
        public void NavigationFollowsThePositionsHandedIn()
        {
            SensorsAccess sensors = RuntimeSingleton.GetInstance().Sensors;
            // Real positioning is used instead of simulation, so only positions handed to
            // Hardware.ReportPosition reach guidance. The switches are set from the test thread.
            sensors.PositioningSimulation = false;
            sensors.PositioningEnabled = true;
            // The starting position is A, with speed 10 and course 90, passed through
            // GeoCoordinate's altitude, accuracy, speed and course parameters.
            Hardware.ReportPosition(new GeoCoordinate(A.Latitude, A.Longitude, 0, 5, 5, 10, 90));
            Guidance guidance = Screen.Run(() => Guidance.Instance);
            Screen.Run(() => guidance.NavigateTo(C.Latitude, C.Longitude, true));
            Assert.Equal(Guidance.Mode.MODE_NAVIGATION, Screen.Run(() => guidance.GuidanceMode));
            int before = Screen.Run(() => guidance.DestinationDistance);
            // The new point lies about 355 m from A toward C, and the remaining distance is
            // expected to shrink by 200 to 400 m. It is read right after ReportPosition without
            // waiting, so the update must already have been applied.
            Hardware.ReportPosition(new GeoCoordinate(60.1680, 24.9350, 0, 5, 5, 10, 150));
            int after = Screen.Run(() => guidance.DestinationDistance);
            Assert.InRange(before - after, 200, 400);
            Assert.Equal(60.1680, Screen.Run(() => guidance.CurrentPosition).Latitude, 3);

            // Once tracking starts, a position far from the route becomes the current position as
            // reported.
            Screen.Run(() => guidance.StartTracking());
            Hardware.ReportPosition(new GeoCoordinate(60.2, 24.9, 0, 5, 5, 10, 0));
            Assert.Equal(60.2, Screen.Run(() => guidance.CurrentPosition).Latitude, 4);
            Screen.Run(() => guidance.Stop());
            // Positioning is switched off again so later facts start with the same sensor state.
            sensors.PositioningEnabled = false;
        }

        [Fact]
        public void PositionsHandedInReachTheDestination()
        {
            SensorsAccess sensors = RuntimeSingleton.GetInstance().Sensors;
            sensors.PositioningSimulation = false;
            sensors.PositioningEnabled = true;
            Hardware.ReportPosition(new GeoCoordinate(A.Latitude, A.Longitude, 0, 5, 5, 10, 90));
            Guidance guidance = Screen.Run(() => Guidance.Instance);
            bool reached = false;
            // The handler is attached in the same UI callback that sets the destination, so
            // arrival cannot be raised before anyone is subscribed.
            Screen.Run(() =>
            {
                guidance.DestinationReachedEvent += (s, e) => reached = true;
                guidance.NavigateTo(60.2, 25.0, true);
            });
            // One position exactly at the destination and one a little beyond it; reached must
            // then become true within WaitFor's time limit.
            Hardware.ReportPosition(new GeoCoordinate(60.2, 25.0, 0, 5, 5, 10, 45));
            Hardware.ReportPosition(new GeoCoordinate(60.201, 25.002, 0, 5, 5, 10, 45));
            WaitFor(() => Screen.Run(() => reached));
            sensors.PositioningEnabled = false;
        }

        [Fact]
        public void VoicesAreUpdatedInstalledAndDeleted()
        {
            VoiceList voices = Screen.Run(() => new VoiceList());
            List<VoiceList.InstallationEvent> installation = new List<VoiceList.InstallationEvent>();
            // Installation events are collected in the order they arrive. The list is read through
            // Screen.Run while waiting.
            voices.InstallationEventChanged += (s, e) => installation.Add(e.Event);
            Screen.Run(() => voices.UpdateVoiceList());
            // The voice list loads asynchronously and is expected to hold three voices, one with
            // code fin that is not installed.
            WaitFor(() => Screen.Run(() => voices.Voices.Count) == 3);
            Voice finnish = Screen.Run(() => voices.Voices.Single(v => v.MarcCode == "fin"));
            Assert.Equal(Voice.VoiceState.NotInstalled, finnish.InstallationState);

            Screen.Run(() => voices.InstallVoice(finnish.ID));
            WaitFor(() => Screen.Run(() => installation.Contains(VoiceList.InstallationEvent.VoicePackageInstallationFinished)));
            // The recorded events, counted from the UpdateVoiceList call onward, come in this
            // order: catalogue download started and finished, then package download, unpacking and
            // the finished installation.
            Assert.Equal(new[] { VoiceList.InstallationEvent.CatalogDownloadStarted, VoiceList.InstallationEvent.CatalogDownloadFinished, VoiceList.InstallationEvent.VoicePackageDownloadStarted, VoiceList.InstallationEvent.VoicePackageUnpackingStarted, VoiceList.InstallationEvent.VoicePackageInstallationFinished }, installation);
            Assert.Equal(Voice.VoiceState.Installed, Screen.Run(() => voices.Voices.Single(v => v.ID == finnish.ID).InstallationState));
            // DeleteVoice returns true, and the voice goes back to NotInstalled.
            Assert.True(Screen.Run(() => voices.DeleteVoice(finnish.ID)));
            Assert.Equal(Voice.VoiceState.NotInstalled, Screen.Run(() => voices.Voices.Single(v => v.ID == finnish.ID).InstallationState));

            Screen.Run(() =>
            {
                // Cancelling right after starting an install in one UI callback leaves the engine
                // Idle and the voice not installed. State is read without Screen.Run.
                voices.InstallVoice(finnish.ID);
                voices.CancelAllAsyncVoiceRequests();
            });
            Assert.Equal(VoiceList.EngineState.Idle, voices.State);
            Assert.Equal(Voice.VoiceState.NotInstalled, Screen.Run(() => voices.Voices.Single(v => v.ID == finnish.ID).InstallationState));
        }

        [Fact]
        public void SimulatorReplaysTheNmeaLogIntoMapMatching()
        {
            MapMatcherObserver matcher = Screen.Run(() => new MapMatcherObserver());
            SensorsAccess sensors = RuntimeSingleton.GetInstance().Sensors;
            Route route = Calculate(Plan(A, B, C)).Route;
            Screen.Run(() =>
            {
                // Navigation on the route and simulated positioning are switched on together in
                // one UI callback.
                Guidance.Instance.Navigate(route);
                sensors.PositioningSimulation = true;
                sensors.PositioningEnabled = true;
            });
            // Waits until a matched location exists and the raw input has moved east past
            // longitude 24.9385, close to B.
            WaitFor(() => Screen.Run(() => matcher.Location) != null && Screen.Run(() => matcher.InputLocation.Longitude) > 24.9385);
            Screen.Run(() =>
            {
                sensors.PositioningEnabled = false;
                sensors.PositioningSimulation = false;
            });
            GeoCoordinate input = Screen.Run(() => matcher.InputLocation);
            Assert.Equal(60.1699, input.Latitude, 4);
            // The replayed speed is 27.2 knots converted at 0.514444 m/s per knot, about 13.99
            // m/s, and course 90 is due east.
            Assert.Equal(27.2 * 0.514444, input.Speed, 3);
            Assert.Equal(90, input.Course);
            Assert.True(Screen.Run(() => matcher.Location.IsOnStreet));
            // The matched point snaps to the first leg, named Leg 1, at latitude 60.1700, while
            // the raw input lies at 60.1699.
            Assert.Equal("Leg 1", Screen.Run(() => matcher.Location.Road.RoadName));
            Assert.Equal(60.1700, Screen.Run(() => matcher.Location.Latitude), 4);
            // Clears guidance so the route does not stay active in later facts.
            Screen.Run(() => Guidance.Instance.Clear());
        }

        [Fact]
        public void NmeaSentencesGiveSignedPositionsAndSpeed()
        {
            string log = System.IO.Path.Combine(AppContext.BaseDirectory, "gps.log");
            // The gps.log next to the test binaries is saved and written back in finally, so other
            // facts still replay their own log.
            string saved = System.IO.File.ReadAllText(log);
            try
            {
                // The GPGGA line is expected to be skipped. The RMC sentence gives latitude
                // 33°52.1280' S and longitude 151°12.5600' W, at 10 knots with heading 270.
                System.IO.File.WriteAllText(log, "$GPGGA,ignored\r\n$GPRMC,101530.50,A,3352.1280,S,15112.5600,W,10.0,270.0,010213,,,A*00\r\n");
                GpsSimulator simulator = Screen.Run(() => new GpsSimulator("gps.log"));
                GeoPosition<GeoCoordinate> fix = null;
                simulator.PositionChanged += (s, e) => fix = e.Position;
                Screen.Run(() => simulator.Start());
                WaitFor(() => fix != null);
                Screen.Run(() => simulator.Stop());
                // Each value is degrees plus minutes/60, negated for S and W: 33 + 52.128/60 ≈
                // 33.8688 becomes -33.8688, and 151 + 12.56/60 ≈ 151.2093 becomes -151.2093.
                Assert.Equal(-(33 + 52.128 / 60), fix.Location.Latitude, 6);
                Assert.Equal(-(151 + 12.56 / 60), fix.Location.Longitude, 6);
                // 10 knots × 0.514444 gives 5.14444 m/s.
                Assert.Equal(5.14444, fix.Location.Speed, 4);
                // The timestamp joins the time field with the ddmmyy date field and keeps the half
                // second as 500 ms.
                Assert.Equal(new DateTime(2013, 2, 1, 10, 15, 30, 500), fix.Timestamp.DateTime);
            }
            finally
            {
                System.IO.File.WriteAllText(log, saved);
            }
        }

        [Fact]
        public void ChinaModuleShiftsPositionsInChinaOnly()
        {
            ChinaSecurityModule module = new ChinaSecurityModule();
            GeoCoordinate beijing = new GeoCoordinate(39.9042, 116.4074);
            // A point in Beijing is shifted and AdjustPos returns true. The moved point lies 100
            // to 1000 m from where it began.
            Assert.True(module.AdjustPos(ref beijing, 0));
            Assert.InRange(new GeoCoordinate(39.9042, 116.4074).GetDistanceTo(beijing), 100, 1000);
            GeoCoordinate helsinki = new GeoCoordinate(A.Latitude, A.Longitude);
            // Outside China the coordinate is left unchanged and the call returns false.
            Assert.False(module.AdjustPos(ref helsinki, 0));
            Assert.Equal(A, helsinki);

            // CalcRoute returns XML text whose root has a length attribute starting with 1 and two
            // point elements.
            string route = module.CalcRoute(39.9042, 116.4074, 39.9142, 116.4174);
            Assert.StartsWith("<route length=\"1", route);
            Assert.Equal(2, System.Xml.Linq.XElement.Parse(route).Elements("point").Count());
        }
    }
}
