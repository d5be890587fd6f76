/*
 * Creates new map objects through COMFactory by class id and wraps existing COM map objects in
 * managed classes.
 */
using MeldaNia;
using MeldaNia.COM;

namespace MeldaNia
{
    public class MapObjectFactory
    {
        static string[] ComGuids = { "638F27A2-9CE1-454f-B663-F061E001E643", "89ED942E-F558-4279-81D2-5B851D0D1584" };

        /// <summary>
        /// The default constructor
        /// </summary>
        public MapObjectFactory()
        {
        }

        // Wrap a MapObject into a managed class, based on type.
        internal MapObject getMapObject(IMapObject mo)
        {
            // The type reported by the object picks the wrapper. Only ICON and ROUTE are handled,
            // so a POLYGON object, for example, yields null.
            switch ((MapObject.MapObjectType)mo.getType())
            {
                case MapObject.MapObjectType.ICON:
                    return new MapIcon((IMapIcon)mo);
                case MapObject.MapObjectType.ROUTE:
                    return new MapRoute((IMapRoute)mo);
                default:
                    return null;
            }
        }

        public IMapIcon createMapIcon()
        {
            return (IMapIcon)COMFactory.CreateInstance(COMFactory.ComClassIds.MapIcon);
        }

        public IMapRoute createMapRoute()
        {
            return (IMapRoute)COMFactory.CreateInstance(COMFactory.ComClassIds.MapRoute);
        }
    }
}
