/*
 * Drives a map control from start to end: creates and shows it, moves it to a view and prints that
 * view, then places an icon and converts the icon's position to a pixel and back. It then reads
 * the rendered bitmap, calculates a car route through three stopovers, geocodes an address and
 * runs a simulated guidance along the route. Each call on the map objects goes through Screen.Run.
 * Results that arrive later (the route, the search hits, the arrival) are caught by event handlers
 * into locals, which Wait polls. The order matters: guidance simulates the route, so the route has
 * to be calculated before it.
 */
using System;
using System.Device.Location;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using MeldaNia;
using PhoneStandIn;

namespace MeldaNiaExample
{
    /// <summary>
    /// Plays an app that shows a map: moves it, puts an icon on it and prints what the map
    /// reports.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Application();
            MapControl map = Screen.Run(() => new MapControl { Width = 480, Height = 800 });
            Screen.Show(map);
            // The arguments are zoom 2000 cm/px, heading 45 and pitch 30, matching the labels
            // printed on the next line; with Animation.None the view is meant to be set at once,
            // so that print already shows it.
            Screen.Run(() => map.MoveTo(new GeoCoordinate(60.1699, 24.9384), 2000, 45, 30, MapControl.Animation.None));
            Screen.Run(() => Console.WriteLine("Centre {0}, zoom {1} cm/px, heading {2}, pitch {3}", map.Center, map.ZoomScale, map.Heading, map.Pitch));

            MapIcon icon = Screen.Run(() => new MapIcon { Location = new GeoCoordinate(60.1710, 24.9410) });
            Screen.Run(() => map.AddMapObject(icon));
            // The pixel is rounded to whole pixels, so the location converted back on the next
            // line can differ slightly from the icon's own.
            Point pixel = Screen.Run(() => map.GeoToPixel(icon.Location));
            Console.WriteLine("Icon at pixel {0}, {1}; back to {2}", pixel.X, pixel.Y, Screen.Run(() => map.PixelToGeo(pixel)));
            // Selects at the icon's own pixel, so the count is expected to include the icon.
            Console.WriteLine("Selected there: {0} object(s)", Screen.Run(() => map.SelectObjects((int)pixel.X, (int)pixel.Y).Length));

            // Leaves time for the map to redraw before its bitmap is read.
            Thread.Sleep(200);
            // The rendered map is the source of the control's element named "image".
            WriteableBitmap bitmap = Screen.Run(() => (WriteableBitmap)((System.Windows.Controls.Image)map.FindName("image")).Source);
            // The bitmap's pixels are stored row by row, so pixel (x, y) sits at y * width + x;
            // for example, (240, 400) on a 480-wide bitmap is index 192240.
            Console.WriteLine("Rendered {0}x{1}, redrawn {2} time(s); pixel at the icon: #{3:X8}", bitmap.PixelWidth, bitmap.PixelHeight, bitmap.Invalidations, bitmap.Pixels[(int)pixel.Y * bitmap.PixelWidth + (int)pixel.X]);
            Console.WriteLine("Map data downloaded: {0} KB", Screen.Run(() => map.TransferredDataCounterKb));

            // A route through three stopovers.
            RoutePlan plan = Screen.Run(() => new RoutePlan());
            Screen.Run(() =>
            {
                plan.AddStopover(new GeoCoordinate(60.1700, 24.9300));
                plan.AddStopover(new GeoCoordinate(60.1700, 24.9400));
                plan.AddStopover(new GeoCoordinate(60.1650, 24.9400));
            });
            Route route = null;
            Router router = Screen.Run(() => new Router());
            // A report that is still in progress resets route to null, so Wait ends only once the
            // final route has been delivered.
            router.RoutingProgressChanged += (s, e) => route = e.InProgress ? null : e.Route;
            Screen.Run(() => router.Calculate(plan, RouteOptions.RouteMode.MODE_CAR, RouteOptions.RouteType.TYPE_FASTEST));
            Wait(() => route != null);
            Console.WriteLine("Route: {0} m, {1} s", route.Length, route.Duration);
            foreach (Maneuver maneuver in route.Maneuvers)
            {
                Console.WriteLine("  at {0} m: {1} {2}", maneuver.DistanceFromStart, maneuver.Action, maneuver.Turn);
            }

            // A search.
            Location[] found = null;
            Finder finder = Screen.Run(() => new Finder());
            finder.ResultAvailableEvent += (s, e) => found = e.LocationsList;
            // The search is made around the current map centre.
            Screen.Run(() => finder.GeoCode("Mannerheimintie 5, Helsinki", map.Center, 1, false, 0));
            Wait(() => found != null);
            Console.WriteLine("Found: {0} {1}, {2} at {3}", found[0].StreetName, found[0].HouseNumber, found[0].CityName, found[0].GeoCoordinate);

            // A simulated guidance run along the route.
            bool arrived = false;
            Guidance guidance = Screen.Run(() => Guidance.Instance);
            Screen.Run(() =>
            {
                guidance.ManeuverAvailableEvent += (s, e) => Console.WriteLine("Guidance: next {0}", e.Maneuver.Icon);
                guidance.LaneInfoShowEvent += (s, e) => Console.WriteLine("Guidance: {0} lanes", e.LaneInfo.Length);
                guidance.SpeedExceededBeginEvent += (s, e) => Console.WriteLine("Guidance: over the limit of {0}", e.Speed);
                // The only handler that ends the run; the other three only print.
                guidance.DestinationReachedEvent += (s, e) => arrived = true;
                guidance.Simulate(route, 50);
            });
            Wait(() => arrived);
            Console.WriteLine("Guidance: destination reached after {0} m", Screen.Run(() => guidance.ElapsedDistance));
        }

        /// <summary>
        /// Polls the condition through Screen.Run up to 500 times with 20 ms sleeps, about 10
        /// seconds in all, and then returns whether or not the condition has become true.
        /// </summary>
        static void Wait(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !Screen.Run(condition); i++)
            {
                Thread.Sleep(20);
            }
        }
    }
}
