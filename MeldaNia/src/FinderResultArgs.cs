/*
 * Carries one finder outcome to event handlers: the error code plus the results, with each native
 * result wrapped as a Location.
 */
using System;

namespace MeldaNia
{
    /// <summary>
    /// Finder Result Event Arguments
    /// </summary>
    public class FinderResultArgs : EventArgs
    {
        private Location[] locationsList;
        private Finder.FinderError finderError;

        public FinderResultArgs(Finder.FinderError errorCode, Object[] results)
        {
            // The output array matches the input length, so an empty results array gives an empty
            // list. Every element must implement COM.ILocation, or the cast throws.
            this.locationsList = new Location[results.Length];
            for (int i = 0; i < this.locationsList.Length; ++i)
            {
                locationsList[i] = new Location((COM.ILocation)results[i]);
            }
            this.finderError = errorCode;
        }

        public Location[] LocationsList
        {
            get
            {
                return locationsList;
            }
        }

        public Finder.FinderError ErrorCode
        {
            get
            {
                return finderError;
            }
        }
    }
}
