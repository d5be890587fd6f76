/*
 * Route mode and type codes that Router.Calculate passes unchanged to the COM router.
 */
namespace MeldaNia
{
    public class RouteOptions
    {

        public enum RouteMode
        {
            MODE_CAR = 4,
            MODE_PEDESTRIAN = 5,
            MODE_TRACK = 6
        }

        public enum RouteType
        {
            TYPE_FASTEST = 1,
            TYPE_SHORTEST = 2,
            TYPE_ECONOMIC = 3
        }
    }
}
