/*
 * Connects a MapControl's dependency properties to a native map engine reached through
 * MapCOMBridgeWrapper, in both directions. Client changes reach OnDependencyPropertyChanged, which
 * guards the property, stores its event args and forwards the new value through one Adjust method
 * per property. Engine changes come back through CenterChanged, ZoomScaleChanged and the other
 * change methods, which write the property under InternalUpdate so the callback only records the
 * args before the control is notified. Drawing uses a WriteableBitmap sized to the control and
 * shared with the bridge, and MapInvalidated restarts a DispatcherTimer whose tick renders into
 * it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MeldaNia.COM;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Phone.Controls.Maps;
using System.Windows.Threading;

namespace MeldaNia
{
    internal class MapControlImpl
    {
        /// <summary>
        /// Each member's integer value indexes dependencyPropertyUpdate and
        /// dependencyPropertyChangedEventArgs, so members must stay numbered from 0 in declaration
        /// order. The arrays are sized from this enum's fields, so a new member gets a slot with no
        /// other change.
        /// </summary>
        public enum DependencyPropertyCallback
        {
            CenterChanged,
            HeadingChanged,
            HorizonHeightChanged,
            MaxZoomScaleChanged,
            PitchChanged,
            ZoomScaleChanged,
            LandmarksVisibilityChanged,
            ConfigurationSchemeChanged
        };

        /// <summary>
        /// Guard state kept per property. ClientRequest is the default value 0, so every slot of a
        /// freshly allocated array starts as a client request.
        /// </summary>
        private enum DependencyPropertyUpdate
        {
            ClientRequest,
            InternalUpdate,
            UndoClientRequest
        };

        private enum MultitouchState
        {
            Idle,
            Running
        }
        /// <summary>
        /// With a zero-tick interval, refreshTimer fires at the dispatcher's next chance after
        /// MapInvalidated. Several invalidations within one dispatcher pass therefore lead to a
        /// single render.
        /// </summary>
        private const int refreshInterval = 0; 
        private long previousRenderTimeStamp = Stopwatch.GetTimestamp();
        
        private Gesture gesture;
        private MapControl mapControl;
        private WriteableBitmap bitmap;
        private MapCOMBridgeWrapper mapCOMBridgeWrapper;

        /// <summary>
        /// Indexed by (int)DependencyPropertyCallback. OnDependencyPropertyChanged reads this guard
        /// state, and both it and the engine-side change methods set it.
        /// </summary>
        private DependencyPropertyUpdate[] dependencyPropertyUpdate;
        /// <summary>
        /// Holds the last args seen for each property. The Adjust methods read NewValue from here,
        /// and the change methods pass the stored args on to the control's Notify calls.
        /// </summary>
        private DependencyPropertyChangedEventArgs[] dependencyPropertyChangedEventArgs;
        private RuntimeSingleton runtime;
        private DispatcherTimer refreshTimer;
        public MapControlImpl(MapControl mapControl)
        {
            runtime = RuntimeSingleton.GetInstance();
            this.mapControl = mapControl;

            //Create the lists for dependency properties

            Type enumType = typeof(DependencyPropertyCallback);
            // GetFields on an enum also returns its instance field value__. With the eight
            // members, each array therefore gets nine slots, one more than the highest index, 7.
            dependencyPropertyUpdate = new DependencyPropertyUpdate[enumType.GetFields().Length];
            dependencyPropertyChangedEventArgs = new DependencyPropertyChangedEventArgs[enumType.GetFields().Length];

            // Initialize the DLL
            mapCOMBridgeWrapper = new MapCOMBridgeWrapper(this);
            // The configuration object wraps the same bridge instance as this class, so both act
            // on one engine.
            mapControl.Configuration = new MapConfiguration(mapCOMBridgeWrapper);

            // Creates the bitmap only if the control already has a nonzero size; otherwise the
            // SizeChanged handler creates it later.
            this.SetupBitmap();
            // Asks the framework to cache the image element as a bitmap for composition.
            this.mapControl.image.CacheMode = new BitmapCache();
            // Need to handle the size changed event to update the ImageSource for the new area
            this.mapControl.SizeChanged += new SizeChangedEventHandler(mapControl_SizeChanged);

            refreshTimer = new DispatcherTimer();
            refreshTimer.Interval = new TimeSpan(refreshInterval);
            refreshTimer.Tick += new EventHandler(refresh_Tick);
            // Initialize the gesture handler
            if (!DesignerProperties.IsInDesignTool )
            {
                // Built only at run time. In the design tool gesture stays null, and GetGesture
                // returns null.
                gesture = new Gesture(mapControl, mapCOMBridgeWrapper.map().GetGesture());
            }

        }

        public COM.IMap map()
        {
            return mapCOMBridgeWrapper.map();
        }

        public Gesture GetGesture()
        {
            return gesture;
        }
        // Resize the bitmap when the map size changes
        public void SetupBitmap()
        {
            // A control that is not yet laid out reports 0 for width or height; then no bitmap is
            // made and any previous bitmap stays in use. Sizes are truncated, so 480.7 by 800
            // gives a 480 by 800 bitmap.
            if (this.mapControl.ActualWidth > 0 && this.mapControl.ActualHeight > 0)
            {
                this.bitmap = new WriteableBitmap((int)mapControl.ActualWidth, (int)mapControl.ActualHeight);

                // The image shows the same bitmap the bridge draws into, so a render becomes
                // visible once refresh_Tick invalidates it.
                this.mapControl.image.Source = this.bitmap;

                this.mapCOMBridgeWrapper.SetBitmap(bitmap);

                // Schedules a render into the new bitmap, which starts blank.
                this.MapInvalidated();
            }
        }

        private void mapControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change, including the first layout, replaces the bitmap with one of the
            // new size.
            SetupBitmap();
        }

        /// <summary>
        /// In ClientRequest state the slot is set to UndoClientRequest, the args are stored and the
        /// matching Adjust method forwards NewValue to the engine. If that method writes the
        /// property back, as AdjustCenter does for an unknown coordinate, the re-entrant call sees
        /// UndoClientRequest and returns at once. Example: a client sets Pitch to 30, AdjustPitch
        /// sends 30 to the bridge, and the finally block returns the slot to ClientRequest.
        /// </summary>
        public void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs eventArgs, DependencyPropertyCallback dependencyPropertyCallback)
        {
            //An attempt to undo the client request from a dependency property is detected, do not loop
            if (dependencyPropertyUpdate[(int)dependencyPropertyCallback] == DependencyPropertyUpdate.UndoClientRequest)
            {
                return;
            }

            //An internal update to dependency property is detected, just store the CLR values
            //(the corresponding code is happening somewhere else)
            if (dependencyPropertyUpdate[(int)dependencyPropertyCallback] == DependencyPropertyUpdate.InternalUpdate)
            {
                // The change methods set InternalUpdate around their property write. Storing the
                // args here is what lets them pass the old and new values to the control's Notify
                // call right after.
                dependencyPropertyChangedEventArgs[(int)dependencyPropertyCallback] = eventArgs;
                return;
            }


            //Gard variable to be used to detect corresponding code for code leading to this point
            dependencyPropertyUpdate[(int)dependencyPropertyCallback] = DependencyPropertyUpdate.UndoClientRequest;
            // Stored before Adjust runs, because each Adjust method reads NewValue from this array
            // rather than from a parameter.
            dependencyPropertyChangedEventArgs[(int)dependencyPropertyCallback] = eventArgs;

            try
            {
                AdjustDependencyProperty(dependencyPropertyCallback);
            }

            catch (Exception)
            {
                throw;
            }
            finally
            {
                //Reset gard variable
                dependencyPropertyUpdate[(int)dependencyPropertyCallback] = DependencyPropertyUpdate.ClientRequest;
            }


        }

        /// <summary>
        /// Maps each callback value to the Adjust method of the same property. A value outside the
        /// eight members matches no case and does nothing.
        /// </summary>
        private void AdjustDependencyProperty(DependencyPropertyCallback dependencyPropertyCallback)
        {
            switch (dependencyPropertyCallback)
            {
                case DependencyPropertyCallback.CenterChanged:
                    {
                        AdjustCenter();
                    }
                    break;
                case DependencyPropertyCallback.HeadingChanged:
                    {
                        AdjustHeading();
                    }
                    break;
                case DependencyPropertyCallback.HorizonHeightChanged:
                    {
                        AdjustHorizonHeight();
                    }
                    break;
                case DependencyPropertyCallback.MaxZoomScaleChanged:
                    {
                        AdjustMaxZoomScale();
                    }
                    break;
                case DependencyPropertyCallback.PitchChanged:
                    {
                        AdjustPitch();
                    }
                    break;
                case DependencyPropertyCallback.ZoomScaleChanged:
                    {
                        AdjustZoomScale();
                    }
                    break;
                case DependencyPropertyCallback.LandmarksVisibilityChanged:
                    {
                        AdjustLandmarksVisibility();
                    }
                    break;
                case DependencyPropertyCallback.ConfigurationSchemeChanged:
                    {
                        AdjustConfigurationScheme();
                    }
                    break;
            } 
        }

        // Called when the Center dependency-property is reset.
        private void AdjustCenter()
        {
            // Make sure GoecoordinateType is ok
            var newGeocoordinate = (System.Device.Location.GeoCoordinate)dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.CenterChanged].NewValue;
            // IsUnknown is true for GeoCoordinate.Unknown, whose latitude and longitude are NaN,
            // and such a coordinate is not sent to the engine. Center is restored to the old
            // value, which the UndoClientRequest guard keeps from reaching the engine. The
            // exception then goes to whoever set Center.
            if (newGeocoordinate.IsUnknown)
            {
                mapControl.Center = (System.Device.Location.GeoCoordinate)dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.CenterChanged].OldValue;
                throw new Exception("GeoCoordinate is unknown");
            }
            mapCOMBridgeWrapper.SetCenter( newGeocoordinate );
        }

        // Called when the Heading dependency-property is reset.
        private void AdjustHeading()
        {
            // Unboxing to int needs the boxed value to be exactly an int; any other type throws
            // InvalidCastException. The same holds for pitch and zoom scale below.
            var heading = (int)dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.HeadingChanged].NewValue;
            mapCOMBridgeWrapper.SetHeading(heading);
        }

        // Called when the HorizonHeight dependency-property is reset.
        private void AdjustHorizonHeight()
        {

        }

        // Called when the MaxZoomScale dependency-property is reset.
        private void AdjustMaxZoomScale()
        {

        }

        // Called when the Pitch dependency-property is reset.
        private void AdjustPitch()
        {
            var pitch = (int)dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.PitchChanged].NewValue;
            mapCOMBridgeWrapper.SetPitch(pitch);
        }

        // Called when the ZoomScale dependency-property is reset.
        private void AdjustZoomScale()
        {
            var zoomScale = (int)dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.ZoomScaleChanged].NewValue;
            mapCOMBridgeWrapper.SetZoomScale(zoomScale);
        }

        // Called when the LandmarksVisibility dependency-property is reset.
        private void AdjustLandmarksVisibility()
        {
            var changesVisible = (bool)dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.LandmarksVisibilityChanged].NewValue;
            // Visibility goes straight to the engine's map interface rather than through a wrapper
            // setter.
            mapCOMBridgeWrapper.map().SetLandmarksVisibility(changesVisible);
        }

        // Called when the ConfigurationScheme dependency-property is reset.
        private void AdjustConfigurationScheme()
        {
            var configurationScheme = (MapConfiguration.MapScheme)dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.ConfigurationSchemeChanged].NewValue;
            // The engine receives the scheme's underlying numeric value as a uint.
            mapCOMBridgeWrapper.map().SetConfigurationScheme((uint)configurationScheme);
        }

        internal int GetMinZoomScale()
        {
            return mapCOMBridgeWrapper.GetMinZoomScale();
        }

        /// <summary>
        /// Stop followed by Start restarts the interval, so calls made before the next tick
        /// collapse into one render.
        /// </summary>
        internal void MapInvalidated()
        {

            refreshTimer.Stop();
            refreshTimer.Start();
        }

        private void refresh_Tick(object sender, EventArgs e)
        {
            // Stopped first so each invalidation produces one tick; a running DispatcherTimer
            // otherwise keeps firing. A null bitmap means the control has not had a nonzero size
            // yet, so nothing is rendered.
            refreshTimer.Stop();
            if (this.bitmap != null)
            {
                //by this render will also trigger any async results if possible             
                mapCOMBridgeWrapper.Render();

                // Refresh the bitmap on the UI-side
                this.bitmap.Invalidate();
            }
        }

        /// <summary>
        /// Handles a zoom change that comes from the engine. The slot is InternalUpdate during the
        /// write, so OnDependencyPropertyChanged only stores the args, then the control is notified
        /// with them. The unchecked cast turns a value above int.MaxValue, such as 3000000000, into
        /// -1294967296. If the value equals the current one, the property system raises no
        /// callback, and the args passed on are those from the previous change, or null if there
        /// was none.
        /// </summary>
        internal void ZoomScaleChanged(uint centimeterPerPixel)
        {
            //Set the private variables for internal use
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.ZoomScaleChanged] = DependencyPropertyUpdate.InternalUpdate;
            mapControl.ZoomScale = (int)centimeterPerPixel;
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.ZoomScaleChanged] = DependencyPropertyUpdate.ClientRequest;

            mapControl.NotifyOnZoomScaleChanged(dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.ZoomScaleChanged]);
        }

        /// <summary>
        /// Follows the ZoomScaleChanged pattern. The Heading write is marked InternalUpdate so it
        /// is not sent back to the engine, and the stored args go to NotifyOnHeadingChanged.
        /// </summary>
        internal void OrientationChanged(int angleDegrees)
        {

            //Set the private variables for internal use
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.HeadingChanged] = DependencyPropertyUpdate.InternalUpdate;
            mapControl.Heading = angleDegrees;
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.HeadingChanged] = DependencyPropertyUpdate.ClientRequest;

            mapControl.NotifyOnHeadingChanged(dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.HeadingChanged]);
        }

        /// <summary>
        /// Follows the same pattern for Pitch, notifying through NotifyOnPitchChanged.
        /// </summary>
        internal void PerspectiveChanged(int angleDegrees)
        {
            //Set the private variables for internal use
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.PitchChanged] = DependencyPropertyUpdate.InternalUpdate;
            mapControl.Pitch = angleDegrees;
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.PitchChanged] = DependencyPropertyUpdate.ClientRequest;
            mapControl.NotifyOnPitchChanged(dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.PitchChanged]);
        }

        /// <summary>
        /// Follows the same pattern; the maximum is written with SetValue on MaxZoomScaleProperty
        /// after an unchecked uint-to-int cast.
        /// </summary>
        internal void MaxZoomScaleChanged(uint newMaxScale)
        {
            //Set the private variables for internal use
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.MaxZoomScaleChanged] = DependencyPropertyUpdate.InternalUpdate;
            mapControl.SetValue(MapControl.MaxZoomScaleProperty, (int)newMaxScale);
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.MaxZoomScaleChanged] = DependencyPropertyUpdate.ClientRequest;

            mapControl.NotifyOnMaxZoomScaleChanged(dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.MaxZoomScaleChanged]);
        }

        /// <summary>
        /// Follows the same pattern for Center. The IsUnknown check in AdjustCenter does not apply
        /// here, because Adjust methods run only for client requests.
        /// </summary>
        internal void CenterChanged(System.Device.Location.GeoCoordinate geoCoordinate)
        {

            //Set the private variables for internal use
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.CenterChanged] = DependencyPropertyUpdate.InternalUpdate;
            mapControl.Center = geoCoordinate;
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.CenterChanged] = DependencyPropertyUpdate.ClientRequest;

            mapControl.NotifyOnCenterChanged(dependencyPropertyChangedEventArgs[(int)DependencyPropertyCallback.CenterChanged]);
        }

        /// <summary>
        /// Only writes the property under InternalUpdate. Unlike the zoom, heading, pitch, maximum
        /// zoom and center changes, no notification follows.
        /// </summary>
        internal void LandmarksVisibilityChanged(bool areVisible)
        {
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.LandmarksVisibilityChanged] = DependencyPropertyUpdate.InternalUpdate;
            mapControl.LandmarksVisibility = areVisible;
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.LandmarksVisibilityChanged] = DependencyPropertyUpdate.ClientRequest;
        }

        /// <summary>
        /// Works like LandmarksVisibilityChanged. The engine's integer is cast to MapScheme without
        /// a range check, so an undeclared value is stored as is.
        /// </summary>
        internal void ConfigurationSchemeChanged(int scheme)
        {
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.ConfigurationSchemeChanged] = DependencyPropertyUpdate.InternalUpdate;
            mapControl.ConfigurationScheme = (MapConfiguration.MapScheme)scheme;
            dependencyPropertyUpdate[(int)DependencyPropertyCallback.ConfigurationSchemeChanged] = DependencyPropertyUpdate.ClientRequest;
        }

        internal void AnimationDone()
        {
            this.mapControl.AnimationDone();
        }

        /// <summary>
        /// The Target properties are set before the bridge call, so they already hold the
        /// destination while the move runs.
        /// </summary>
        internal void MoveTo(System.Device.Location.GeoCoordinate center, int zoomScale, int heading, int pitch, MapControl.Animation animation)
        {
            mapControl.TargetCenter = center;
            mapControl.TargetZoomScale = zoomScale;
            mapControl.TargetHeading = heading;
            mapControl.TargetPitch = pitch;
            mapCOMBridgeWrapper.MoveTo(center, zoomScale, heading, pitch, animation);
        }

        /// <summary>
        /// Unlike the other overload, this one leaves the control's Target properties untouched.
        /// </summary>
        internal void MoveTo(LocationRect locationRect, Rect pixelRect, MapControl.Animation animation)
        {
            mapCOMBridgeWrapper.MoveTo(locationRect, pixelRect, animation);
        }
    }
}
