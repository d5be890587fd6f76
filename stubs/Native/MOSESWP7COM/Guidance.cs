// Stand-in for the guidance, voice catalogue, map matching and China security parts of
// MOSESWP7COM.dll (see Engine.cs and Navigation.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using MeldaNia.COM;

namespace MeldaNia
{
    /// <summary>
    /// Guidance along a route: simulated on timer ticks (one simulated second a tick), or
    /// following the positions handed to the engine. It reports each update, the next maneuver
    /// with its voice prompt, the lanes before a turn, speeding and the destination.
    /// </summary>
    internal class EngineGuidance : IGuidance
    {
        /// <summary>
        /// The speed limit on every road, in kilometres an hour.
        /// </summary>
        const int SpeedLimit = 50;
        const int LaneDistance = 200;
        static EngineGuidance active;
        IGuidanceObserver observer;
        IAudioPlayer player;
        EngineRoute route;
        double along, speed;
        int elapsedTime, maneuver, lowOffset, highOffset = 10, highBoundary = 100;
        uint mode, unit, mapUpdateMode, voiceSkin, audioEvents = 0x3F, pollInterval = 1;
        bool lanesShown, speeding, paused;
        double[] position;
        string lastPrompt;
        Func<bool> ticking;

        internal static EngineRoute ActiveRoute
        {
            get { return active == null ? null : active.route; }
        }

        public void setObserver(IGuidanceObserver observer)
        {
            this.observer = observer;
        }

        public void setAudioPlayer(IAudioPlayer player)
        {
            this.player = player;
        }

        void Begin(EngineRoute route, uint mode, double speed)
        {
            stop();
            active = this;
            this.route = route;
            this.mode = mode;
            this.speed = speed;
            along = 0;
            elapsedTime = 0;
            maneuver = 0;
            position = route == null ? null : route.Points[0];
            if (route != null)
            {
                Next();
            }
        }

        public void navigate(IRoute route)
        {
            Begin((EngineRoute)route, (uint)Guidance.Mode.MODE_NAVIGATION, 0);
        }

        public void simulate(IRoute route, uint speed)
        {
            Begin((EngineRoute)route, (uint)Guidance.Mode.MODE_SIMULATION, speed);
            ticking = () =>
            {
                if (!paused)
                {
                    elapsedTime++;
                    Advance(along + this.speed);
                }
                return this.mode == (uint)Guidance.Mode.MODE_SIMULATION;
            };
            EngineRuntime.Every(ticking);
        }

        /// <summary>
        /// Navigates from the last known position (or the map's first stopover) to a destination.
        /// </summary>
        public void navigateTo(double latitude, double longitude, bool carMode)
        {
            double[] from = EngineSensors.Instance.LastPosition ?? new double[] { latitude, longitude };
            navigate(new EngineRoute(new List<double[]> { new[] { from[0], from[1] }, new[] { latitude, longitude } }, carMode ? RouteOptions.RouteMode.MODE_CAR : RouteOptions.RouteMode.MODE_PEDESTRIAN));
        }

        public void startTracking()
        {
            Begin(null, (uint)Guidance.Mode.MODE_TRACKING, 0);
        }

        /// <summary>
        /// A position handed to the engine: followed along the route, or tracked.
        /// </summary>
        internal void Position(double[] fix)
        {
            if (mode == (uint)Guidance.Mode.MODE_TRACKING)
            {
                position = fix;
                speed = fix[4];
                observer.GuidanceUpdated();
            }
            else if (mode == (uint)Guidance.Mode.MODE_NAVIGATION && !paused)
            {
                speed = fix[4];
                elapsedTime++;
                Advance(route.Along(fix));
            }
        }

        internal static void Fix(double[] fix)
        {
            if (active != null)
            {
                active.Position(fix);
            }
        }

        void Advance(double to)
        {
            along = Math.Min(route.Length, Math.Max(along, to));
            int leg;
            position = route.At(along, out leg);
            observer.GuidanceUpdated();
            EngineManeuver next = route.Maneuvers[maneuver];
            double distance = next.getDistanceFromStart() - along;
            bool turn = next.Turn != Maneuver.TurnId.TURN_NO_TURN && next.getAction() == (uint)Maneuver.ActionId.ACTION_STOPOVER;
            if (turn && !lanesShown && distance <= LaneDistance)
            {
                lanesShown = true;
                observer.LaneInfoShow(Lanes(next));
            }
            int kmh = (int)Math.Round(speed * 3.6);
            bool over = kmh > SpeedLimit + (SpeedLimit < highBoundary ? lowOffset : highOffset);
            if (over != speeding)
            {
                speeding = over;
                if (over)
                {
                    observer.SpeedExceededBegin(next.getRoadName(), SpeedLimit);
                }
                else
                {
                    observer.SpeedExceededEnd(next.getRoadName(), SpeedLimit);
                }
            }
            if (distance > 0)
            {
                return;
            }
            if (lanesShown)
            {
                lanesShown = false;
                observer.LaneInfoHide(Lanes(next));
            }
            if (maneuver == route.Maneuvers.Count - 1)
            {
                Prompt(next);
                mode = (uint)Guidance.Mode.MODE_NONE;
                observer.DestinationReached();
                return;
            }
            maneuver++;
            Next();
        }

        /// <summary>
        /// Announces the next maneuver and plays its prompt.
        /// </summary>
        void Next()
        {
            EngineManeuver next = route.Maneuvers[maneuver];
            observer.ManeuverAvailable(next);
            Prompt(next);
        }

        void Prompt(EngineManeuver next)
        {
            lastPrompt = next.Prompt;
            if (player != null && (audioEvents & (uint)Guidance.AudioEvents.AUDIO_MANEUVER) != 0)
            {
                player.PlayFile(lastPrompt);
            }
        }

        /// <summary>
        /// Three lanes: left, straight on and right; the one the turn takes is on the route.
        /// </summary>
        static object[] Lanes(EngineManeuver next)
        {
            bool right = next.Angle < 180;
            return new object[]
            {
                new EngineLaneInfo(LaneInfo.Direction.DIRECTION_LEFT, !right),
                new EngineLaneInfo(LaneInfo.Direction.DIRECTION_STRAIGHT, false),
                new EngineLaneInfo(LaneInfo.Direction.DIRECTION_RIGHT, right)
            };
        }

        public void pause()
        {
            paused = true;
        }

        public void resume()
        {
            paused = false;
        }

        public void stop()
        {
            if (ticking != null)
            {
                EngineRuntime.Cancel(ticking);
                ticking = null;
            }
            mode = (uint)Guidance.Mode.MODE_NONE;
            paused = false;
            lanesShown = false;
            speeding = false;
        }

        public void clear()
        {
            stop();
            route = null;
            position = null;
            if (player != null)
            {
                player.Clear();
            }
        }

        public void repeat()
        {
            if (player != null && lastPrompt != null)
            {
                player.PlayFile(lastPrompt);
            }
        }

        public void setSpeedWarnerOptions(int lowSpeedOffset, int highSpeedOffset, int highSpeedBoundary)
        {
            lowOffset = lowSpeedOffset;
            highOffset = highSpeedOffset;
            highBoundary = highSpeedBoundary;
        }

        public bool getCurrentPoistion(out double latitude, out double longitude, out double altitude, out double course)
        {
            latitude = position == null ? 0 : position[0];
            longitude = position == null ? 0 : position[1];
            altitude = 0;
            course = 0;
            return position != null;
        }

        public uint getGuidanceMode() { return mode; }

        public IManeuver getNextManeuver()
        {
            return route == null ? null : route.Maneuvers[maneuver];
        }

        public int getNextManeuverDistance()
        {
            return route == null ? -1 : (int)(route.Maneuvers[maneuver].getDistanceFromStart() - along);
        }

        public IManeuver getAfterNextManeuver()
        {
            return route == null || maneuver + 1 >= route.Maneuvers.Count ? null : route.Maneuvers[maneuver + 1];
        }

        public int getAfterNextManeuverDistance()
        {
            return route == null || maneuver + 1 >= route.Maneuvers.Count ? -1 : (int)(route.Maneuvers[maneuver + 1].getDistanceFromStart() - along);
        }

        public int getDestinationDistance()
        {
            return route == null ? -1 : (int)Math.Round(route.Length - along);
        }

        public int getElapsedDistance() { return (int)Math.Round(along); }
        public int getElapsedTime() { return elapsedTime; }

        public double getAverageSpeed()
        {
            return elapsedTime == 0 ? 0 : along / elapsedTime;
        }

        public int getTimeToArrival()
        {
            return route == null || speed <= 0 ? -1 : (int)Math.Round((route.Length - along) / speed);
        }

        public string getRoadName()
        {
            return route == null ? "" : route.Maneuvers[maneuver].getRoadName();
        }

        public uint getDistanceUnit() { return unit; }

        public uint setDistanceUnit(uint unit)
        {
            if (unit > (uint)Guidance.UnitSystem.IMPERIAL_US)
            {
                return 1;
            }
            this.unit = unit;
            return 0;
        }

        public uint getMapUpdateMode() { return mapUpdateMode; }
        public void setMapUpdateMode(uint mode) { mapUpdateMode = mode; }
        public uint getVoiceSkinId() { return voiceSkin; }
        public void setVoiceSkinId(uint id) { voiceSkin = id; }
        public uint getAudioOutputEvents() { return audioEvents; }
        public void setAudioOutputEvents(uint events) { audioEvents = events; }
        public uint getPollInterval() { return pollInterval; }

        public void setPollInterval(uint interval)
        {
            pollInterval = Math.Max(1, Math.Min(60, interval));
        }
    }

    /// <summary>
    /// The voice catalogue: fetched on request, each voice then installed (downloaded, then
    /// unpacked) or deleted, with progress reported on timer ticks.
    /// </summary>
    internal class EngineVoiceList : IComVoiceList
    {
        static readonly object[][] Catalogue =
        {
            new object[] { 101, "English (UK), female", 2, "eng", "English", 0, 1, 4.2f, 9.8f, 2 },
            new object[] { 102, "Suomi, male", 1, "fin", "Suomi", 1, 0, 2.1f, 5.0f, 4 },
            new object[] { 103, "Deutsch, female", 3, "ger", "Deutsch", 0, 0, 2.4f, 5.6f, 4 }
        };
        static readonly HashSet<int> installed = new HashSet<int>();
        readonly List<object[]> voices = new List<object[]>();
        IComVoiceListObserver observer;
        int state;
        Func<bool> working;

        public void RegisterObserver(IComVoiceListObserver observer)
        {
            this.observer = observer;
        }

        int Index(int id)
        {
            return voices.FindIndex(v => (int)v[0] == id);
        }

        public void GetVoicesCount(out int count) { count = voices.Count; }
        public void GetVoiceId(int index, out int id) { id = (int)voices[index][0]; }
        public void GetVoiceIndex(int id, out int index) { index = Index(id); }
        public void GetVoiceDescription(int index, out string description) { description = (string)voices[index][1]; }
        public void GetTravelMode(int index, out int mode) { mode = (int)voices[index][2]; }
        public void GetVoiceState(int index, out int state) { state = installed.Contains((int)voices[index][0]) ? 1 : 0; }
        public void GetVoiceMarcCode(int index, out string marcCode) { marcCode = (string)voices[index][3]; }
        public void GetLanguageName(int index, out string language) { language = (string)voices[index][4]; }
        public void GetGender(int index, out int gender) { gender = (int)voices[index][5]; }
        public void IsTTS(int index, out int tts) { tts = (int)voices[index][6]; }
        public void GetDownloadSizeMB(int index, out float size) { size = (float)voices[index][7]; }
        public void GetInstallSizeMB(int index, out float size) { size = (float)voices[index][8]; }

        public void GetFeatures(int id, out int features)
        {
            int index = Index(id);
            features = index < 0 ? 0 : (int)voices[index][9];
        }

        public void FindInstalledVoice(string marcCode, int travelMode, out int id, out int found)
        {
            object[] voice = voices.FirstOrDefault(v => (string)v[3] == marcCode && installed.Contains((int)v[0]) && ((int)v[2] == travelMode || (int)v[2] == 1));
            id = voice == null ? -1 : (int)voice[0];
            found = voice == null ? 0 : 1;
        }

        /// <summary>
        /// Runs steps of 25 percent, reporting each, then finishes; busy is status 1.
        /// </summary>
        void Work(int newState, Action<int> progress, Action finish, out int status)
        {
            if (working != null)
            {
                status = 1;
                return;
            }
            status = 0;
            state = newState;
            int percent = 0;
            working = () =>
            {
                if (percent <= 100)
                {
                    progress(percent);
                    percent += 25;
                    return true;
                }
                working = null;
                state = 0;
                finish();
                return false;
            };
            EngineRuntime.Every(working);
        }

        public void UpdateVoiceList(out int status)
        {
            Work(1, percent => observer.CatalogDownloadProgress(percent), () =>
            {
                voices.Clear();
                voices.AddRange(Catalogue);
                observer.VoiceListUpdated(0);
            }, out status);
        }

        /// <summary>
        /// Downloads, then unpacks a voice of the catalogue; an unknown id is status 2.
        /// </summary>
        public void InstallVoice(int id, out int status)
        {
            if (Index(id) < 0)
            {
                status = 2;
                return;
            }
            bool unpacking = false;
            Work(2, percent =>
            {
                if (!unpacking)
                {
                    observer.VoiceDownloadProgress(percent);
                    if (percent == 100)
                    {
                        unpacking = true;
                        state = 3;
                    }
                }
            }, () =>
            {
                for (int percent = 0; percent <= 100; percent += 50)
                {
                    observer.VoiceUnpackingProgress(percent);
                }
                installed.Add(id);
                observer.VoiceInstallationFinished(0);
            }, out status);
        }

        public void DeleteVoice(int id, out int status)
        {
            status = installed.Remove(id) ? 0 : 2;
            if (status == 0)
            {
                observer.VoiceStatesUpdated();
            }
        }

        /// <summary>
        /// Stops the work under way; an installation ends with the cancel as its error.
        /// </summary>
        public void CancelAllAsyncVoiceRequests()
        {
            if (working != null)
            {
                EngineRuntime.Cancel(working);
                working = null;
                bool installing = state >= 2;
                state = 0;
                if (installing)
                {
                    observer.VoiceInstallationFinished(-1);
                }
                else
                {
                    observer.VoiceListUpdated(-1);
                }
            }
        }

        public void GetEngineState(out int state)
        {
            state = this.state;
        }
    }

    /// <summary>
    /// A position matched onto the route under guidance (or left where it was, off the route).
    /// </summary>
    internal class EngineMapMatchedLocation : IComMapMatchedLocation
    {
        readonly double[] input;
        readonly double[] matched;
        readonly int fitness;
        readonly EngineRoadElement road;
        readonly bool onStreet;

        internal EngineMapMatchedLocation(double[] input)
        {
            this.input = input;
            EngineRoute route = EngineGuidance.ActiveRoute;
            int leg = 0;
            matched = route == null ? input : route.At(route.Along(input), out leg);
            double gap = EngineRoute.Distance(input, matched);
            fitness = route == null ? 0 : (int)Math.Max(0, 100 - gap);
            onStreet = route != null && gap <= 50;
            road = new EngineRoadElement(onStreet ? route.Maneuvers[leg - 1].getNextRoadName() : "");
        }

        public void GetLatitude(out double latitude) { latitude = matched[0]; }
        public void GetLongitude(out double longitude) { longitude = matched[1]; }
        public void GetCourse(out double course) { course = input[2]; }
        public void GetSpeed(out double speed) { speed = input[4]; }
        public void GetHorizontalAccuracy(out double horizontalAccuracy) { horizontalAccuracy = input[5]; }
        public void GetVerticalAccuracy(out double verticalAccuracy) { verticalAccuracy = input[6]; }
        public void GetTime(out uint time) { time = (uint)input[7]; }
        public void GetPositionType(out int type) { type = (int)input[8]; }
        public void GetMapMatchFitness(out int fitness) { fitness = this.fitness; }
        public void IsOnStreet(out int onStreet) { onStreet = this.onStreet ? 1 : 0; }
        public void GetRoadElement(out IComRoadElement roadElement) { roadElement = road; }
        public void GetInputLatitude(out double latitude) { latitude = input[0]; }
        public void GetInputLongitude(out double longitude) { longitude = input[1]; }
        public void GetInputAltitude(out double altitude) { altitude = input[3]; }
        public void GetInputCourse(out double course) { course = input[2]; }
        public void GetInputSpeed(out double speed) { speed = input[4]; }
        public void GetInputHorizontalAccuracy(out double horizontalAccuracy) { horizontalAccuracy = input[5]; }
        public void GetInputVerticalAccuracy(out double verticalAccuracy) { verticalAccuracy = input[6]; }
        public void GetInputTime(out uint time) { time = (uint)input[7]; }
        public void GetInputPositionType(out int type) { type = (int)input[8]; }
    }

    internal class EngineRoadElement : IComRoadElement
    {
        readonly string name;

        internal EngineRoadElement(string name)
        {
            this.name = name;
        }

        public void GetFormOfWay(out int formOfWay) { formOfWay = 0; }
        public void GetAttributes(out int attributes) { attributes = 0; }
        public void IsPlural(out int isPlural) { isPlural = 0; }
        public void GetPluralType(out int pluralType) { pluralType = 0; }
        public void GetRoadName(out string roadName) { roadName = name; }
        public void GetRouteName(out string routeName) { routeName = ""; }
        public void GetSpeedLimit(out int speedLimit) { speedLimit = 50; }
        public void GetAverageSpeed(out int averageSpeed) { averageSpeed = 40; }
        public void GetNumberOfLanes(out int number) { number = 3; }
        public void IsPedestrian(out int isPedestrian) { isPedestrian = 0; }
    }

    /// <summary>
    /// The engine's own entry to the China security module.
    /// </summary>
    internal class EngineChinaSecurityModule : IComChinaSecurityModule
    {
        public void CalcRoute(double latStart, double lonStart, double latEnd, double lonEnd, out string result)
        {
            new COMSecurityModule().CalcRoute(Helper.ApplicationId().ToString(), latStart, lonStart, latEnd, lonEnd, out result);
        }
    }
}
