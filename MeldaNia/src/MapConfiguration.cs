/*
 * Holds map display settings as WPF dependency properties so they can be bound or set from XAML.
 * Each property registers a change callback that calls an instance handler. The two handlers here
 * push the new value into the bridge field and then raise a matching public event, so subscribers
 * run only after the bridge call has returned. WPF fires these callbacks only when the effective
 * value changes, so assigning the current value, or leaving a property at its registered default,
 * sends nothing to the bridge. Nested enums supply the values for detail level, animation level,
 * scheme and point-of-interest categories.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MeldaNia
{
    public partial class MapConfiguration : DependencyObject
    {
        /* maps dedicated settings that do nto have an equivalent prpoerty in the mapCOMBridge */
        public static readonly DependencyProperty DetailLevelProperty =
            DependencyProperty.Register("DetailLevel", typeof(MapDetailLevel), typeof(MapConfiguration),
            new PropertyMetadata(default(MapDetailLevel), (d, e) => ((MapConfiguration)d).OnDetailLevelChanged(e)));

        /// <summary>
        /// As with DetailLevel, the default is the enum's zero member, here Animation, and no
        /// change callback runs for a registered default.
        /// </summary>
        public static readonly DependencyProperty AnimationLevelProperty =
            DependencyProperty.Register("AnimationLevel", typeof(MapAnimationLevel), typeof(MapConfiguration),
            new PropertyMetadata(default(MapAnimationLevel), (d, e) => ((MapConfiguration)d).OnAnimationLevelChanged(e)));

        /// <summary>
        /// The boolean flags all default to false, so their callbacks first fire when a flag is set
        /// to true; assigning false to a fresh instance changes nothing and runs no callback.
        /// </summary>
        public static readonly DependencyProperty IsPedestrianFeatureVisibleProperty =
            DependencyProperty.Register("IsPedestrianFeatureVisible", typeof(bool), typeof(MapConfiguration),
            new PropertyMetadata(default(bool), (d, e) => ((MapConfiguration)d).OnPedestrianFeatureVisibilityChanged(e)));

        public static readonly DependencyProperty AreCategoriesVisibleProperty =
            DependencyProperty.Register("AreCategoriesVisible", typeof(bool), typeof(MapConfiguration),
            new PropertyMetadata(default(bool), (d, e) => ((MapConfiguration)d).OnCategoriesVisibilityChanged(e)));

        public static readonly DependencyProperty AreTrafficEventsVisibleProperty =
            DependencyProperty.Register("AreTrafficEventsVisible", typeof(bool), typeof(MapConfiguration),
            new PropertyMetadata(default(bool), (d, e) => ((MapConfiguration)d).OnTrafficEventsVisibilityChanged(e)));

        public static readonly DependencyProperty AreSafetySpotsVisibleProperty =
            DependencyProperty.Register("AreSafetySpotsVisible", typeof(bool), typeof(MapConfiguration),
            new PropertyMetadata(default(bool), (d, e) => ((MapConfiguration)d).OnSafetySpotsVisibilityChanged(e)));

        public static readonly DependencyProperty Are3DLandmarksVisibleProperty =
            DependencyProperty.Register("Are3DLandmarksVisible", typeof(bool), typeof(MapConfiguration),
            new PropertyMetadata(default(bool), (d, e) => ((MapConfiguration)d).On3DLandmarksVisibilityChanged(e)));

        /// <summary>
        /// Unlike the other properties, Scheme has a non-zero default, NormalDay (8). Setting it to
        /// CarNavigationDay (0) is therefore a real change and fires the callback.
        /// </summary>
        public static readonly DependencyProperty SchemeProperty =
            DependencyProperty.Register("Scheme", typeof(MapScheme), typeof(MapConfiguration),
            new PropertyMetadata(MapScheme.NormalDay, (d, e) => ((MapConfiguration)d).OnSchemeChanged(e)));





        /// <summary>
        /// Level of detail for map graphics
        /// </summary>
        public MapDetailLevel DetailLevel
        {
            // Bindings, styles and XAML call SetValue directly and bypass this wrapper, so logic
            // tied to a change belongs in the registered callback, not in these accessors.
            get { return (MapDetailLevel)GetValue(DetailLevelProperty); }
            set { SetValue(DetailLevelProperty, value); }
        }

        /// <summary>
        /// Level of eye candy specific to maps
        /// </summary>
        public MapAnimationLevel AnimationLevel
        {
            get { return (MapAnimationLevel)GetValue(AnimationLevelProperty); }
            set { SetValue(AnimationLevelProperty, value); }
        }

        public bool IsPedestrianFeatureVisible
        {
            // GetValue returns object; this unboxing cast cannot fail, because the registration
            // declares typeof(bool) and SetValue rejects values of any other type.
            get { return ((bool)GetValue(IsPedestrianFeatureVisibleProperty)); }
            set { SetValue(IsPedestrianFeatureVisibleProperty, value); }
        }

        public bool AreCategoriesVisible
        {
            get { return ((bool)GetValue(AreCategoriesVisibleProperty)); }
            set { SetValue(AreCategoriesVisibleProperty, value); }
        }

        public bool AreTrafficEventsVisible
        {
            get { return ((bool)GetValue(AreTrafficEventsVisibleProperty)); }
            set { SetValue(AreTrafficEventsVisibleProperty, value); }
        }

        public bool AreSafetySpotsVisible
        {
            get { return ((bool)GetValue(AreSafetySpotsVisibleProperty)); }
            set { SetValue(AreSafetySpotsVisibleProperty, value); }
        }

        public bool Are3DLandmarksVisible
        {
            get { return ((bool)GetValue(Are3DLandmarksVisibleProperty)); }
            set { SetValue(Are3DLandmarksVisibleProperty, value); }
        }

        public MapScheme Scheme
        {
            get { return ((MapScheme)GetValue(SchemeProperty)); }
            set { SetValue(SchemeProperty, value); }
        }



        /// <summary>
        /// Maximum is member 0, so it is the default DetailLevel.
        /// </summary>
        public enum MapDetailLevel { Maximum, Medium, Minimum }
        public enum MapAnimationLevel { Animation, LinearMove, NoAnimation }
        /// <summary>
        /// Values are explicit and not contiguous: after Beach (50) the next is BusStation (57),
        /// then Education (106). A loop that casts consecutive integers across the range therefore
        /// yields many unnamed values.
        /// </summary>
        public enum PoiCategory
        {
            AirlineAccess = 0,
            AmusementPark = 1,
            CarDealer = 2,
            Casino = 3,
            Cinema = 4,
            Company = 5,
            ConcertHall = 6,
            Congress = 7,
            Courthouse = 8,
            CulturalCentre = 9,
            ExhibitionCentre = 10,
            GolfCourse = 11,
            GovernmentOffice = 12,
            HolidayPark = 13,
            Museum = 14,
            Opera = 15,
            ParkingGarage = 16,
            PetrolStation = 17,
            PlaceOfWorship = 18,
            PostOffice = 19,
            RentACarFacility = 20,
            RestArea = 21,
            Restaurant = 22,
            Shop = 23,
            ShoppingCentre = 24,
            Stadium = 25,
            Theatre = 26,
            TouristAttraction = 27,
            TouristInformationCentre = 28,
            University = 29,
            Zoo = 30,
            Library = 31,
            Camping = 32,
            BarDisco = 33,
            Embassy = 34,
            FerryTerminal = 35,
            FrontierCrossing = 36,
            Hospital = 37,
            Hotel = 38,
            ParkingArea = 39,
            Police = 40,
            RailwayStation = 41,
            MetroStation = 42,
            Airport = 43,
            MountainPass = 44,
            MountainPeak = 45,
            Carrepair = 46,
            CashDispenser = 47,
            ParkRecreation = 48,
            Pharmacy = 49,
            Beach = 50,
            BusStation = 57,
            Education = 106,
            ResidentialArea = 117,
            NightClub = 203,
            PublicToilet = 204,
            Laundry = 207,
            TaxiStand = 216,
            RailwayAccess = 217,
            BarsCafes = 218,
            Parking = 219,
            SportOutdoor = 220,
            MetroAccess = 221,
            AutMetroAccess = 222,
            AutMetroStop = 223,
            BelMetroAccess = 224,
            BelMetroStop = 225,
            CzeMetroAccess = 226,
            CzeMetroStop = 227,
            DenMetroAccess = 228,
            DenMetroStop = 229,
            FinMetroAccess = 230,
            FinMetroStop = 231,
            FraMetroAccess = 232,
            FraMetroStop = 233,
            FraRerAccess = 234,
            FraRerStop = 235,
            DeuMetroAccess = 236,
            DeuMetroStop = 237,
            DeuSbahnAccess = 238,
            DeuSbahnStop = 239,
            ItaMetroAccess = 240,
            ItaMetroStop = 241,
            NorMetroAccess = 242,
            NorMetroStop = 243,
            PrtMetroAccess = 244,
            PrtMetroStop = 245,
            EspBarcelonaMetroAccess = 246,
            EspBarcelonaMetroStop = 247,
            EspCercaniasMetroAccess = 248,
            EspCercaniasMetroStop = 249,
            EspMadridMetroAccess = 250,
            EspMadridMetroStop = 251,
            SweMetroAccess = 252,
            SweMetroStop = 253,
            GbrGlasgowMetroAccess = 254,
            GbrGlasgowMetroStop = 255,
            GbrLondonMetroAccess = 256,
            GbrLondonMetroStop = 257,
            /// <summary>
            /// Members are not powers of two, so combining them with | does not form a set; All is
            /// a separate value of its own, not the OR of the others.
            /// </summary>
            All = 65535,
        }
        /// <summary>
        /// Members run from 0 to 23 without gaps, so any int in that range casts to a named member.
        /// </summary>
        public enum MapScheme
        {
            CarNavigationDay = 0,
            CarNavigationDayGrey = 1,
            CarNavigationNight = 2,
            CarNavigationNightGrey = 3,
            HybridDay = 4,
            HybridDayTransit = 5,
            HybridNight = 6,
            MapMatching = 7,
            NormalDay = 8,
            NormalDayGrey = 9,
            NormalDayTransit = 10,
            NormalNight = 11,
            NormalNightGrey = 12,
            NormalNightTransit = 13,
            PedestrianDay = 14,
            PedestrianNight = 15,
            PedestrianNavigationDay = 16,
            PedestrianNavigationNight = 17,
            SatelliteDay = 18,
            SatelliteNight = 19,
            TerrainBMP = 20,
            TerrainDay = 21,
            TerrainNight = 22,
            TerrainPureBMP = 23
        };


        /// <summary>
        /// Each event is raised from its property's change handler and passes the WPF change args,
        /// which carry both OldValue and NewValue. The events are virtual, so a derived class can
        /// override their accessors.
        /// </summary>
        public virtual event DependencyPropertyChangedEventHandler DetailLevelChanged;
        public virtual event DependencyPropertyChangedEventHandler AnimationLevelChanged;
        public virtual event DependencyPropertyChangedEventHandler PedestrianFeatureVisibilityChanged;
        public virtual event DependencyPropertyChangedEventHandler CategoriesVisibilityChanged;
        public virtual event DependencyPropertyChangedEventHandler TrafficEventsVisibilityChanged;
        public virtual event DependencyPropertyChangedEventHandler SafetySpotsVisibilityChanged;
        public virtual event DependencyPropertyChangedEventHandler ThreeDLandmarksVisibilityChanged;
        public virtual event DependencyPropertyChangedEventHandler SchemeChanged;

        /// <summary>
        /// Both handlers call through this field. It has to reference a bridge before the first
        /// property change, or the handler throws NullReferenceException before its event is
        /// raised.
        /// </summary>
        private MapCOMBridgeWrapper mapCOMBridge;

        /// <summary>
        /// Runs from the DetailLevel metadata callback after WPF has stored the new value, so a
        /// subscriber that reads DetailLevel already gets e.NewValue.
        /// </summary>
        private void OnDetailLevelChanged(DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is passed as an untyped object. The bridge is called before the event, so
            // if this call throws, DetailLevelChanged is not raised.
            mapCOMBridge.SetDetailLevel(e.NewValue);
            // The null-conditional Invoke does nothing when there are no subscribers. It reads the
            // delegate only once, so a handler removed on another thread cannot cause a call
            // through null.
            DetailLevelChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Same order as OnDetailLevelChanged: bridge first, then the event. For example, a change
        /// from Animation to NoAnimation sends NoAnimation to the bridge, and subscribers then see
        /// OldValue Animation and NewValue NoAnimation.
        /// </summary>
        private void OnAnimationLevelChanged(DependencyPropertyChangedEventArgs e)
        {
            mapCOMBridge.SetAnimationLevel(e.NewValue);
            AnimationLevelChanged?.Invoke(this, e);
        }
    }
}
