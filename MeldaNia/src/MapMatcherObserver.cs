/*
 * Turns map-matched position updates from the sensors layer into bindable managed objects.
 * Creating a MapMatcherObserver registers it with the runtime's Sensors. Each
 * MapMatchedLocationUpdated callback then builds a MapMatchedLocation from the matched values and
 * a GeoCoordinate from the raw input values. Both are stored through property setters that raise
 * PropertyChanged, so bound views refresh on every update.
 */
using System.ComponentModel;
using MeldaNia.COM;
using System.Device.Location;

namespace MeldaNia
{
    /// <summary>
    /// Snapshot of one map-matched position. The constructor reads each value through its
    /// out-parameter getter and keeps it in a settable auto property. Unlike InputLocation,
    /// negative accuracies stay as -1 here instead of becoming NaN.
    /// </summary>
    public class MapMatchedLocation
    {
        /// <summary>
        /// Creates the location from the COM map matched location.
        /// </summary>
        internal MapMatchedLocation(IComMapMatchedLocation comMapMatchedLocation)
        {
            double latitude;

            comMapMatchedLocation.GetLatitude(out latitude);
            Latitude = latitude;

            double longitude;

            comMapMatchedLocation.GetLongitude(out longitude);
            Longitude = longitude;
            
            double course;
            
            comMapMatchedLocation.GetCourse(out course);
            Course = course;

            double speed;

            comMapMatchedLocation.GetSpeed(out speed);
            Speed = speed;

            double verticalAccuracy;
            double horizontalAccuracy;

            comMapMatchedLocation.GetHorizontalAccuracy(out horizontalAccuracy);
            HorizontalAccuracy = horizontalAccuracy;

            comMapMatchedLocation.GetVerticalAccuracy(out verticalAccuracy);
            VerticalAccuracy = verticalAccuracy;

            uint time;

            comMapMatchedLocation.GetTime(out time);
            Time = time;

            int positionType;

            comMapMatchedLocation.GetPositionType(out positionType);
            PositionType = positionType;

            int mapMatchFitness;
            
            comMapMatchedLocation.GetMapMatchFitness(out mapMatchFitness);
            MapMatchFitness = mapMatchFitness;

            int isOnStreet;

            comMapMatchedLocation.IsOnStreet(out isOnStreet);
            // The flag arrives as an int; any nonzero value counts as being on a street.
            IsOnStreet = (isOnStreet != 0);
            
            IComRoadElement roadElement;
            
            comMapMatchedLocation.GetRoadElement(out roadElement);
            // Wraps the road element in the managed RoadElement type so users of this snapshot
            // work with the wrapper, not the COM interface.
            Road = new RoadElement(roadElement);
        }

        /// <summary>
        /// Latitude in degrees
        /// </summary>
        public double Latitude
        {
            get;
            set;
        }

        /// <summary>
        /// Longitude in degrees
        /// </summary>
        public double Longitude
        {
            get;
            set;
        }

        /// <summary>
        /// Course of the vehicle.
        /// </summary>
        public double Course
        {
            get;
            set;
        }

        /// <summary>
        /// Vehicle speed.
        /// </summary>
        public double Speed
        {
            get;
            set;
        }

        /// <summary>
        /// Horizontal accuracy in meters
        /// -1 = not valid
        /// </summary>
        public double HorizontalAccuracy
        {
            get;
            set;
        }

        /// <summary>
        /// Vertical accuracy in meters
        /// -1 = not valid
        /// </summary>
        public double VerticalAccuracy
        {
            get;
            set;
        }

        /// <summary>
        /// Seconds elapsed since 00:00:00 UTC on 1 January 1970 
        /// </summary>
        public uint Time
        {
            get;
            set;
        }

        /// <summary>
        /// Position type.
        /// </summary>
        public int PositionType
        {
            get;
            set;
        }

        /// <summary>
        /// Returns result of map-matching. 
        /// 0 indicated that a match was not found. 
        /// Higher value indicates better fitness. 
        /// </summary>
        public int MapMatchFitness
        {
            get;
            set;
        }

        /// <summary>
        /// Is on streets.
        /// </summary>
        public bool IsOnStreet
        {
            get;
            set;
        }

        /// <summary>
        /// Road element at the map matched position.
        /// </summary>
        public RoadElement Road
        {
            get;
            set;
        }
    }

    public class MapMatcherObserver : IComMapMatcherObserver, INotifyPropertyChanged 
    {
        private MapMatchedLocation location;
        public MapMatchedLocation Location
        {
            get
            {
                return location;
            }
            set
            {
                // Raises the notification on every assignment, even when the same reference is
                // assigned again.
                location = value;
                OnPropertyChanged("Location");
            }
        }

        private GeoCoordinate inputlocation;
        public GeoCoordinate InputLocation
        {
            get
            {
                return inputlocation;
            }
            set
            {
                inputlocation = value;
                OnPropertyChanged("InputLocation");
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public MapMatcherObserver()
        {
            // Registering here means callbacks can start as soon as construction finishes.
            RuntimeSingleton.GetInstance().Sensors.RegisterMapMatcherObserver(this);
        }

        public void MapMatchedLocationUpdated(IComMapMatchedLocation aComLocation)
        {
            // The matched location is published before the input coordinate is built. Handlers of
            // the "Location" change therefore still see the previous InputLocation.
            this.Location = new MapMatchedLocation(aComLocation);
            double latitude;
            aComLocation.GetInputLatitude(out latitude);
            double longitude;
            aComLocation.GetInputLongitude(out longitude);
            double altitude;
            aComLocation.GetInputAltitude(out altitude);
            double course;

            aComLocation.GetInputCourse(out course);

            // GeoCoordinate throws ArgumentOutOfRangeException for a course outside 0 to 360, so
            // an invalid course becomes NaN (unknown), as speed and accuracy do below.
            if (course < 0 || course > 360)
            {
                course = double.NaN;
            }

            double speed;
            aComLocation.GetInputSpeed(out speed);
            // GeoCoordinate rejects a negative speed with ArgumentOutOfRangeException, so a
            // negative value (for example -1) is turned into NaN, which GeoCoordinate treats as
            // unknown.
            if (speed < 0)
            {
                speed = double.NaN;
            }
            double verticalAccuracy;
            double horizontalAccuracy;

            aComLocation.GetInputHorizontalAccuracy(out horizontalAccuracy);
            aComLocation.GetInputVerticalAccuracy(out verticalAccuracy);
            // GeoCoordinate rejects negative accuracies, so -1 from the input becomes NaN. For
            // example, horizontal accuracy -1 with vertical accuracy 5 gives NaN and 5.
            if (horizontalAccuracy < 0)
            {
                horizontalAccuracy = double.NaN;
            }
            if (verticalAccuracy < 0)
            {
                verticalAccuracy = double.NaN;
            }

            uint time;

            aComLocation.GetInputTime(out time);
            int positionType;

            aComLocation.GetInputPositionType(out positionType);

            // GeoCoordinate throws ArgumentOutOfRangeException for latitude outside -90 to 90 or
            // longitude outside -180 to 180. Location has already been replaced by this point, so
            // it is not rolled back.
            InputLocation = new GeoCoordinate(latitude, longitude, altitude, horizontalAccuracy, verticalAccuracy, speed, course);

        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends the property name so bindings re-read only that property; nothing happens when no
        /// handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
