/*
 * Calculate takes a route plan together with mode and type enums from RouteOptions, and
 * SetObserver registers an IRouterObserver, whose interface carries progress and completion
 * callbacks.
 */
using System.Runtime.InteropServices;

namespace MeldaNia.COM
{
    //
    // COM interface that provides access to Router.
    //
    [ComImportAttribute()]
    [GuidAttribute("F101D156-287F-4c6f-8DA9-B4011FFE2841")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IRouter
    {
        void SetObserver(IRouterObserver observer);
        void Calculate(IRoutePlan routePlan, RouteOptions.RouteMode routeMode, RouteOptions.RouteType routeType);
        void Cancel();
        void SetForceOnline(bool forceOnline);
        /// <summary>
        /// The flag is set as a bool but read back as a uint.
        /// </summary>
        void GetForceOnline(out uint forceOnline);
    }
}
