/*
 * Immutable event data for Router.RoutingProgressChanged: whether routing is still running, the
 * progress value, the error code and the resulting route. All four are fixed in the constructor
 * and exposed read-only.
 */
using System;

namespace MeldaNia
{
    public class RoutingProgressArgs : EventArgs
    {
        private int currentProgress;
        private Router.RouterError routingErrorCode;
        private bool inProgress;
        private Route resultRoute;

        public RoutingProgressArgs(bool inProgress,int progressValue, Router.RouterError errorCode, Route route)
        {
            this.routingErrorCode = errorCode;
            this.currentProgress = progressValue;
            this.inProgress = inProgress;
            this.resultRoute = route;
        }
        public bool InProgress
        {
            get { return inProgress; }
        }
        public int ProgressValue
        {
            get { return currentProgress; }
        }

        public Router.RouterError ErrorCode
        {
            get { return routingErrorCode; }
        }

        /// <summary>
        /// Null on progress events raised by Router.
        /// </summary>
        public Route Route
        {
            get { return resultRoute; }
        }
    }
}
