namespace MeldaNia 
{
    /// <summary>
    /// Gestures that can be recognized on the map.
    /// </summary>
    public enum MapGesture {
        /// <summary>
        /// Pan is generally associated with the map control.
        /// </summary>
        Pan,
        /// <summary>
        /// The user uses two fingers to initiate a pinch.
        /// </summary>
        Pinch,
    }

    /// <summary>
    /// The method MapControl.GestureBehaviorChange method defines behavior of a gesture on the MapControl.
    /// </summary>
    public enum MapGestureBehavior {
        /// <summary>
        /// Members take the values 0, 1 and 2 in declaration order, so reordering changes any int
        /// derived from them.
        /// </summary>
        Ignore,
        Report,
        TriggerDefaultActionAndReport,
    }

    /// <summary>
    /// The values are powers of two, so methods combine as flags; for example, GPS | Wifi = 3.
    /// </summary>
    public enum PositioningMethod
    {
        Unknown = 0,
        GPS = 1,
        Wifi = 2,
        Cellular = 4
    }
}
