namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Members use lower camel case, unlike the other interfaces. Only declaration order matters to
    /// native code, so do not reorder them.
    /// </summary>
    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("9E72929D-A74D-48d9-BF19-FF500C041093")]
    public interface IGuidance
    {
        void setObserver(IGuidanceObserver observer);
        void setAudioPlayer(IAudioPlayer player);
        void navigate(IRoute route);
        void simulate(IRoute route, UInt32 speed); /**meter per second to gps-accuracy (disregarded if map-matching enabled)*/
        /// <summary>
        /// In COM interop, bool marshals as VARIANT_BOOL by default, so the native side must use
        /// that type.
        /// </summary>
        void navigateTo (double latitude, double longitude, bool carMode);
        void startTracking();
        void pause();
        void resume();
        void stop();
        void clear();
        void repeat();
        void setSpeedWarnerOptions(Int32 lowSpeedOffset, Int32 highSpeedOffset, Int32 highSpeedBoundary);
        /// <summary>
        /// The bool return marshals as VARIANT_BOOL, and the position comes back through the four
        /// out parameters.
        /// </summary>
        bool getCurrentPoistion(out double latitude, out double longitude, out double altitude, out double course);
        UInt32 getGuidanceMode();
        IManeuver getNextManeuver();
        /// <summary>
        /// Guidance distances are signed Int32, while IManeuver distances are UInt32.
        /// </summary>
        Int32 getNextManeuverDistance();
        IManeuver getAfterNextManeuver();
        Int32 getAfterNextManeuverDistance();
        Int32 getDestinationDistance();
        Int32 getElapsedDistance();/**the cumulated traveled distance since tracking started (navigation or simulation)*/
        Int32 getElapsedTime();/**the cumulated time since tracking started (navigation or simulation)*/
        double getAverageSpeed();/**the average speed since tracking started (navigation or simulation), 0 if no distance yet traveled*/
        Int32 getTimeToArrival();/** or -1 if not defined*/
        string getRoadName();
        UInt32 getDistanceUnit();
        /// <summary>
        /// The setter also returns a UInt32 value.
        /// </summary>
        UInt32 setDistanceUnit(UInt32 unit);
        UInt32 getMapUpdateMode();
        void setMapUpdateMode(UInt32 mode);
        UInt32 getVoiceSkinId();
        void setVoiceSkinId(UInt32 id);
        UInt32 getAudioOutputEvents();
        void setAudioOutputEvents(UInt32 events);
        UInt32 getPollInterval();/**poll interval for current position during background navigation or carMode. 1-60 seconds*/
        void setPollInterval(UInt32 interval);
    }
}
