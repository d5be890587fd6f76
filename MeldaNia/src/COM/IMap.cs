/*
 * Drives native map rendering into a caller-supplied bitmap buffer, with setters and getters for
 * zoom, orientation, perspective, landmarks and scheme. Changes are reported to the IMapObserver.
 * Map objects are added and removed by reference, and gesture handling is reached through
 * GetGesture.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CF5AA932-410C-4E88-B5CB-FC74AECE8388")]
    public interface IMap
    {
        /// <summary>
        /// The buffer is a raw pointer, so the memory it points to must cover width by height and
        /// stay allocated while the native side renders into it.
        /// </summary>
        void SetBitmapRenderBuffer(IntPtr renderBuffer, Int32 width, Int32 height);

        void SetZoomScale(UInt32 zoomScale);
        void GetZoomScale(out UInt32 zoomScale);
        
        void SetOrientation(Int32 orientation);
        /// <summary>
        /// GetOrientation returns UInt32 while SetOrientation takes Int32, so converting between
        /// them can change negative values.
        /// </summary>
        void GetOrientation(out UInt32 orientation);
        
        void SetPerspective(Int32 perspective);
        void GetPerspective(out Int32 perspective);
        
        void SetLandmarksVisibility(Boolean visible);
        /// <summary>
        /// The landmark getter returns UInt32 while its setter takes a Boolean.
        /// </summary>
        void GetLandmarksVisiblility(out UInt32 visible);
        
        void SetConfigurationScheme(UInt32 scheme);
        void GetConfigurationScheme(out UInt32 scheme);

        void Render();
        
        void SetObserver(IMapObserver observer);
        
        void SetCenter(double latitude, double longitude, double altitude);
        void GetCenter(out double latitude, out double longitude, out double altitude);
        
        void SetTransformCenter(Int32 x, Int32 y);
        void GetTransformCenter(out Int32 x, out Int32 y);
        
        /// <summary>
        /// GeoToPixel and PixelToGeo convert in opposite directions; only PixelToGeo also yields an
        /// altitude.
        /// </summary>
        void GeoToPixel(double latitude, double longitude, out Int32 x, out Int32 y);
        void PixelToGeo(Int32 x, Int32 y, out double latitude, out double longitude, out double altitude);
        
        void AddMapObject(IMapObject mapObject);
        void RemoveMapObject(IMapObject mapObject);
        
        /// <summary>
        /// Returns the objects at a point as a SAFEARRAY marshaled into Object[].
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray)]
        Object[] SelectObjects(Int32 x, Int32 y);
        
        void MoveToPoint(double centerLatitude, double centerLongitude, double centerAltitude, Int32 zoomScale, Int32 heading, Int32 pitch, Int32 animation);
        /// <summary>
        /// Takes a geographic rectangle and a pixel rectangle, all as doubles, plus an animation
        /// value.
        /// </summary>
        void MoveToRect(double locationRectNorth, double locationRectEast, double locationRectSouth, double locationRectWest, double pixelRectLeft, double pixelRectTop, double pixelRectWidth, double pixelRectHeight, Int32 animation);
        void CancelAnimation();
        
        void ShowPoiCategory(UInt32 category, Boolean visible);
        void ShowGuidance(IGuidance guidance);
        
        IGesture GetGesture();
    }
}
