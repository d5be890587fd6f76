/*
 * Couples a map control to a native map object. The constructor creates the native map through
 * COMFactory, except in the design tool, and registers this wrapper as its observer. Calls from
 * the control go out as setters, getters, moves and render requests, while the native side's
 * change callbacks come back through the IMapObserver methods and are forwarded to the
 * MapControlImpl, with raw coordinates turned into GeoCoordinate. SetBitmap pins the pixel array
 * of the bitmap the engine draws into and hands its address to the native map.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Device.Location;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MeldaNia;
using MeldaNia.COM;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Core;
using Microsoft.Phone.Controls.Maps.Platform;
using Microsoft.Phone.InteropServices;


namespace MeldaNia
{
    internal class MapCOMBridgeWrapper : IMapObserver
    {
        /// <summary>
        /// Stays null in the design tool; only Render checks for that, and every other member uses
        /// the object directly.
        /// </summary>
        private IMap mapCOMBridge;
        /// <summary>
        /// Keeps the current pixel array pinned so its address stays valid while native code writes
        /// into it, and lets the next SetBitmap release it.
        /// </summary>
        private GCHandle gch;

        private MapControlImpl mapControlImpl;
        public MapCOMBridgeWrapper(MapControlImpl mapControlImpl)
        {
            // Assigned before SetObserver so that any callback arriving once the observer is
            // registered can reach the control.
            this.mapControlImpl = mapControlImpl;

            if (!DesignerProperties.IsInDesignTool)
            {
                mapCOMBridge = (IMap)COMFactory.CreateInstance(COMFactory.ComClassIds.Map);
                mapCOMBridge.SetObserver(this);
            }
        }

        public IMap map()
        {
            return mapCOMBridge;
        }

        public void SetCenter(GeoCoordinate newCenter)
        {
            mapCOMBridge.SetCenter(newCenter.Latitude, newCenter.Longitude, newCenter.Altitude);
        }

        public GeoCoordinate GetCenter()
        {
            Double latitude = 0;
            Double longitude = 0;
            Double altitude = 0;
            mapCOMBridge.GetCenter(out latitude, out longitude, out altitude);
            GeoCoordinate geoCoordinate = new GeoCoordinate(latitude, longitude, altitude);
            return geoCoordinate;
        }

        public void SetHeading(int newHeading)
        {
            mapCOMBridge.SetOrientation(newHeading);
        }

        public int GetHeading()
        {
            UInt32 heading = 0;
            mapCOMBridge.GetOrientation(out heading);
            // The native orientation is unsigned; values above Int32.MaxValue would turn negative
            // in this cast.
            return (int)heading;
        }

        public void SetPitch(int newPitch)
        {
            mapCOMBridge.SetPerspective(newPitch);
        }

        public int GetPitch()
        {
            Int32 pitch = 0;
            mapCOMBridge.GetPerspective(out pitch);
            return pitch;
        }

        public void SetZoomScale(int newZoomScale)
        {
            var start = System.Diagnostics.Stopwatch.GetTimestamp();
            // A negative int becomes a very large unsigned scale in this cast, for example -1
            // becomes 4294967295.
            mapCOMBridge.SetZoomScale((UInt32)newZoomScale);
            var end = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        public int GetZoomScale()
        {
            var start = System.Diagnostics.Stopwatch.GetTimestamp();
            UInt32 zoomScale = 5000;
            mapCOMBridge.GetZoomScale(out zoomScale);
            var end = System.Diagnostics.Stopwatch.GetTimestamp();
            return (int)zoomScale;
        }

        /// <summary>
        /// Returns a fixed 1000 without asking the native map.
        /// </summary>
        public int GetMinZoomScale()
        {
            int zoomScale = 1000;
            return zoomScale;
        }

        public void SetAnimationLevel(object p)
        {
        }

        public void SetDetailLevel(object p)
        {
        }

        internal void SetBitmap(WriteableBitmap bitmap)
        {
            // Frees the earlier handle first so that only one bitmap's pixels are pinned at a
            // time.
            if (gch.IsAllocated)
                gch.Free();
            // WriteableBitmap.Pixels is an int array with one 32-bit value per pixel, so the
            // native side gets a PixelWidth by PixelHeight buffer at this address.
            gch = GCHandle.Alloc(bitmap.Pixels, System.Runtime.InteropServices.GCHandleType.Pinned);
            IntPtr ptr = gch.AddrOfPinnedObject();
            mapCOMBridge.SetBitmapRenderBuffer(ptr, bitmap.PixelWidth, bitmap.PixelHeight);
           
        }

        /// <summary>
        /// The IMapObserver callbacks below are called by the native map and forward each change to
        /// the control unchanged, apart from type conversion.
        /// </summary>
        public void MapInvalidated()
        {
            mapControlImpl.MapInvalidated();
        }

        /// <summary>
        /// The engine has drawn into the bitmap; MapControlImpl invalidates it after Render.
        /// </summary>
        public void MapDrawn()
        {
        }

        internal void Render()
        {
            if (!DesignerProperties.IsInDesignTool)
                mapCOMBridge.Render();
        }

        public void AddMapObject(IMapObject mapObject)
        {
            mapCOMBridge.AddMapObject(mapObject);
        }


        public void ConfigurationSchemeChanged(int configurationScheme)
        {
            mapControlImpl.ConfigurationSchemeChanged(configurationScheme);
        }

        public void ZoomScaleChanged(uint centimeterPerPixel)
        {
            mapControlImpl.ZoomScaleChanged(centimeterPerPixel);
        }

        public void OrientationChanged(int angleDegrees)
        {
            mapControlImpl.OrientationChanged(angleDegrees);
        }

        public void PerspectiveChanged(int angleDegrees)
        {
            mapControlImpl.PerspectiveChanged(angleDegrees);
        }

        public void MaxZoomScaleChanged(uint newMaxScale)
        {
            mapControlImpl.MaxZoomScaleChanged(newMaxScale);
        }

        public void CenterChanged(Double latitude, Double longitude, Double altitude)
        {
            // Builds the coordinate from the three raw values; a latitude outside -90..90 would
            // throw here.
            mapControlImpl.CenterChanged(new GeoCoordinate(latitude, longitude, altitude));
        }

        public void LandmarksVisibilityChanged(bool areVisible)
        {
            mapControlImpl.LandmarksVisibilityChanged(areVisible);
        }

        public void AnimationDone()
        {
            mapControlImpl.AnimationDone();
        }

        internal void MoveTo(GeoCoordinate center, int zoomScale, int heading, int pitch, MapControl.Animation animation)
        {
            // The animation enum travels as its integer value, so its numbering must match the
            // native side.
            mapCOMBridge.MoveToPoint(center.Latitude, center.Longitude, center.Altitude, zoomScale, heading, pitch, (int)animation);
        }

        internal void MoveTo(LocationRect locationRect, Rect pixelRect, MapControl.Animation animation)
        {
            // The native argument order is north, east, south, west, followed by the pixel
            // rectangle's left, top, width and height.
            mapCOMBridge.MoveToRect(locationRect.North, locationRect.East, locationRect.South, locationRect.West, pixelRect.Left, pixelRect.Top, pixelRect.Width, pixelRect.Height, (int)animation);
        }
    }
}
