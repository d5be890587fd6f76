using System;
using System.ComponentModel;
using System.Device;
using System.Device.Location;
using MeldaNia.COM;
using MeldaNia.GpsSim;
using Microsoft.Devices.Sensors;

namespace MeldaNia
{
    //This class is resposible for providing access to position and compass information
    public class SensorsAccess : IComSensorsObserver, INotifyPropertyChanged
    {
        #region IComSensorsObserver Members
        /// <summary>
        /// Last status mapped from the watcher. It is exposed through Status, which raises change
        /// notification.
        /// </summary>
        private PositioningStatus status; 
        /// <summary>
        /// True only while the current watcher is a GpsSimulator. Setting it replaces the watcher
        /// and keeps the current started or stopped state.
        /// </summary>
        public bool PositioningSimulation 
        {
            get
            {
                return geoCoordinateWatcher is GpsSimulator;
            }
            set
            {
                // A watcher is always built on the first set, even for false, because with no
                // watcher the getter already reports false.
                if (geoCoordinateWatcher == null || (value != PositioningSimulation))
                {
                    if (geoCoordinateWatcher != null) // stop an existing watcher
                        geoCoordinateWatcher.Stop();

                    if (value)
                        geoCoordinateWatcher = new GpsSimulator("gps.log");
                    else
                        geoCoordinateWatcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);

                    geoCoordinateWatcher.StatusChanged += StatusChanged;
                    geoCoordinateWatcher.PositionChanged += PositionChanged;
                    // The new watcher takes over the run state of the old one, so switching to or
                    // from simulation keeps positions flowing.
                    if (geoCoordinateWatcherStarted)
                        geoCoordinateWatcher.Start();
                    else
                        geoCoordinateWatcher.Stop();

                    OnPropertyChanged("PositioningSimulation");
                }
            }
        }

        /// <summary>
        /// Reflects only whether this class started the watcher, not the device's location setting.
        /// </summary>
        public bool PositioningEnabled 
        {
            get
            {
                Int32 positioningEnabled;
                IsPositioningEnabled(out positioningEnabled);
                return (positioningEnabled != 0);
            }
            set
            {
                if (value)
                    SetPositioningEnabled(1);
                else
                    SetPositioningEnabled(0);
            } 
        }

        public PositioningStatus Status 
        { 
            get
            { return status; }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        #endregion
        
        /// <summary>
        /// Needs comSensors, which exists only outside the designer.
        /// </summary>
        internal void RegisterMapMatcherObserver(IComMapMatcherObserver mapMatcherObserver)
        {
            comSensors.RegisterComMapMatcherObserver(mapMatcherObserver);
        }
        
        /// <summary>
        /// The watcher is created last, after the native sensors exist, because its handlers
        /// forward to comSensors.
        /// </summary>
        internal SensorsAccess()
        {
            if (!DesignerProperties.IsInDesignTool)
            {
                comSensors = (IComSensors)COMFactory.CreateInstance(COMFactory.ComClassIds.ComSensors);
                comSensors.RegisterComSensorsObserver(this);
            }

            PositioningSimulation = false;

            compass = new Compass();
            compass.CurrentValueChanged += CompassChanged;
            compass.Calibrate += CompassCalibrate;
        }

        /// <summary>
        /// Maps the platform status to PositioningStatus and sends it to the engine. A status
        /// outside the four cases keeps the previous value, which is then sent again.
        /// </summary>
        void StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            Debug.Info(Debug.Component.Positioning, "Positioning status update:" + e.Status);
            switch(e.Status)
            {
                case GeoPositionStatus.Disabled:
                    Status = PositioningStatus.EPositioningDisabled;
                    break;
                case GeoPositionStatus.Initializing:
                    Status = PositioningStatus.EPositioningInitializing;
                    break;
                case GeoPositionStatus.NoData:
                    Status = PositioningStatus.EPositioningInactive;
                    break;
                case GeoPositionStatus.Ready:
                    Status = PositioningStatus.EPositioningActive;
                    break;
            }
            // Sent as the enum's position: Inactive 0, Initializing 1, Active 2, Disabled 3,
            // Failure 4.
            comSensors.UpdatePositioningStatus((Int32)Status);
        }

        void PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            var geoPosition = e.Position.Location;
            // The timestamp comes from the watcher, not from e.Position.
            var timeUTC = geoCoordinateWatcher.Position.Timestamp.UtcDateTime;
            DateTime origin = new DateTime(1970, 1, 1);
            // Seconds from the epoch origin, in UTC whatever the offset of the timestamp.
            // Convert.ToUInt32 rounds to the nearest even value (2.5 s gives 2, 3.5 s
            // gives 4), Math.Abs makes a time before the origin positive, and values above
            // UInt32.MaxValue throw OverflowException.
            UInt32 time = Convert.ToUInt32(Math.Abs((timeUTC - origin).TotalSeconds));

            comSensors.UpdatePosition(
                geoPosition.Latitude,
                geoPosition.Longitude,
                geoPosition.Course,
                geoPosition.Altitude,
                geoPosition.Speed,
                geoPosition.HorizontalAccuracy,
                geoPosition.VerticalAccuracy,
                time,
                1 /* HORIZONTAL_POSITION */ );
        }

        /**
         * Enables/disables the device location
         * @param enabled 0=disabled, !=0 enabled
         */
        public void SetPositioningEnabled(Int32 enabled)
        {
            // Start and the started flag change together. PositioningEnabled and the
            // PositioningSimulation setter both read that flag.
            if (enabled != 0)
            {
                geoCoordinateWatcher.Start();
                geoCoordinateWatcherStarted = true;
            }
            else
            {
                geoCoordinateWatcher.Stop();
                geoCoordinateWatcherStarted = false;
            }
        }

        /**
         * Returns enabled state of device location
         * @param enabled 0=disabled, !=0 enabled
         */
        public void IsPositioningEnabled(out Int32 enabled)
        {
            enabled = geoCoordinateWatcherStarted ? 1 : 0;
        }

        /**
         * Returns status of device location
         * @param positioningStatus @see PositioningStatus
         */
        public void GetPositioningStatus(out Int32 positioningStatus)
        {
            // Any status not listed is reported as Disabled.
            switch (geoCoordinateWatcher.Status)
            {
                case GeoPositionStatus.Disabled:
                    positioningStatus = (Int32)PositioningStatus.EPositioningDisabled;
                    break;
                case GeoPositionStatus.Initializing:
                    positioningStatus = (Int32)PositioningStatus.EPositioningInitializing;
                    break;
                case GeoPositionStatus.NoData:
                    positioningStatus = (Int32)PositioningStatus.EPositioningInactive;
                    break;
                case GeoPositionStatus.Ready:
                    positioningStatus = (Int32)PositioningStatus.EPositioningActive;
                    break;
                default:
                    positioningStatus = (Int32)PositioningStatus.EPositioningDisabled;
                    break;
            }
        }

        /**
         * Gets the device positioning type( e.g. network-based positioning, GPS-positioning)
         * Bitfield to ensure both techniques shown.
         * @see PositioningMethod
         * @param positioningMethod Current positoning method
         */
        public void GetPositioningMethods(out Int32 positioningMethods)
        {
            // Always reports 0, meaning no methods.
            positioningMethods = 0;
        }

        /**
         * Sets the interval in seconds for position reception when accuracy is explicitly set,
         * long intervals for poor accuracy, short intervals for high accuracy. 0 is automatic accuracy, default.
         * @param seconds Interval in seconds, 0 for automatic
         */
        public void SetPositioningInterval(Int32 seconds)
        {
            // no user-settable accuracy
        }

        /**
         * Returns the positioning method interval in seconds.
         * @param seconds Current positioning method interval in seconds.
         */
        public void GetPositioningInterval(out Int32 seconds)
        {
            // Reports a fixed one-second interval. SetPositioningInterval ignores its argument.
            seconds = 1;
        }

        /**
         * Returns last known position
         * @param error 0 if last known position is successfully retrieved, non-zero otherwise.
         * @param latitude WGS84 latitude in degrees, valid if error == 0
         * @param longitude WGS84 longitude in degrees, valid if error == 0
         * @param course Direction of movement, valid if error == 0
         * @param altitude WGS84 altitude in meters, 1 if unknown, valid if error == 0
         * @param speed in meters per second, valid if error == 0
         * @param horizontalAccuracy The accuracy of latitude and longitude in meters, 1 if unknown, valid if error == 0
         * @param verticalAccuracy The accuracy of altitude and speed in meters, 1 if unknown, valid if error == 0
         * @param time Time when the position was obtained, given in the number of seconds since UTC (Coordinated Universal time) 00:00:00 January 1, 1970
         * A value of 0 indicates that the time is unknown, valid if error == 0
         * @param positionType @see PositionType, valid id error == 0
         * @note The last known position can be modified by background tasks like the route guidance. Nonetheless, the time stamp returned will provide info to the client when the position was obtained.
         * @see PositionType
         */
        public void GetLastKnownPosition(out Int32 error,
                                         out Double latitude,
                                         out Double longitude,
                                         out Double course,
                                         out Double altitude,
                                         out Double speed,
                                         out Double horizontalAccuracy,
                                         out Double verticalAccuracy,
                                         out UInt32 time,
                                         out Int32 positionType)
        {
            // The outputs are filled even for an unknown position, so callers must check error
            // first.
            GeoCoordinate geoPosition = geoCoordinateWatcher.Position.Location;
            DateTime timeUTC = geoCoordinateWatcher.Position.Timestamp.UtcDateTime;
            DateTime origin = new DateTime(1970, 1, 1);
            // Same epoch conversion as PositionChanged, with the same rounding and overflow rules;
            // an unknown position, whose timestamp is the minimum date, gives 0.
            time = geoPosition.IsUnknown ? 0 : Convert.ToUInt32(Math.Abs((timeUTC - origin).TotalSeconds));
 
            latitude = geoPosition.Latitude;
            longitude = geoPosition.Longitude;
            course = geoPosition.Course;
            altitude = geoPosition.Altitude;
            speed = geoPosition.Speed;
            horizontalAccuracy = geoPosition.HorizontalAccuracy;
            verticalAccuracy = geoPosition.VerticalAccuracy;
            positionType = 0;

            // error is -1 for an unknown location and 0 otherwise. positionType is always 0 here.
            if (geoPosition.IsUnknown)
            {
                error = -1;
                return;
            }

            error = 0;
        }

        /**
         * Enables/disables the compass
         * @param enabled 0=disabled, !=0 enabled
         */
        public void SetCompassEnabled(Int32 enabled)
        {
            if (enabled != 0)
                compass.Start();
            else
                compass.Stop();
            compassEnabled = enabled != 0;
        }

        /**
         * Returns enabled state of the compass
         * @param enabled 0=disabled, !=0 enabled
         */
        public void IsCompassEnabled(out Int32 enabled)
        {
            enabled = compassEnabled ? 1 : 0;
        }

        /**
         * Returns the compass calibration state, 0 when no calibration is needed, 1 once the
         * compass has asked to be calibrated
         */
        public void GetCompassCalibrationState(out Int32 calibrationState)
        {
            calibrationState = compassCalibrationState;
        }

        /**
         * Returns the compass heading in degrees
         * @param errorCode 0 if the heading is known; -1, as for an unknown last position, before
         * the compass's first reading
         */
        public void GetCompassHeading(out Int32 errorCode, out Int32 heading)
        {
            errorCode = compass.IsDataValid ? 0 : -1;
            heading = compass.IsDataValid ? (Int32)Math.Round(compass.CurrentValue.TrueHeading) % 360 : 0;
        }

        void CompassChanged(object sender, SensorReadingEventArgs<CompassReading> e)
        {
            comSensors.UpdateCompassHeading((Int32)Math.Round(e.SensorReading.TrueHeading) % 360);
        }

        void CompassCalibrate(object sender, CalibrationEventArgs e)
        {
            compassCalibrationState = 1;
            comSensors.UpdateCompassCalibrationState(compassCalibrationState);
        }

        /// <summary>
        /// The member order sets the ints sent to the engine, so inserting a member shifts every
        /// later value.
        /// </summary>
        public enum PositioningStatus
        {
            EPositioningInactive, /// No position
            EPositioningInitializing, /// Initializing, no position yet
            EPositioningActive, /// Position is available
            EPositioningDisabled, // device disabled or method turned off
            EPositioningFailure /// Failure state (Positioning Method)
        };
        private IComSensors comSensors;
        private IGeoPositionWatcher<GeoCoordinate> geoCoordinateWatcher;
        private Boolean geoCoordinateWatcherStarted;
        private Boolean compassEnabled;
        private Int32 compassCalibrationState;
        private Compass compass;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
