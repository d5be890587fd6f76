using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Device.Location;
using MeldaNia.COM;
using Microsoft.Phone.InteropServices;
using GCHandleType = System.Runtime.InteropServices.GCHandleType;
using GCHandle = System.Runtime.InteropServices.GCHandle;

namespace MeldaNia
{
    /// <summary>
    /// Thin wrapper in which every property reads or writes the wrapped engine object. Nothing is
    /// cached, so two wrappers of one object see the same state.
    /// </summary>
    public abstract class MapObject
    {
        /// <summary>
        /// Values are cast from the engine's raw type number by position, so POINT is 0, ICON is 1
        /// and ROUTE is 4. Inserting or reordering members changes every mapping.
        /// </summary>
        public enum MapObjectType
        {
            POINT,
            ICON,
            POLYGON,
            POLYLINE,
            ROUTE,
            SAFETY_SPOT,
            TRAFFIC_EVENT,
            TRANSIT_ACCESS,
            TRANSIT_STOP,
            TRANSIT_LINE,
            TRANSIT_LINE_SEGMENT,
            OBJECT_GROUP,
            LAYER
        }

        public uint Id
        {
            get { return theMapObject.getId(); }
        }

        public MapObjectType Type
        {
            get { return (MapObjectType)theMapObject.getType(); }
        }

        public uint ZIndex
        {
            get { return theMapObject.getZIndex(); }
            set { theMapObject.setZIndex(value); }
        }

        public bool Visible
        {
            // Any non-zero engine value reads as visible, and writes send only 0 or 1.
            get { return (theMapObject.isVisible() != 0); }
            set { theMapObject.setVisible(value ? 1 : 0); }
        }

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="comMapObject">The COM map object to wrap.</param>
        protected MapObject(IMapObject comMapObject)
        {
            m_comMapObject = comMapObject;
        }

        private IMapObject m_comMapObject;      // The COM map Object

        internal IMapObject theMapObject
        {
            get { return m_comMapObject; }
        }
    }

    public class MapIcon : MapObject
    {
        internal MapIcon(IMapIcon icon)
            : base(icon)
        {
        }

        public MapIcon()
            : base(RuntimeSingleton.GetInstance().MapObjectFactory.createMapIcon())
        {
        }

        public MapIcon(UInt32 category)
            : base(RuntimeSingleton.GetInstance().MapObjectFactory.createMapIcon())
        {
            theMapIcon.setCategory(category);
        }

        public MapIcon(Stream inputStream)
            : base(RuntimeSingleton.GetInstance().MapObjectFactory.createMapIcon())
        {
            setData(inputStream);
        }


        // Construct with a UTF encoded string rather than a stream
        public MapIcon(string svgString)
            : base(RuntimeSingleton.GetInstance().MapObjectFactory.createMapIcon())
        {
            // Goes through the svg setter right away, and the string itself is not kept.
            svg = svgString;
        }

        /// <summary>
        /// Sets the icon image and type information from an SVG icon.
        /// </summary>
        /// <param name="inputStream">SVG content stream.</param>
        /// <returns>Nothing</returns>
        public void setData(Stream inputStream)
        {
            // Requires a stream that reports Length. The stream is copied into a buffer of the
            // whole length, however few bytes each read gives.
            Int64 sz = inputStream.Length;
            byte[] buffer = new byte[sz];
            inputStream.CopyTo(new MemoryStream(buffer));

            // Pinned so the collector cannot move the buffer while the engine reads from its
            // address. After Free the address is no longer valid, so it is usable only during
            // setData.
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            IntPtr address = pinned.AddrOfPinnedObject();
            theMapIcon.setData(address, (UInt32)sz);
            pinned.Free();
        }

        /// <summary>
        /// Sets the icon image and type information from a UTF encoded string.
        /// </summary>
        public string svg
        {
            set
            {
                UTF8Encoding c_utf = new UTF8Encoding();
                // The byte count is sent, not the string length. For example, "é" is one char but
                // two UTF-8 bytes. A null value throws ArgumentNullException here.
                byte[] buffer = c_utf.GetBytes(value);

                GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                IntPtr address = pinned.AddrOfPinnedObject();
                theMapIcon.setData(address, (UInt32)buffer.Length);
                pinned.Free();
            }
        }
        /// <summary>
        /// Gets/sets the icon location.
        /// </summary>
        public GeoCoordinate Location
        {
            get
            {
                double latitude, longitude;
                theMapIcon.getLocation(out latitude, out longitude);
                return new GeoCoordinate(latitude, longitude);
            }
            set { theMapIcon.setLocation(value.Latitude, value.Longitude); }
        }

        /// <summary>
        /// Sets the anchor point.
        /// </summary>
        public Point AnchorPoint
        {
            // Fractional coordinates are truncated, so (10.7, 3.2) becomes (10, 3).
            set { theMapIcon.setAnchorPoint((Int32)value.X, (Int32)value.Y); }
        }

        /// <summary>
        /// Sets the icon size for scaled vector icons.
        /// </summary>
        public Size iconSize
        {
            // Fractional sizes are truncated, so a width of 24.9 becomes 24.
            set { theMapIcon.setSize((UInt32)value.Width, (UInt32)value.Height); }
        }

        /// <summary>
        /// Convenience accessor that returns the IntPtr inside as a IMapIcon object.
        /// </summary>
        private IMapIcon theMapIcon
        {
            // Every constructor passes an IMapIcon to the base, so this cast holds for all
            // instances.
            get { return (IMapIcon)(this.theMapObject); }
        }
    }
}
