/*
 * Receives change notifications from the map: invalidation and drawing, scheme, zoom, orientation,
 * perspective, maximum zoom, center and landmark changes, and the end of an animation.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("AA9B77A4-F834-421c-8D5C-A21A725BB6CC")]
    public interface IMapObserver
    {
        void MapInvalidated();
        void MapDrawn();

        void ConfigurationSchemeChanged(Int32 configurationScheme);
        
        void ZoomScaleChanged(UInt32 centimeterPerPixel);
        void OrientationChanged(Int32 angleDegrees);
        void PerspectiveChanged(Int32 angleDegrees);
        void MaxZoomScaleChanged(UInt32 newMaxScale);
        
        void CenterChanged(double latitude, double longitude, double altitude);
        
        /// <summary>
        /// Unlike the landmark getter on IMap, this callback reports visibility as bool.
        /// </summary>
        void LandmarksVisibilityChanged(bool areVisible);

        void AnimationDone();
    }
}
