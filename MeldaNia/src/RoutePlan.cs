/*
 * Wraps a COM route plan as an indexed list of geographic stopovers sent as latitude and longitude
 * pairs. Each member forwards to the COM object only when it exists. In the design tool none is
 * created, so adds and removes do nothing, the count reads 0 and every stopover reads as (0, 0).
 * Router reaches the COM object through ComRoutePlan.
 */
using System.Device.Location;
using MeldaNia.COM;
using System.ComponentModel;

namespace MeldaNia
{
    public class RoutePlan
    {
        private IRoutePlan comPlan;

        public RoutePlan()
        {
            if (!DesignerProperties.IsInDesignTool)
            {
                this.comPlan = (IRoutePlan)COMFactory.CreateInstance(COMFactory.ComClassIds.RoutePlan);
            }
        }

        /// <summary>
        /// The setter calls InsertStopover, so plan[1] = p adds p at position 1 instead of
        /// overwriting the stopover there.
        /// </summary>
        public GeoCoordinate this[uint index]
        {
            get { return GetStopoverAt(index); }
            set { InsertStopover(value, index); }
        }

        public void AddStopover(GeoCoordinate stopover)
        {
            // A null stopover is ignored without error; the same holds in InsertStopover.
            if ( this.comPlan != null && stopover != null )
            {
                this.comPlan.AddStopover(stopover.Latitude, stopover.Longitude);
            }

        }

        public void InsertStopover(GeoCoordinate stopover, uint index)
        {
            if ( this.comPlan != null && stopover != null )
            {
                this.comPlan.InsertStopover(stopover.Latitude, stopover.Longitude, index);
            }

        }

        public void RemoveStopover(uint index)
        {
            if (this.comPlan != null )
            {
                this.comPlan.RemoveStopover(index);
            }

        }

        public void RemoveAllStopovers()
        {
            if (this.comPlan != null)
            {
                this.comPlan.RemoveAllStopovers();
            }

        }

        public GeoCoordinate GetStopoverAt(uint index)
        {
            double latitude = 0.0;
            double longitude = 0.0;
            if (this.comPlan != null)
            {
                this.comPlan.GetStopoverAt(index, out latitude, out longitude);
            }
            // Returns (0, 0) when no COM plan exists. Each call builds a new GeoCoordinate.
            return new GeoCoordinate(latitude, longitude);
        }

        public uint StopoversCount
        {
            get 
            {
                uint count = 0;
                if (this.comPlan != null)
                {
                    this.comPlan.StopoversCount(out count);
                }
                // Stays 0 when there is no COM plan.
                return count;
            }
        }

        internal IRoutePlan ComRoutePlan
        {
            get { return this.comPlan; }
        }
    }
}
