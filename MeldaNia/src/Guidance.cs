using System;
using System.ComponentModel;
using System.Device.Location;
using System.Threading;
using MeldaNia;
using Microsoft.Xna.Framework;
using MeldaNia.COM;

namespace MeldaNia
{
    /// <summary>
    /// Guidance class implements the guidance operations such as navigation, simulation, tracking etc. 
    /// A normal flow of operation to attain navigation is as follows.
    /// <code>
    /// var route = new Route(r2lXmlData);                    // Create a route from the r2l XML format data
    /// var guidance = Guidance.Instance;                     // Get the guidance instance
    /// guidance.DistanceUnit = Guidance.UnitSystem.METRIC;   // Set the units for distance
    /// guidance.AudioOutputEvents = Guidance.AudioEvents.AUDIO_MANEUVER;      // Set the audio alert for given events
    /// guidance.VoiceSkinId = defaultVoiceId;                // Set the default voice for audio
    /// guidance.MapUpdateMode = Guidance.MapUpdateType.MAP_UPDATE_POSITION;   // Set the map follow mode
    /// guidance.Navigate(route);                             // Start the navigation using the route.
    /// guidance.Volume = 1.0F;                               // Set the default audio volume.
    /// </code>
    /// Once the guidance has started, you can also register for guidance events such as <see cref="GuidanceUpdatedEvent"/> <see cref="ManeuverAvailableEvent"/>.
    /// These events are callbacks which are called at the given moment.
    /// </summary>
    public class Guidance
    {
        #region " Private members"
        /// <summary>
        /// Created on the first read of Instance and never replaced, so every caller shares one
        /// engine session and one set of event subscribers.
        /// </summary>
        private static Guidance guidanceInstance;   // Singleton Guidance instance at a time.
        /// <summary>
        /// Stays null when constructed in the design tool, so every pass-through member then throws
        /// NullReferenceException.
        /// </summary>
        private IGuidance guidance;                 // Reference to actual IGuidance COM Guidance Instance.
        /// <summary>
        /// Holding the observer here keeps it referenced for as long as this instance lives.
        /// </summary>
        private GuidanceListener listener;          // Listerner for events, which forward the event to actual event listerner (as per convention).
        /// <summary>
        /// Also null in the design tool, so Volume throws there.
        /// </summary>
        private AudioPlayer audioPlayer;            // The audioPlayer is to perform audio output asynchroneously.
        #endregion

        #region " Public events "
        /// <summary>
        /// Delegate EventHander{EventArgs} pointing to GuidanceUpdated function.  
        /// This event is triggered when the guidance has been updated.
        /// </summary>
        #region 
        private EventHandler<EventArgs> guidanceUpdated;
        /// <summary>
        /// Raised by the listener's GuidanceUpdated, with the listener, not this Guidance, as
        /// sender.
        /// </summary>
        public event EventHandler<EventArgs> GuidanceUpdatedEvent
        {
            add
            {
                // Take a snapshot of the current list. Delegates are immutable, so Combine builds
                // a new list and leaves the shared one untouched.
                EventHandler<EventArgs> evnt = guidanceUpdated, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Combine(evnt2, value);
                    // The new list goes in only if nobody changed the field since the snapshot.
                    // CompareExchange returns what it found, and a mismatch means another add or
                    // remove got there first. The loop then retries from that value, so neither
                    // subscription is lost.
                    evnt = Interlocked.CompareExchange(ref guidanceUpdated, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                // Same retry loop as add, so a concurrent add is never undone by this remove.
                EventHandler<EventArgs> evnt = guidanceUpdated, evnt2;
                do
                {
                    evnt2 = evnt;
                    // Removing a handler that was never added leaves the list unchanged. Removing
                    // the last one leaves null, which the listener checks before raising.
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref guidanceUpdated, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{ManeuverArgs} pointing to ManeuverAvailable function. 
        /// This event is triggered when a new maneuver is available.
        /// </summary>
        #region 
        private EventHandler<ManeuverAvailableArgs> maneuverAvailable;
        /// <summary>
        /// Same retry loop as GuidanceUpdatedEvent. Each raise wraps the engine maneuver in a new
        /// Maneuver, so handlers cannot compare maneuvers by reference across raises.
        /// </summary>
        public event EventHandler<ManeuverAvailableArgs> ManeuverAvailableEvent
        {
            add
            {
                EventHandler<ManeuverAvailableArgs> evnt = maneuverAvailable, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<ManeuverAvailableArgs> evnt3 = (EventHandler<ManeuverAvailableArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref maneuverAvailable, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<ManeuverAvailableArgs> evnt = maneuverAvailable, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<ManeuverAvailableArgs> evnt3 = (EventHandler<ManeuverAvailableArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref maneuverAvailable, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{EventArgs} pointing to DestinationReached function. 
        /// This event is triggered when the destination has been reached.
        /// </summary>
        #region 
        private EventHandler<EventArgs> destinationReached;
        /// <summary>
        /// Same retry loop. Raised from the listener's DestinationReached with empty EventArgs.
        /// </summary>
        public event EventHandler<EventArgs> DestinationReachedEvent
        {
            add
            {
                EventHandler<EventArgs> evnt = destinationReached, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref destinationReached, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<EventArgs> evnt = destinationReached, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref destinationReached, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{EventArgs} pointing to RerouteBegin function. 
        /// This event is triggered when a reroute has been started to give a smooth transition to new upcoming route.
        /// </summary>
        #region
        private EventHandler<EventArgs> rerouteBegin;
        /// <summary>
        /// Same retry loop. Carries no data beyond empty EventArgs.
        /// </summary>
        public event EventHandler<EventArgs> RerouteBeginEvent
        {
            add
            {
                EventHandler<EventArgs> evnt = rerouteBegin, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref rerouteBegin, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<EventArgs> evnt = rerouteBegin, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref rerouteBegin, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{EventArgs} pointing to RerouteEnd function. 
        /// This event is triggered when a reroute has ended.
        /// </summary>
        #region
        private EventHandler<EventArgs> rerouteEnd;
        /// <summary>
        /// Same retry loop. Carries no data beyond empty EventArgs.
        /// </summary>
        public event EventHandler<EventArgs> RerouteEndEvent
        {
            add
            {
                EventHandler<EventArgs> evnt = rerouteEnd, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref rerouteEnd, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<EventArgs> evnt = rerouteEnd, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<EventArgs> evnt3 = (EventHandler<EventArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref rerouteEnd, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{EventArgs} pointing to SpeedExceededBegin function. 
        /// This event is triggered when the current driving speed is above maxSpeed + speedWarner(low or high) offset.
        /// </summary>
        #region
        private EventHandler<SpeedExceededArgs> speedExceededBegin;
        /// <summary>
        /// Same retry loop. Handlers receive the road name and speed exactly as the engine passed
        /// them, with no unit conversion.
        /// </summary>
        public event EventHandler<SpeedExceededArgs> SpeedExceededBeginEvent
        {
            add
            {
                EventHandler<SpeedExceededArgs> evnt = speedExceededBegin, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<SpeedExceededArgs> evnt3 = (EventHandler<SpeedExceededArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref speedExceededBegin, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<SpeedExceededArgs> evnt = speedExceededBegin, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<SpeedExceededArgs> evnt3 = (EventHandler<SpeedExceededArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref speedExceededBegin, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{EventArgs} pointing to SpeedExceededEnd function. 
        /// This event is triggered when the speed exceeding has ended.
        /// </summary>
        #region
        private EventHandler<SpeedExceededArgs> speedExceededEnd;
        /// <summary>
        /// Same retry loop and the same argument type as SpeedExceededBeginEvent.
        /// </summary>
        public event EventHandler<SpeedExceededArgs> SpeedExceededEndEvent
        {
            add
            {
                EventHandler<SpeedExceededArgs> evnt = speedExceededEnd, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<SpeedExceededArgs> evnt3 = (EventHandler<SpeedExceededArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref speedExceededEnd, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<SpeedExceededArgs> evnt = speedExceededEnd, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<SpeedExceededArgs> evnt3 = (EventHandler<SpeedExceededArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref speedExceededEnd, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{LaneInfoArgs} pointing to LaneInfoShow function. 
        /// This event is triggered when the lane information is available. LaneInfoArgs has one field <see cref="LaneInfoArgs.LaneInfo"/> which is LaneInfo[].
        /// </summary>
        #region
        private EventHandler<LaneInfoArgs> laneInfoShow;
        /// <summary>
        /// Same retry loop. The raw lanes are converted only when at least one handler is
        /// subscribed. An element that is not an ILaneInfo then throws InvalidCastException inside
        /// the engine callback.
        /// </summary>
        public event EventHandler<LaneInfoArgs> LaneInfoShowEvent
        {
            add
            {
                EventHandler<LaneInfoArgs> evnt = laneInfoShow, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<LaneInfoArgs> evnt3 = (EventHandler<LaneInfoArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref laneInfoShow, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<LaneInfoArgs> evnt = laneInfoShow, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<LaneInfoArgs> evnt3 = (EventHandler<LaneInfoArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref laneInfoShow, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion

        /// <summary>
        /// Delegate EventHander{EventArgs} pointing to LaneInfoHide function. 
        /// This event is triggered when the lane information is to be hidden. LaneInfoArgs has one field <see cref="LaneInfoArgs.LaneInfo"/> which is LaneInfo[].
        /// </summary>
        #region
        private EventHandler<LaneInfoArgs> laneInfoHide;
        /// <summary>
        /// Same as LaneInfoShowEvent, including the conversion of the raw lane array.
        /// </summary>
        public event EventHandler<LaneInfoArgs> LaneInfoHideEvent
        {
            add
            {
                EventHandler<LaneInfoArgs> evnt = laneInfoHide, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<LaneInfoArgs> evnt3 = (EventHandler<LaneInfoArgs>)Delegate.Combine(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref laneInfoHide, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
            remove
            {
                EventHandler<LaneInfoArgs> evnt = laneInfoHide, evnt2;
                do
                {
                    evnt2 = evnt;
                    EventHandler<LaneInfoArgs> evnt3 = (EventHandler<LaneInfoArgs>)Delegate.Remove(evnt2, value);
                    evnt = Interlocked.CompareExchange(ref laneInfoHide, evnt3, evnt2);
                }
                while (evnt != evnt2);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// AudioEvents define various audio output operation. They can also be or (|) together, e.g to turn on maneuver and gps event audio, you can use
        /// (AudioEvents.AUDIO_MANEUVER|AudioEvents.AUDIO_GPS).
        /// AUDIO_ALL can be used to declare all.
        /// </summary>
        #region
        public AudioEvents AUDIO_ALL = (AudioEvents.AUDIO_MANEUVER | AudioEvents.AUDIO_ROUTE | AudioEvents.AUDIO_GPS | AudioEvents.AUDIO_SPEED_LIMIT | AudioEvents.AUDIO_TRAFFIC | AudioEvents.AUDIO_SAFETY_SPOT);
        /// <summary>
        /// Each member is its own bit, so combinations stay distinct. For example, AUDIO_MANEUVER |
        /// AUDIO_GPS is 0x05 and AUDIO_ALL above is 0x3F. The value crosses to the engine unchanged
        /// as a uint, so member numbers must not change.
        /// </summary>
        [Flags]
        public enum AudioEvents
        {
            /// <summary>No audio</summary>
            AUDIO_NONE = 0x00,
            /// <summary>Maneuver audio</summary>
            AUDIO_MANEUVER = 0x01,
            /// <summary>Route recalculation audio</summary>
            AUDIO_ROUTE = 0x02,
            /// <summary>GPS lost/available audio</summary>
            AUDIO_GPS = 0x04,
            /// <summary>Speed limit audio</summary>
            AUDIO_SPEED_LIMIT = 0x08,
            /// <summary>Traffic event audio</summary>
            AUDIO_TRAFFIC = 0x10,
            /// <summary>Safety spot audio</summary>
            AUDIO_SAFETY_SPOT = 0x20,
        };
        #endregion

        /// <summary>
        /// Mode tells the current Mode of the guidance. For normal operation, one can use MODE_NAVIGATION.
        /// </summary>
        #region
        public enum Mode
        {
            /// <summary>Not started, stopped, or unknown</summary>
            MODE_NONE = 0,
            /// <summary>Guidance driven by user input</summary>
            MODE_SIMULATION = 1,
            /// <summary>Guidance to route destination</summary>
            MODE_NAVIGATION = 2,
            /// <summary>Guidance to a specified geo position</summary>
            MODE_TRACKING = 3
        }
        #endregion

        /// <summary>
        /// MapUpdateType decides the type of update mode the guidance uses to update the map, i.e for character animation closly, use MAP_UPDATE_POSITION_ANIMATION.
        /// </summary>
        #region
        public enum MapUpdateType
        {
            /// <summary>Map update is disabled</summary>
            MAP_UPDATE_NONE = 0,
            /// <summary>Map update on position changed</summary>
            MAP_UPDATE_POSITION = 1,
            /// <summary>Map update on position changed and use animation</summary>
            MAP_UPDATE_POSITION_ANIMATION = 2,
            /// <summary>Map update move along road element and use  animation</summary>
            MAP_UPDATE_ROADVIEW = 3,
        };
        #endregion

        /// <summary>
        /// UnitSystem decides the type of the units used for expressing the distances.
        /// </summary>
        #region
        public enum UnitSystem
        {
            /// <summary>Units are meters/kilometers. Speed units are km/hr.</summary>
            METRIC = 0,
            /// <summary>Units are feet/miles. Speed units are miles/hr.</summary>
            IMPERIAL = 1,
            /// <summary>Units are feet/miles. Speed units are miles/hr.  Adjusts distance to send next maneuver span for better support US road network.</summary>
            IMPERIAL_US = 2
        }
        #endregion

        /// <summary>
        /// The constructor checks if the class is working on designer mode. If it is not designer mode, it sets up the COM stack (i.e. guidance instance, guidance listener, audioPlayer etc.).
        /// </summary>
        protected Guidance()
        {
            // Skipped in the design tool, so a designer surface can touch Instance without
            // creating the native engine. All fields then stay null.
            if (!DesignerProperties.IsInDesignTool)
            {
                guidance = (IGuidance)COMFactory.CreateInstance(COMFactory.ComClassIds.Guidance);
                // The listener keeps a back reference to this instance so engine callbacks reach
                // these delegate fields. It must exist before setObserver hands it over.
                listener = new GuidanceListener(this);
                guidance.setObserver(listener);
                // Volume talks to this same player object, so the engine and Volume always act on
                // one player.
                audioPlayer = new AudioPlayer();
                guidance.setAudioPlayer(audioPlayer);
            }
        }

        /// <summary>
        /// Instance property returns the the Singelton instance of the class.
        /// </summary>
        public static Guidance Instance
        {
            get
            {
                // Lazy creation. The constructor is protected, so outside subclasses this is the
                // only way to get an instance.
                if (guidanceInstance == null)
                {
                    guidanceInstance = new Guidance();
                }
                return guidanceInstance;
            }
        }

        /// <summary>
        /// comGuidance property returns the actual IGuidance instance.
        /// </summary>
        internal IGuidance comGuidance
        {
            get { return guidance; }
        }

        /// <summary>
        /// Navigate starts the navigation to given route. 
        /// </summary>
        /// <param name="route">A route can be created from R2L data. See <see cref="Route"/> for more.</param>
        /// <example>
        /// <code>
        /// var route = new Route(r2lXmlData);
        /// guidance.Navigate(route);
        /// </code>
        /// </example>
        public void Navigate(Route route)
        {
            // route must not be null. Its comRoute is handed straight to the engine.
            guidance.navigate(route.comRoute);

        }

        /// <summary>
        /// Simulate starts a simulated navigation that can be started without a gps signal. The guidance will simulate moving along the route at the requested speed. 
        /// </summary>
        /// <param name="route">A route can be created from R2L data. See <see cref="Route"/> for more.</param>
        /// <param name="speed">The speed of requested simulation.</param>
        /// <example>
        /// <code>
        /// var route = new Route(r2lXmlData);
        /// guidance.Simulate(route, 50);
        /// </code>
        /// </example>
        public void Simulate(Route route, uint speed)
        {
            guidance.simulate(route.comRoute, speed);
        }

        /// <summary>
        /// On navigateTo(), the guidance will set up navigation to a specified geo position on map.
        /// </summary>
        /// <param name="latitude">The latitude part of the GeoCordinates on the map.</param>
        /// <param name="longitude">The longitude part of the GeoCordinates on the map.</param>
        /// <param name="carMode">The flag tells whether to use car or truck mode.</param>
        /// <example>
        /// <code>
        /// guidence.NavigateTo(12.434, 3.23435, false);        // Guidice to a locatin using truck mode.
        /// </code>
        /// </example>
        public void NavigateTo(double latitude, double longitude, bool carMode)
        {
            guidance.navigateTo(latitude, longitude, carMode);
        }

        /// <summary>
        /// When start tracking, the guidance will starts its positionManager and uses e.g. GPS to track vehicles position.
        /// </summary>
        public void StartTracking()
        {
            guidance.startTracking();
        }

        /// <summary>
        /// Pause guidance updates. Audio and mapview will be updated during pause.
        /// </summary>
        public void Pause()
        {
            guidance.pause();
        }

        /// <summary>
        /// Resume guidance updates.
        /// </summary>
        public void Resume()
        {
            guidance.resume();
        }

        /// <summary>
        /// Discontinues the current
        ///         navigation/simulation/tracking.<br/>
        /// Also cancels Pause state.
        /// </summary>
        public void Stop()
        {
            guidance.stop();
        }

        /// <summary>
        /// Clears the COM Guidance instance, and removes all the state it contains (e.g route, position etc)
        /// </summary>
        public void Clear()
        {
            guidance.clear();
        }

        /// <summary>
        /// If audio on maneuver events is enabled, <code> Repeat </code> causes the current maneuver to be repeated.
        /// </summary>
        public void Repeat()
        {
            guidance.repeat();
        }

        /// <summary>
        /// Speedwarner has an offset accepting two values i.e. lower offset or higher offset. If the current speed of the driver is greater 
        /// than the speed limit of the current road element(+offset), the observer event <see cref="SpeedExceededBeginEvent"/> is triggered.
        /// The boundary tells which offset to compare with cur speed limit. This <code>SetSpeedWarnerOptions</code> can be used to set the parameters. 
        /// </summary>
        /// <param name="lowSpeedOffset">The lower offset value.</param>
        /// <param name="highSpeedOffset">The higher offset value.</param>
        /// <param name="highSpeedBoundary">The boundary speed, which decides which offset value to use.</param>
        public void SetSpeedWarnerOptions(int lowSpeedOffset, int highSpeedOffset, int highSpeedBoundary)
        {
            guidance.setSpeedWarnerOptions(lowSpeedOffset, highSpeedOffset, highSpeedBoundary);
        }

        /// <summary>
        /// Property CurrentPosition gets the current 3 dimentional Gps position using latitude, longitude and altitude. It also tell the current horizontal bearing.
        /// </summary>
        public GeoCoordinate CurrentPosition
        {
            get
            {
                double latitude, longitude, altitude, bearing;
                // The engine signals that it has no position through the return value, and the out
                // values are then ignored.
                var success = guidance.getCurrentPoistion(out latitude, out longitude, out altitude, out bearing);
                if (!success)
                {
                    // Callers must handle null, which means no current position rather than an
                    // error.
                    return null;
                }
                // GeoCoordinate throws ArgumentOutOfRangeException for a latitude, longitude or
                // Course out of range, so a bearing outside 0 to 360 from the engine throws here.
                return new GeoCoordinate(latitude, longitude, altitude) { Course = bearing };
            }


        }

        /// <summary>
        /// Property GuidanceMode tells the current Mode of the guidance. For normal operation, it should be Guidance.MODE_NAVIGATION.
        /// </summary>
        public Mode GuidanceMode
        {
            // Unchecked cast. An engine value outside 0 to 3 becomes an unnamed Mode instead of
            // failing, and renumbering Mode would misread every value.
            get { return (Mode)guidance.getGuidanceMode(); }
        }

        /// <summary>
        /// Property NextManeuver returns the next IManeuver, which contains the instructions to drive.
        /// </summary>
        public Maneuver NextManeuver
        {
            get
            {
                // null means no maneuver is pending.
                var maneuver = guidance.getNextManeuver();
                if (maneuver == null)
                {
                    return null;
                }
                // A new wrapper is made on each read, so two reads of the same maneuver give
                // different objects.
                return new Maneuver(maneuver);
            }

        }

        /// <summary>
        /// Property NextManeuverDistance return the distance in meters of current next maneuver.
        /// </summary>
        public int NextManeuverDistance
        {
            get { return guidance.getNextManeuverDistance(); }

        }

        /// <summary>
        /// Property AfterNextManeuver returns the second next IManeuver, which contains the instructions to drive.
        /// </summary>
        public Maneuver AfterNextManeuver
        {
            get
            {
                // Same rule as NextManeuver: null means none, and every read gives a new wrapper.
                var afterNextManeuver = guidance.getAfterNextManeuver();
                if (afterNextManeuver == null)
                {
                    return null;
                }
                return new Maneuver(afterNextManeuver);
            }
        }

        /// <summary>
        /// Property AfterNextManeuverDistance return the distance in meters of the second next maneuver.
        /// </summary>
        public int AfterNextManeuverDistance
        {
            get { return guidance.getAfterNextManeuverDistance(); }
        }

        /// <summary>
        /// Property DestinationDistance return the distance in meter of the destination from current position.
        /// </summary>
        public int DestinationDistance
        {
            get { return guidance.getDestinationDistance(); }
        }

        /// <summary>
        /// Property ElapsedDistance returns the distance driven since the guidance was started.
        /// </summary>
        public int ElapsedDistance
        {
            get { return guidance.getElapsedDistance(); }
        }

        /// <summary>
        /// The elapsed time is the time since the guidance was started.
        /// </summary>
        public int ElapsedTime
        {
            get { return guidance.getElapsedTime(); }
        }

        /// <summary>
        /// Average speed is the speed mile driven since the guidance was started.
        /// </summary>
        public double AverageSpeed
        {
            get { return guidance.getAverageSpeed(); }
        }

        /// <summary>
        /// TimeToArrival returns the estimated time to arrival.
        /// </summary>
        public int TimeToArrival
        {
            get { return guidance.getTimeToArrival(); }
        }

        /// <summary>
        /// RoadName returns the street name of the current position.
        /// </summary>
        public string RoadName
        {
            get { return guidance.getRoadName(); }
        }

        /// <summary>
        /// DistanceUnit can be used to get the units for distance i.e METRIC, IMPERIAL, IMPERIAL_US.
        /// </summary>
        public UnitSystem DistanceUnit
        {
            get
            {
                // The enum numbers map one to one onto the engine's raw unit codes, and both
                // directions cast without validation.
                return (UnitSystem)guidance.getDistanceUnit();
            }
            set
            {
                guidance.setDistanceUnit((UInt32)value);
            }
        }

        /// <summary>
        /// MapUpdateMode decides on which events the guidance should update the map.
        /// </summary>
        public MapUpdateType MapUpdateMode
        {
            get
            {
                // Same unchecked mapping as DistanceUnit, so MapUpdateType numbers must stay as
                // they are.
                return (MapUpdateType)guidance.getMapUpdateMode();
            }
            set
            {
                guidance.setMapUpdateMode((UInt32)value);
            }
        }

        /// <summary>
        /// Property VoiceSkinId can be used to get or set the voice skin id being used for current voice.
        /// </summary>
        public UInt32 VoiceSkinId
        {
            get
            {
                return guidance.getVoiceSkinId();
            }
            set
            {
                guidance.setVoiceSkinId(value);
            }
        }

        /// <summary>
        /// Property AudioOutputEvents returns the audio output events on which the guidance will notify the audio player.
        /// Using <code>AudioOutputEvents</code> one can control which events trigger audio output.
        /// To turn on some events, an example is like this.
        /// <code>
        /// guidance.AudioOutputEvents = Guidance.AudioEvents.AUDIO_MANEUVER
        ///     | Guidance.AudioEvents.AUDIO_ROUTE
        ///     | Guidance.AudioEvents.AUDIO_SPEED_LIMIT
        ///     | Guidance.AudioEvents.AUDIO_SAFETY_SPOT;
        /// guidance.VoiceSkinId = 0;
        /// </code>
        /// When one has set the output events, you still have to set the current voice id using <see cref="VoiceSkinId"/>.
        /// </summary>
        public AudioEvents AudioOutputEvents
        {
            get
            {
                return (AudioEvents)guidance.getAudioOutputEvents();
            }
            set
            {
                // Flags are combined before the cast. For example, AUDIO_MANEUVER | AUDIO_ROUTE
                // sends 3.
                guidance.setAudioOutputEvents((uint)value);
            }
        }

        /// <summary>
        /// Property PollInterval returns/sets the interval to poll the position of the guidance.
        /// </summary>
        public UInt32 PollInterval
        {
            get
            {
                return guidance.getPollInterval();
            }
            set
            {
                guidance.setPollInterval(value);
            }
        }

        /// <summary>
        /// Property Volume represents the volume of the audio output applied on the guidance.
        /// </summary>
        public Single Volume
        {
            get
            {
                // Volume is kept on the managed audio player, not the engine, so reading or
                // setting it makes no engine call.
                return audioPlayer.GetVolume();
            }
            set
            {
                audioPlayer.SetVolume(value);
            }
        }

        #region "GuidanceListener"

        /// <summary>
        /// GuidanceListener is a wrapper for actual GuidanceListner attached to the COM instance of guidance. Its a classic adapter pattern, whereby we pass the 
        /// the event to the actual public listeners if registered (hence EventHander i.e. if NULL, do not call function, else call function).
        /// </summary>
        class GuidanceListener : IGuidanceObserver
        {
            Guidance guidance;

            public GuidanceListener(Guidance guidance)
            {
                this.guidance = guidance;
            }

            /// <summary>
            /// Every forwarded event passes this listener as sender, not the Guidance instance.
            /// </summary>
            public void GuidanceUpdated()
            {
                if (guidance.guidanceUpdated != null)
                    guidance.guidanceUpdated(this, new EventArgs());
            }

            public void ManeuverAvailable(IManeuver maneuver)
            {
                // The Maneuver wrapper is created only when at least one handler is subscribed.
                if (guidance.maneuverAvailable != null)
                    guidance.maneuverAvailable(this, new ManeuverAvailableArgs() { Maneuver = new Maneuver(maneuver) });
            }

            public void DestinationReached()
            {
                if (guidance.destinationReached != null)
                    guidance.destinationReached(this, new EventArgs());
            }

            public void RerouteBegin()
            {
                if (guidance.rerouteBegin != null)
                    guidance.rerouteBegin(this, new EventArgs());
            }

            public void RerouteEnd()
            {
                if (guidance.rerouteEnd != null)
                    guidance.rerouteEnd(this, new EventArgs());
            }

            public void GpsLost()
            {
            }

            public void GpsRestored()
            {
            }

            public void LaneInfoShow(object[] laneInfo)
            {
                // LaneInfoArgs converts the whole array here, before any handler runs.
                if (guidance.laneInfoShow != null)
                    guidance.laneInfoShow(this, new LaneInfoArgs(laneInfo));
            }

            public void LaneInfoHide(object[] laneInfo)
            {
                if (guidance.laneInfoHide != null)
                    guidance.laneInfoHide(this, new LaneInfoArgs(laneInfo));
            }

            public void SpeedExceededBegin(string roadName, int speed)
            {
                if (guidance.speedExceededBegin != null)
                    guidance.speedExceededBegin(this, new SpeedExceededArgs() { RoadName = roadName, Speed = speed });

            }

            public void SpeedExceededEnd(string roadName, int speed)
            {
                if (guidance.speedExceededEnd != null)
                    guidance.speedExceededEnd(this, new SpeedExceededArgs() { RoadName = roadName, Speed = speed });
            }

            public void SafetySpotNotification()
            {
            }
        }

        #endregion

        #region "EventArgs"
        /// <summary>
        /// Event argument class which  will be passed as a parameter when the event is triggered.
        /// EventArgs for <see cref="ManeuverAvailableEvent"/>.
        /// </summary>
        public class ManeuverAvailableArgs : EventArgs
        {
            /// <summary>
            /// Value for maneuver instance.
            /// </summary>
            public Maneuver Maneuver
            {
                get;
                set;
            }

        }

        /// <summary>
        /// Event argument class which  will be passed as a parameter when the event is triggered.
        /// EventArgs for <see cref="SpeedExceededBeginEvent"/> and <see cref="SpeedExceededEndEvent"/>.
        /// </summary>
        public class SpeedExceededArgs : EventArgs
        {
            /// <summary>
            /// RoadName shows the name of the road the vehicle is traveling on.
            /// </summary>
            public string RoadName
            {
                get;
                set;
            }
            /// <summary>
            /// Speed shows the max speed allowed on the road.
            /// </summary>
            public int Speed
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Event argument class which  will be passed as a parameter when the event is triggered.
        /// EventArgs for <see cref="LaneInfoShowEvent"/> and <see cref="LaneInfoHideEvent"/>.
        /// </summary>
        public class LaneInfoArgs : EventArgs
        {
            private LaneInfo[] laneInfoList;

            /// <summary>
            /// laneInfo must not be null. An empty array gives an empty LaneInfo array, and each
            /// element must be an ILaneInfo or the cast throws.
            /// </summary>
            public LaneInfoArgs(object[] laneInfo)
            {
                laneInfoList = new LaneInfo[laneInfo.Length];
                for (int i = 0; i < laneInfo.Length; ++i)
                {
                    laneInfoList[i] = new LaneInfo((ILaneInfo)laneInfo[i]);
                }

            }

            public LaneInfo[] LaneInfo
            {
                // Returns the internal array itself, so a handler that replaces an element changes
                // it for the later handlers of the same raise.
                get { return laneInfoList; }

            }
        }

        #endregion
    }

}
