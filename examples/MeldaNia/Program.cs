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
            Screen.Run(() => map.MoveTo(new GeoCoordinate(60.1699, 24.9384), 2000, 45, 30, MapControl.Animation.None));
            Screen.Run(() => Console.WriteLine("Centre {0}, zoom {1} cm/px, heading {2}, pitch {3}", map.Center, map.ZoomScale, map.Heading, map.Pitch));

            MapIcon icon = Screen.Run(() => new MapIcon { Location = new GeoCoordinate(60.1710, 24.9410) });
            Screen.Run(() => map.AddMapObject(icon));
            Point pixel = Screen.Run(() => map.GeoToPixel(icon.Location));
            Console.WriteLine("Icon at pixel {0}, {1}; back to {2}", pixel.X, pixel.Y, Screen.Run(() => map.PixelToGeo(pixel)));
            Console.WriteLine("Selected there: {0} object(s)", Screen.Run(() => map.SelectObjects((int)pixel.X, (int)pixel.Y).Length));

            Thread.Sleep(200);
            WriteableBitmap bitmap = Screen.Run(() => (WriteableBitmap)((System.Windows.Controls.Image)map.FindName("image")).Source);
            Console.WriteLine("Rendered {0}x{1}, redrawn {2} time(s); pixel at the icon: #{3:X8}", bitmap.PixelWidth, bitmap.PixelHeight, bitmap.Invalidations, bitmap.Pixels[(int)pixel.Y * bitmap.PixelWidth + (int)pixel.X]);
            Console.WriteLine("Map data downloaded: {0} KB", Screen.Run(() => map.TransferredDataCounterKb));
        }
    }
}
