/*
 * Runs route calculations through a COM router and reports them as RoutingProgressChanged events.
 * The constructor registers this object as the COM router's observer, so RoutingProgress and
 * RoutingDone are callbacks from the engine. Progress events carry InProgress true, no route and
 * ErrorNone. The done event carries InProgress false, progress 100, the engine's code cast to
 * RouterError and the result wrapped in a Route. In the design tool no COM router exists and every
 * call does nothing.
 */
using MeldaNia.COM;
using System.ComponentModel;

namespace MeldaNia
{
    public class Router : IRouterObserver
    {

        /// <summary>
        /// Codes from the engine are cast directly to this enum. A code not listed here still casts
        /// without error and keeps its numeric value.
        /// </summary>
        public enum RouterError 
        {
            ErrorNone = 0,
   
            Unknown = -9995,

            GraphDisconnected = -9000,          
            GraphDisconnectedCheckOptions = -8999,

            NoStartPoint = -8998,

            NoEndPoint = -8997,
            NoEndPointCheckOptions = -8996,

            CannotDoPedestrian = -8995,

            RouteUsesDisabledRoads = -8994,

            RouteCorrupted = -8993,
            RouteNotReady = -8992,

            RouteNotReadyFailedLocally = -8991,
            RoutingCancelled = -8990,

            RouteStartDirectionViolated = -8989
        }

        public delegate void RoutingHandler(object sender, RoutingProgressArgs routingArgs);
        public event RoutingHandler RoutingProgressChanged;

        private IRouter comRouter;

        public Router()
        {

            if (!DesignerProperties.IsInDesignTool)
            {
                comRouter = (IRouter)COMFactory.CreateInstance(COMFactory.ComClassIds.Router);
                // Registered right after creation, so the engine's callbacks reach RoutingProgress
                // and RoutingDone on this object.
                comRouter.SetObserver(this);
            }

        }

        public void Calculate(RoutePlan routePlan, RouteOptions.RouteMode routeMode, RouteOptions.RouteType routeType)
        {
            if (this.comRouter != null && routePlan != null)
            {
                this.comRouter.Calculate(routePlan.ComRoutePlan, routeMode, routeType);
            }

        }

        public void Cancel()
        {
            if (this.comRouter != null)
            {
                this.comRouter.Cancel();
            }

        }

        public bool ForceOnline
        {
            get
            {
                uint forceOnline = 0;
                if (this.comRouter != null )
                {
                    this.comRouter.GetForceOnline(out forceOnline);
                }

                // Any nonzero value reads as true.
                return (forceOnline == 0) ? false : true;
            }

            set
            {
                if (this.comRouter != null)
                {
                    comRouter.SetForceOnline(value);
                }

            }

        }

        public void RoutingDone(int errorCode, IRoute route)
        {
            Debug.Info(Debug.Component.Router, "Router:routing done with error code: " + errorCode);
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot leave a null to invoke.
            RoutingHandler handler = RoutingProgressChanged;
            if (handler != null)
            {
                // A Route is built even when errorCode is not 0.
                handler(this, new RoutingProgressArgs(false,100, (RouterError)errorCode, new Route( route )));
            }
        }

        public void RoutingProgress(int progress)
        {
            Debug.Info(Debug.Component.Router, "Router::routing progress: " + progress);
            RoutingHandler handler = RoutingProgressChanged;
            if (handler != null)
            {
                handler(this, new RoutingProgressArgs(true, progress, RouterError.ErrorNone, null));
            }
        }

    }
}
