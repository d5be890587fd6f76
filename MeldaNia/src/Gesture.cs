using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MeldaNia;
using MeldaNia.COM;
using Microsoft.Xna.Framework.Input.Touch;

namespace MeldaNia
{
    /// <summary>Gesture control</summary>
    public class Gesture : IGestureObserver
    {
        /// <summary>Reference to the map control.</summary>
        private MapControl mapControl;
        /// <summary>Reference to platform implementation.</summary>
        private IGesture gesture;

        /// <summary>Constructor.</summary>
        /// <param name="mapControl">Respective map control.</param>
        /// <param name="gesture">Platform gesture implementation.</param>
        public Gesture(MapControl mapControl, IGesture gesture)
        {
            this.mapControl = mapControl;
            this.gesture = gesture;

            // Register gesture listener
            this.gesture.SetObserver(this);

            // Touch.FrameReported is static, so it is hooked only while the map is loaded;
            // otherwise touches elsewhere would be forwarded and the static event would keep this
            // object alive.
            mapControl.Loaded += new RoutedEventHandler(mapControl_Loaded);
            mapControl.Unloaded += new RoutedEventHandler(mapControl_Unloaded);
        }

        private void mapControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in mapControl_Loaded.
            Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
        }

        private void mapControl_Loaded(object sender, RoutedEventArgs e)
        {
            Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
        }

        /// <summary>Notifies the platform implementation about finger touches.</summary>
        /// <param name="sender">Issuer of event.</param>
        /// <param name="e">Event arguments.</param>
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            // Any exception drops the whole frame without notifying the gesture engine.
            try
            {
                // Positions are relative to the map control, and native receives them in those
                // coordinates.
                TouchPointCollection touchPoints = e.GetTouchPoints(mapControl);
                int numPointsInControl = touchPoints.Count;
                // Sized for every reported point; only the first cnt entries get filled, and the
                // rest stay zeroed.
                COM.TouchPoint[] tps = new COM.TouchPoint[numPointsInControl];
                int cnt = 0;
                // FindElementsInHostCoordinates expects root coordinates, so each map-relative
                // position is converted before hit testing.
                GeneralTransform mapControlTransform = mapControl.TransformToVisual(null);

                foreach (System.Windows.Input.TouchPoint tp in touchPoints)
                {
                    // Points outside the control are skipped; right and bottom edges are
                    // exclusive, so width 480 accepts X from 0 up to just below 480.
                    if (tp.Position.X < 0 || tp.Position.Y < 0 || tp.Position.X >= mapControl.ActualWidth || tp.Position.Y >= mapControl.ActualHeight)
                        continue;

                    Point p = mapControlTransform.Transform(tp.Position);
                    IEnumerable<UIElement> visualHits = VisualTreeHelper.FindElementsInHostCoordinates(p, Application.Current.RootVisual);
                    // Assume visualHits is a list with exactly one element
                    foreach (UIElement visualHit in visualHits)
                    {
                        // Elements under the same point inside the map control's own subtree.
                        IEnumerable<UIElement> mapControlHits = VisualTreeHelper.FindElementsInHostCoordinates(p, mapControl);
                        foreach (UIElement mapControlHit in mapControlHits)
                        {
                            if (mapControlHit.Equals(visualHit))
                            {
                                // Positions and touch sizes are truncated to whole pixels.
                                tps[cnt].id = tp.TouchDevice.Id;
                                tps[cnt].action = (int)tp.Action;
                                tps[cnt].posX = (int)tp.Position.X;
                                tps[cnt].posY = (int)tp.Position.Y;
                                tps[cnt].touchRectWidth = (int)tp.Size.Width;
                                tps[cnt].touchRectHeight = (int)tp.Size.Height;
                                ++cnt;
                                break;
                            }
                        }
                        // Only the topmost hit is examined, so a point is forwarded only if that
                        // element belongs to the map control; touches on overlays above the map
                        // are not passed on.
                        break;
                    }
                }

                // Sent even when cnt is 0, so the engine also gets frames with no touches on the
                // map.
                gesture.SetTouchPoints(tps, cnt);
            }
            catch
            {
            }
        }

        /// <summary>Sets gesture configuration</summary>
        /// <param name="gesture">One of <see cref="MapGesture"/> entries.</param>
        /// <param name="behavior">One or an OR-ed combination of <see cref="MapGestureBehavior"/> entries.</param>
        internal void ConfigureGesture(MapGesture gesture, MapGestureBehavior behavior)
        {
            // Both enums go to native as ints; behavior may be several flags OR-ed together.
            this.gesture.ConfigureGesture((int)gesture, (int)behavior);
        }

        /// <summary>Queries the gesture configuration.</summary>
        /// <param name="gesture">One of <see cref="MapGesture"/> entries.</param>
        /// <returns>One or an OR-ed combination of <see cref="MapGestureBehavior"/> entries.</returns>
        internal MapGestureBehavior GestureConfigured(MapGesture gesture)
        {
            return (MapGestureBehavior)this.gesture.GestureConfigured((int)gesture);
        }

        /// <summary>Notifies the map control about a pan gesture.</summary>
        /// <param name="fromX">X coordinate from where the pan sesture starts.</param>
        /// <param name="fromY">Y coordinate from where the pan sesture starts.</param>
        /// <param name="toX">X coordinate where the pan sesture ends.</param>
        /// <param name="toY">Y coordinate where the pan sesture ends.</param>
        public void PanTriggered(int fromX, int fromY, int toX, int toY)
        {
            MapPanEventArgs args = new MapPanEventArgs(new Point(fromX, fromY), new Point(toX, toY));
            mapControl.NotifyOnPanTriggered(args);
        }

        /// <summary>Notifies the map control about a pinch gesture.</summary>
        /// <param name="centerX">X coordinate in the center of the pinch action.</param>
        /// <param name="centerY">Y coordinate in the center of the pinch action.</param>
        /// <param name="startLength">Distance between the fingers at the start.</param>
        /// <param name="currentLength">Distance between the fingers at the current position.</param>
        public void PinchTriggered(int centerX, int centerY, int startLength, int currentLength)
        {
            // StartLength 100 with CurrentLength 150 means the fingers are now 1.5 times as far
            // apart as at the start.
            MapPinchEventArgs args = new MapPinchEventArgs(new Point(centerX, centerY), startLength, currentLength);
            mapControl.NotifyOnPinchTriggered(args);
        }

        /// <summary>Notifies the map control about the end of a gesture.</summary>
        public void GestureEnded()
        {
            mapControl.NotifyOnGestureEnded(new EventArgs());
        }
    }

    /// <summary>Event argument type for pan gestures</summary>
    public class MapPanEventArgs : EventArgs
    {
        /// <summary>Start position</summary>
        Point from;
        /// <summary>End position</summary>
        Point to;

        /// <summary>Constructor</summary>
        /// <param name="from">Start position (map control)</param>
        /// <param name="to">End position (map control)</param>
        public MapPanEventArgs(Point from, Point to)
        {
            this.from = from;
            this.to = to;
        }

        /// <summary>Start position (map control)</summary>
        public Point From
        {
            get
            {
                return from;
            }
        }

        /// <summary>End position (map control)</summary>
        public Point To
        {
            get
            {
                return to;
            }
        }

    }

    /// <summary>Event argument type for pinch gestures</summary>
    public class MapPinchEventArgs : EventArgs
    {
        /// <summary>Center of pinch action (map control)</summary>
        Point startCenter;
        /// <summary>Distance between the fingers till now (map control)</summary>
        int startLength;
        /// <summary>Current distance between the fingers (map control)</summary>
        int currentLength;

        /// <summary>Constructor</summary>
        /// <param name="startCenter">Center of pinch action (map control)</param>
        /// <param name="startLength">Distance between the fingers till now (map control)</param>
        /// <param name="currentLength">Current distance between the fingers (map control)</param>
        public MapPinchEventArgs(Point startCenter, int startLength, int currentLength)
        {
            this.startCenter = startCenter;
            this.startLength = startLength;
            this.currentLength = currentLength;
        }

        /// <summary>Center of pinch action (map control)</summary>
        public Point StartCenter
        {
            get
            {
                return startCenter;
            }
        }

        /// <summary>Distance between the fingers till now (map control)</summary>
        public int StartLength
        {
            get
            {
                return startLength;
            }
        }

        /// <summary>Current distance between the fingers (map control)</summary>
        public int CurrentLength
        {
            get
            {
                return currentLength;
            }
        }
    }
}
