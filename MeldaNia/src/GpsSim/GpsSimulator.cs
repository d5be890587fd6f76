/*
 * Replays recorded NMEA $GPRMC sentences from an application resource as a position watcher. The
 * nested reader turns one sentence into one timestamped fix per call and wraps to the file start
 * when it runs out. Start raises Initializing and reads two fixes ahead. Each DispatcherTimer tick
 * raises Ready on its first run, raises PositionChanged for the current fix and moves to the next
 * one. It then rearms the timer for the gap between the two recorded timestamps, so playback keeps
 * the recording's timing. Stop halts the timer and raises Disabled.
 */
using System.Device.Location;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using System.IO;


namespace MeldaNia.GpsSim
{
    public class GpsSimulator : IGeoPositionWatcher<GeoCoordinate>
    {
        private class NmeaFileReader
        {
            private StreamReader nmeafileStreamReader;
            /// <summary>
            /// The raw stream is kept beside the reader because rewinding at end of file needs to
            /// seek it.
            /// </summary>
            private Stream nmeafileStream;

            internal NmeaFileReader(string filename)
            {
                nmeafileStream = Application.GetResourceStream(new Uri(filename, UriKind.Relative)).Stream;
                nmeafileStreamReader = new StreamReader(nmeafileStream);
            }

            /// <summary>
            /// Skips lines until one whose first comma field is $GPRMC and returns that fix. If the
            /// file ends first, it rewinds and tries once more with retry set. A second miss throws
            /// IOException, so a file with no $GPRMC line fails instead of recursing forever.
            /// </summary>
            internal GeoPosition<GeoCoordinate> getNextPos(bool retry = false)
            {
                bool foundTimeStamp = false;
                string input = null;
                CultureInfo culture = new CultureInfo("en-US");

                while (foundTimeStamp == false && (input = nmeafileStreamReader.ReadLine()) != null)
                {
                    string[] values = input.Split(',');

                    if (string.Compare(values[0], "$GPRMC", StringComparison.OrdinalIgnoreCase) == 0) 
                    {
                        foundTimeStamp = true;
                        DateTimeFormatInfo dateTimeInfo = new DateTimeFormatInfo();
                        string[] dtsplit = values[1].Split('.');
                        // The date field (index 9) is joined with the whole-second part of the
                        // time field (index 1) and parsed as ddMMyyHHmmss. Any fraction after the
                        // dot is added separately below.
                        DateTime timestamp = DateTime.ParseExact( values[9]+dtsplit[0], "ddMMyyHHmmss", dateTimeInfo);
                        if (dtsplit.Length > 1)
                        {
                            double fseconds = double.Parse("0."+dtsplit[1], culture);
                            timestamp = timestamp.AddSeconds(fseconds);
                        }
                        double latitude = 0;
                        double rawLatitude;
                        if (values[3].Length > 3)
                        {
                            double.TryParse(values[3], NumberStyles.Float, culture, out rawLatitude);
                            // The field is degrees and minutes packed as ddmm.mmmm. For example,
                            // 4807.038 gives floor(48.07038) = 48 degrees and 7.038 minutes left
                            // over, and 7.038/60 adds 0.1173 for 48.1173. Fields of three
                            // characters or fewer leave 0.
                            latitude = (int)Math.Floor(rawLatitude/100);
                            rawLatitude -= latitude * 100;
                            latitude += rawLatitude/60;
                        }
                        // Any hemisphere other than N, including an empty field, negates the
                        // value.
                        if (string.Compare(values[4], "N", StringComparison.OrdinalIgnoreCase) != 0)
                        { // South?
                            latitude -= latitude*2;
                        }
                        double longitude = 0;
                        double rawLongitude;
                        if (values[5].Length > 3)
                        {
                            double.TryParse(values[5], NumberStyles.Float, culture, out rawLongitude);
                            // Same degrees-and-minutes split as latitude, with three degree
                            // digits, e.g. 01131.000 gives 11 + 31/60 = 11.5167.
                            longitude = (int)Math.Floor(rawLongitude/100);
                            rawLongitude -= longitude*100;
                            longitude += rawLongitude/60;
                        }
                        if (string.Compare(values[6], "E", StringComparison.OrdinalIgnoreCase) != 0)
                        { // West
                            longitude -= longitude*2;
                        }
                        double speed = 0;
                        double.TryParse(values[7], NumberStyles.Float, culture, out speed);
                        // 10 knots becomes about 5.14 m/s.
                        speed *= 0.514444; // knots to m/s
                        double course = 0;
                        double.TryParse(values[8], NumberStyles.Float, culture, out course);

                        GeoCoordinate c = new GeoCoordinate(latitude, longitude);
                        c.Speed = speed;
                        c.Course = course;
                        

                        return new GeoPosition<GeoCoordinate>(timestamp, c);
                     }
                }
                if (foundTimeStamp == false && retry == false)
                {
                    // Seeking the stream does not clear text the StreamReader has already
                    // buffered, so DiscardBufferedData is needed or the retry would read stale
                    // data.
                    nmeafileStream.Seek(0, SeekOrigin.Begin);
                    nmeafileStreamReader.DiscardBufferedData();
                    return getNextPos(true);
                }
                throw new IOException("Unknown file format");
            }
        }


        public GeoPosition<GeoCoordinate> Position
        {
            get { return currentPos; }
        }

        public GeoPositionStatus Status
        {
            get { return currentStatus; }
        }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        private DispatcherTimer timer;
        private DateTimeOffset lastUpdate;
        private GeoPositionStatus currentStatus;
        private GeoPosition<GeoCoordinate> currentPos, nextPos;
        private NmeaFileReader fileReader;


        public void Start()
        {
            currentStatus = GeoPositionStatus.Initializing;
            if (StatusChanged != null)
            {
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(currentStatus));
            }

            // Two fixes are read up front so each tick can report one and already know the next
            // timestamp to schedule.
            currentPos = fileReader.getNextPos();
            nextPos = fileReader.getNextPos();
            // A zero interval makes the first tick report the first fix as soon as the dispatcher
            // runs it.
            timer.Interval = TimeSpan.FromMilliseconds(0);
            timer.Start();
        }

        public void Start(bool suppressPermissionPrompt)
        {
            Start();
        }

        public void Stop()
        {
            timer.Stop();
            currentStatus = GeoPositionStatus.Disabled;
            if (StatusChanged != null)
            {
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(currentStatus));
            }
        }

        /// <summary>
        /// Always starts and returns true; the prompt flag and timeout are not used.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            Start();
            return true;

        }

        public GpsSimulator(string filename)
        {
            currentStatus = GeoPositionStatus.Disabled;
            fileReader = new NmeaFileReader(filename);
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timerTick);
        }

        private void timerTick(object sender, EventArgs e)
        {
            // Stopped so the interval can be replaced and the timer rearmed once the following fix
            // is known.
            timer.Stop();

            if (currentStatus == GeoPositionStatus.Initializing)
            {
                currentStatus = GeoPositionStatus.Ready;
                if (StatusChanged != null)
                {
                    StatusChanged(this, new GeoPositionStatusChangedEventArgs(currentStatus));
                }
            }

            lastUpdate = currentPos.Timestamp;

            if (PositionChanged != null)
            {
                PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(currentPos));
            }

            currentPos = nextPos;
            nextPos = fileReader.getNextPos();
            // The wait is the recorded gap. Fixes stamped 12:00:01 and 12:00:03 give 2 s. A
            // negative gap, as when the file wraps back to earlier timestamps, is clamped to zero.
            TimeSpan t = currentPos.Timestamp - lastUpdate;
            if (t < TimeSpan.FromSeconds(0))
            {
                t = TimeSpan.FromSeconds(0);
            }
            timer.Interval = t;
            timer.Start();

        }
    }
}
