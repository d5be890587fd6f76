/*
 * Tests for the MeldaNia map control and the sensor, connection and debug parts behind it. The
 * constructor creates a 480 by 800 MapControl on the UI thread, shows it and moves it without
 * animation to the start point. That point is projected to the screen centre, 240,400, which the
 * pixel tests depend on. Most calls go through Screen.Run so they happen on the UI thread, and
 * WaitFor polls there for results the engine delivers later. Other tests reach the engine through
 * RuntimeSingleton, EngineSensors, MapSensor and Debug, changing hardware state through Hardware.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MeldaNia;
using Microsoft.Phone.Net.NetworkInformation;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A map control on screen, 480 by 800, over the engine stand-in.
    /// </summary>
    public class MeldaNiaTests : PhoneTest
    {
        readonly MapControl map;

        public MeldaNiaTests()
        {
            // A fresh control per test, because xUnit builds one instance per test.
            map = Screen.Run(() => new MapControl { Width = 480, Height = 800 });
            Screen.Show(map);
            // Zoom scale 2000 with heading and pitch 0 is the state the gesture and conversion
            // checks start from.
            Screen.Run(() => map.MoveTo(new GeoCoordinate(60.1699, 24.9384), 2000, 0, 0, MapControl.Animation.None));
        }

        static void WaitFor(Func<bool> condition)
        {
            // Checks up to 100 times, 20 ms apart, about two seconds, then asserts once more so a
            // timeout fails the test.
            for (int i = 0; i < 100 && !Screen.Run(condition); i++)
            {
                Thread.Sleep(20);
            }
            Assert.True(Screen.Run(condition));
        }

        WriteableBitmap Bitmap
        {
            // The bitmap shown by the control's inner Image named "image".
            get { return Screen.Run(() => (WriteableBitmap)((Image)map.FindName("image")).Source); }
        }

        [Fact]
        public void MapMovesByPropertiesAndAnimation()
        {
            List<string> changes = new List<string>();
            Screen.Run(() =>
            {
                map.CenterChanged += (s, e) => changes.Add("centre");
                map.ZoomScaleChanged += (s, e) => changes.Add("zoom");
                // Setting the properties directly raises the centre and zoom change events and
                // reads back the same values.
                map.Center = new GeoCoordinate(61.4978, 23.7610);
                map.ZoomScale = 8000;
                map.Heading = 90;
                map.Pitch = 40;
            });
            Assert.Equal(new GeoCoordinate(61.4978, 23.7610), Screen.Run(() => map.Center));
            Assert.Equal((8000, 90, 40), Screen.Run(() => (map.ZoomScale, map.Heading, map.Pitch)));
            Assert.Contains("centre", changes);
            Assert.Contains("zoom", changes);

            bool done = false;
            Screen.Run(() =>
            {
                map.AnimationDoneEvent += (s, e) => done = true;
                // A linear MoveTo to zoom 3000 and heading 10. AnimationDoneEvent marks the end,
                // after which the control holds the target values.
                map.MoveTo(new GeoCoordinate(60.4518, 22.2666), 3000, 10, 0, MapControl.Animation.Linear);
            });
            WaitFor(() => done);
            Assert.Equal(new GeoCoordinate(60.4518, 22.2666), Screen.Run(() => map.Center));
            Assert.Equal((3000, 10, 0), Screen.Run(() => (map.ZoomScale, map.Heading, map.Pitch)));
        }

        [Fact]
        public void MoveRecordsItsTargets()
        {
            Screen.Run(() => map.MoveTo(new GeoCoordinate(60.4518, 22.2666), 3000, 10, 20, MapControl.Animation.Linear));
            // The targets are set as soon as MoveTo returns, before any animation frame.
            Assert.Equal((new GeoCoordinate(60.4518, 22.2666), 3000, 10, 20), Screen.Run(() => (map.TargetCenter, map.TargetZoomScale, map.TargetHeading, map.TargetPitch)));
        }

        [Fact]
        public void MaxZoomScaleComesFromTheEngine()
        {
            // The engine reports its maximum after start-up, so the value is polled, not read
            // once.
            WaitFor(() => map.MaxZoomScale == 50000000);
        }

        [Fact]
        public void CompassHeadingIsHandedToTheEngine()
        {
            SensorsAccess sensors = RuntimeSingleton.GetInstance().Sensors;
            int error, heading, calibration;
            // With the compass on, a reported heading of 123.4 comes back as 123 from both the
            // sensor call and the engine.
            sensors.SetCompassEnabled(1);
            Hardware.ReportCompass(123.4);
            sensors.GetCompassHeading(out error, out heading);
            Assert.Equal((0, 123, 123), (error, heading, EngineSensors.Instance.CompassHeading));
            // A calibration request sets the calibration state to 1 on both sides.
            Hardware.RequestCompassCalibration();
            sensors.GetCompassCalibrationState(out calibration);
            Assert.Equal((1, 1), (calibration, EngineSensors.Instance.CompassCalibration));
            // With the compass off, later reports stay away from the engine, so 123 remains.
            sensors.SetCompassEnabled(0);
            Hardware.ReportCompass(200);
            Assert.Equal(123, EngineSensors.Instance.CompassHeading);
        }

        [Fact]
        public void GeoAndPixelConvertBothWays()
        {
            Point centre = Screen.Run(() => map.GeoToPixel(new GeoCoordinate(60.1699, 24.9384)));
            // The start point lies at the exact centre of the 480 by 800 control.
            Assert.Equal(new Point(240, 400), centre);
            Point north = Screen.Run(() => map.GeoToPixel(new GeoCoordinate(60.1799, 24.9384)));
            // A point 0.01 degrees north moves up, with the same X, and converts back to within
            // three decimals.
            Assert.True(north.Y < 400 && north.X == 240);
            GeoCoordinate back = Screen.Run(() => map.PixelToGeo(north));
            Assert.Equal(60.1799, back.Latitude, 3);

            // With heading 90 the same northern point lies left of centre, with Y within one pixel
            // of the middle.
            Screen.Run(() => map.Heading = 90);
            Point turned = Screen.Run(() => map.GeoToPixel(new GeoCoordinate(60.1799, 24.9384)));
            Assert.True(turned.X < 240 && Math.Abs(turned.Y - 400) <= 1);
        }

        [Fact]
        public void MapRendersIntoItsBitmap()
        {
            MapIcon icon = Screen.Run(() => new MapIcon { Location = new GeoCoordinate(60.1710, 24.9410) });
            Screen.Run(() => map.AddMapObject(icon));
            Point pixel = Screen.Run(() => map.GeoToPixel(icon.Location));
            // Pixels is row-major and 480 wide, so the icon's pixel is at Y*480+X. The loop waits
            // until the engine has drawn the icon's colour value there.
            WaitFor(() => Bitmap.Pixels[(int)pixel.Y * 480 + (int)pixel.X] == unchecked((int)0xFFD02020));
            Assert.True(Bitmap.Invalidations > 0);
            // The bitmap was invalidated and its first pixel is not zero, so more than the icon
            // was drawn.
            Assert.NotEqual(0, Bitmap.Pixels[0]);
        }

        [Fact]
        public void IconsAndRoutesAreAddedSelectedAndRemoved()
        {
            MapIcon icon = Screen.Run(() => new MapIcon { Location = new GeoCoordinate(60.1710, 24.9410), ZIndex = 2 });
            MapRoute route = Screen.Run(() => new MapRoute { Color = System.Windows.Media.Colors.Red });
            Screen.Run(() =>
            {
                map.AddMapObject(icon);
                map.AddMapObject(route);
            });
            Point pixel = Screen.Run(() => map.GeoToPixel(icon.Location));
            // A tap 5 pixels from the icon selects just the icon. A tap 30 pixels away selects
            // nothing, and the route is not selected at either point.
            MapObject[] selected = Screen.Run(() => map.SelectObjects((int)pixel.X + 5, (int)pixel.Y));
            Assert.Equal(icon.Id, Assert.Single(selected).Id);
            Assert.IsType<MapIcon>(selected[0]);
            Assert.Equal(System.Windows.Media.Colors.Red, route.Color);
            Assert.Empty(Screen.Run(() => map.SelectObjects((int)pixel.X + 30, (int)pixel.Y)));

            // A hidden icon cannot be selected. A removed one cannot be either, even after it is
            // made visible again.
            Screen.Run(() => icon.Visible = false);
            Assert.Empty(Screen.Run(() => map.SelectObjects((int)pixel.X, (int)pixel.Y)));
            Screen.Run(() =>
            {
                icon.Visible = true;
                map.RemoveMapObject(icon);
            });
            Assert.Empty(Screen.Run(() => map.SelectObjects((int)pixel.X, (int)pixel.Y)));
        }

        [Fact]
        public void PanAndPinchMoveTheMap()
        {
            List<string> gestures = new List<string>();
            Screen.Run(() =>
            {
                map.MapPanTriggered += (s, e) => gestures.Add("pan");
                map.MapPinchTriggered += (s, e) => gestures.Add("pinch");
                map.MapGestureEnded += (s, e) => gestures.Add("end");
            });
            // A one-finger drag of 100 pixels to the right moves the centre west and leaves the
            // latitude unchanged to four decimals.
            Screen.Touch(new TouchPoint(1, TouchAction.Down, new Point(200, 400)));
            Screen.Touch(new TouchPoint(1, TouchAction.Move, new Point(300, 400)));
            Screen.Touch(new TouchPoint(1, TouchAction.Up, new Point(300, 400)));
            GeoCoordinate centre = Screen.Run(() => map.Center);
            Assert.True(centre.Longitude < 24.9384);
            Assert.Equal(60.1699, centre.Latitude, 4);

            // The fingers start 80 pixels apart and end 160 apart. Doubling the distance halves
            // the zoom scale from 2000 to 1000.
            Screen.Touch(new TouchPoint(1, TouchAction.Down, new Point(200, 400)), new TouchPoint(2, TouchAction.Down, new Point(280, 400)));
            Screen.Touch(new TouchPoint(2, TouchAction.Move, new Point(360, 400)));
            Screen.Touch(new TouchPoint(1, TouchAction.Up, new Point(200, 400)), new TouchPoint(2, TouchAction.Up, new Point(360, 400)));
            Assert.Equal(1000, Screen.Run(() => map.ZoomScale));
            // Each gesture raises its own event followed by an end event.
            Assert.Equal(new[] { "pan", "end", "pinch", "end" }, gestures);
        }

        [Fact]
        public void ConnectionGoesOfflineAndCountsData()
        {
            // Offline, the data counter reads -1 and the shared runtime connection is offline too.
            Screen.Run(() => map.Online = false);
            Assert.Equal(-1, Screen.Run(() => map.TransferredDataCounterKb));
            Assert.False(RuntimeSingleton.GetInstance().Connection.Online);
            Screen.Run(() => map.Center = new GeoCoordinate(10, 10));
            Screen.Run(() => map.Online = true);
            int before = Screen.Run(() => map.TransferredDataCounterKb);
            // The random offset sends the map to an area it has not loaded, so coming back online
            // adds 4 KB to the counter.
            Screen.Run(() => map.Center = new GeoCoordinate(20 + new Random().NextDouble(), 20));
            Assert.Equal(before + 4, Screen.Run(() => map.TransferredDataCounterKb));
            Assert.True(Screen.Run(() => map.Online));
        }

        [Fact]
        public void DebugLogReachesFileAndLiveText()
        {
            // Turns logging on. Live text keeps the last live line, and info lines go to a
            // *_nma.log file in isolated storage.
            Debug.init(true);
            Debug.Info(Debug.Component.Connection, "info line");
            Debug.Live(Debug.Component.Connection, "live line");
            Assert.Equal("live line", Debug.Handler.LiveDebugText);
            string name;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Log names order by name, so the last one is taken as the current log.
                name = store.GetFileNames("*_nma.log").OrderBy(f => f).Last();
            }
            // The handler keeps the log open and locked; cat reads past the lock.
            string path = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IsolatedStorage"), name, SearchOption.AllDirectories).Single();
            System.Diagnostics.Process cat = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cat", path) { RedirectStandardOutput = true });
            string text = cat.StandardOutput.ReadToEnd();
            cat.WaitForExit();
            // A log line holds the level, the component's number, then "] " and the message.
            Assert.Contains("Info " + (int)Debug.Component.Connection + "] info line", text);
        }

        [Fact]
        public void MapSensorFollowsTheNetwork()
        {
            MapSensor sensor = RuntimeSingleton.GetInstance().MapSensor;
            sensor.Enabled = true;
            Assert.True(sensor.Enabled);
            // Reads the control's private mapSensor field by reflection to see the connection type
            // the engine was given.
            EngineMapSensor engine = (EngineMapSensor)typeof(MapSensor).GetField("mapSensor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sensor);
            Hardware.SetNetwork(NetworkInterfaceType.MobileBroadbandGsm);
            // GSM maps to 1, Ethernet to 0 and no network to 2.
            Assert.Equal(1u, engine.ConnectionType);
            Hardware.SetNetwork(NetworkInterfaceType.Ethernet);
            Assert.Equal(0u, engine.ConnectionType);
            Hardware.SetNetwork(NetworkInterfaceType.None);
            Assert.Equal(2u, engine.ConnectionType);
            // Sets Wireless80211 at the end so later tests do not run with no network.
            Hardware.SetNetwork(NetworkInterfaceType.Wireless80211);
        }

        [Fact]
        public void ConfigurationChangesAreRaised()
        {
            MapConfiguration configuration = Screen.Run(() => map.Configuration);
            List<string> changes = new List<string>();
            Screen.Run(() =>
            {
                configuration.SchemeChanged += (s, e) => changes.Add("scheme " + e.NewValue);
                configuration.DetailLevelChanged += (s, e) => changes.Add("detail " + e.NewValue);
                configuration.Scheme = MapConfiguration.MapScheme.NormalNight;
                configuration.DetailLevel = MapConfiguration.MapDetailLevel.Minimum;
            });
            // Each setter raises its event once, in order, with the new enum value's name.
            Assert.Equal(new[] { "scheme NormalNight", "detail Minimum" }, changes);
        }

        [Fact]
        public void PositionFixesReachTheEngine()
        {
            SensorsAccess sensors = RuntimeSingleton.GetInstance().Sensors;
            // Turning positioning on starts in the initializing state. The first fix makes it
            // active.
            sensors.PositioningEnabled = true;
            Assert.Equal(SensorsAccess.PositioningStatus.EPositioningInitializing, sensors.Status);
            Hardware.ReportPosition(new GeoCoordinate(60.2, 24.9, 15, 5, 10, 3, 270));
            Assert.Equal(SensorsAccess.PositioningStatus.EPositioningActive, sensors.Status);
            // GeoCoordinate takes latitude, longitude, altitude, horizontal and vertical accuracy,
            // speed and course. The engine stores latitude, longitude, course, altitude, speed,
            // horizontal and vertical accuracy, so 270 comes third. Only the first seven values
            // are compared.
            Assert.Equal(new[] { 60.2, 24.9, 270, 15, 3, 5, 10 }, EngineSensors.Instance.LastPosition.Take(7));
            int error;
            double lat, lon, course, alt, speed, hacc, vacc;
            uint time;
            int type;
            sensors.GetLastKnownPosition(out error, out lat, out lon, out course, out alt, out speed, out hacc, out vacc, out time, out type);
            Assert.Equal((0, 60.2), (error, lat));
            sensors.PositioningEnabled = false;
            Assert.Equal(SensorsAccess.PositioningStatus.EPositioningDisabled, sensors.Status);
        }

        [Fact]
        public void LastKnownPositionBeforeAnyFixIsAnError()
        {
            // A new SensorsAccess that has had no fix returns error -1 from GetLastKnownPosition.
            SensorsAccess sensors = Screen.Run(() => new SensorsAccess());
            int error;
            double lat, lon, course, alt, speed, hacc, vacc;
            uint time;
            int type;
            sensors.GetLastKnownPosition(out error, out lat, out lon, out course, out alt, out speed, out hacc, out vacc, out time, out type);
            Assert.Equal(-1, error);
        }

        [Fact]
        public void InvalidInputCourseIsUnknown()
        {
            MapMatcherObserver matcher = Screen.Run(() => new MapMatcherObserver());
            // A course of -1 reaches the matcher as NaN, while the speed of 5 passes through
            // unchanged.
            Screen.Run(() => EngineSensors.Instance.UpdatePosition(60.17, 24.94, -1, 10, 5, 3, 4, 0, 1));
            Assert.True(double.IsNaN(Screen.Run(() => matcher.InputLocation.Course)));
            Assert.Equal(5, Screen.Run(() => matcher.InputLocation.Speed));
        }

        [Fact]
        public void UnknownCentreIsRefused()
        {
            // Setting an unknown coordinate throws and leaves the start centre in place.
            Assert.Throws<Exception>(() => Screen.Run(() => map.Center = GeoCoordinate.Unknown));
            Assert.Equal(new GeoCoordinate(60.1699, 24.9384), Screen.Run(() => map.Center));
        }
    }
}
