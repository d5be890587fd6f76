using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Device;
using System.Device.Location;
using MeldaNia.COM;

namespace MeldaNia
{
    /// <summary>
    /// Wraps the native finder object and forwards its search results to managed subscribers
    /// through ResultAvailableEvent. Every search call returns at once, and results arrive later
    /// through SearchDone.
    /// </summary>
    public class Finder : IFinderObserver
    {
        /// <summary>
        /// Negative values are the codes the native finder passes to SearchDone, which casts the
        /// raw int to this enum. A code not listed here still casts without error, so handlers
        /// should not assume a named value.
        /// </summary>
        public enum FinderError
        {
            None                        = 0,
            BadLocation                 = -7000,
            IndexFailure                = -6999,
            Cancelled                   = -6998,
            NotInitialized              = -9999,
            Unknown                     = -9995
        };

        private FinderHandler finderResultAvailableHandler = null;

        public delegate void FinderHandler(Object sender, FinderResultArgs finderResultArgs);

        private IFinder comFinder = null;

        /// <summary>
        /// The numeric values are passed straight to the native finder as ints, so they must not be
        /// renumbered.
        /// </summary>
        public enum SearchType
        {
            SEARCH_TYPE_ONLINE  = 0,
            SEARCH_TYPE_OFFLINE = 1
        };

        /// <summary>
        /// These values start at 4 because they are sent to the native finder unchanged, so they
        /// must match what it expects.
        /// </summary>
        public enum PlaceSearchType
        {
            PLACE_SEARCH_POI    = 4,
            PLACE_SEARCH_WHERE  = 5
        };


        public Finder()
        {
            // In the designer no native object is created, so comFinder stays null and every
            // public search method silently does nothing.
            if (!DesignerProperties.IsInDesignTool)
            {
                comFinder = (IFinder)COMFactory.CreateInstance(COMFactory.ComClassIds.Finder);
                // The observer is registered right after creation so that SearchDone can be called
                // for any search started afterwards.
                comFinder.SetObserver(this);
            }
        }

        public event FinderHandler ResultAvailableEvent
        {
            add
            {
                // Lock-free add. The combined delegate is only stored if the field still holds the
                // value it was built from. Otherwise the loop retries with the newer value, so
                // concurrent subscribers are not lost.
                FinderHandler handler = finderResultAvailableHandler;
                FinderHandler comparand;
                do
                {
                    comparand = handler;
                    FinderHandler combined = (FinderHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<FinderHandler>(ref finderResultAvailableHandler, combined, comparand);
                } while (handler != comparand);
            }
            remove
            {
                // Same compare-and-swap retry as in add, so a concurrent add or remove cannot
                // overwrite this removal.
                FinderHandler handler = finderResultAvailableHandler;
                FinderHandler comparand;
                do
                {
                    comparand = handler;
                    FinderHandler remaining = (FinderHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<FinderHandler>(ref finderResultAvailableHandler, remaining, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Called by the native finder when a search completes or fails. It runs on whatever thread
        /// the native side uses, so handlers may need to marshal to the UI thread.
        /// </summary>
        public void SearchDone(int errorCode, Object[] results)
        {
            // This assumes results is never null, even for an error or a cancelled search. A null
            // array would throw here before any handler is called.
            Debug.Info(Debug.Component.Finder, "SearchDone: " + results.Length);

            // The field is read once, so an unsubscribe on another thread cannot leave it null at
            // the call.
            FinderHandler handler = finderResultAvailableHandler;
            if (handler != null)
            {
                handler(this, 
                    new FinderResultArgs((FinderError)errorCode, results));
            }
        }

        /// <summary>
        /// Reverse address lookup for given location. Result are all possible
        /// street indices for requested type, where last component will be most specific.
        /// Lat/Lon coordinates will also be part of the result
        /// in order of best match first.
        /// </summary>
        /// <param name="searchType">Search type (online or offline)</param>
        /// <param name="position">Position for reverse geocode</param>
        public void ReverseGeoCode(SearchType searchType, GeoCoordinate position)
        {
            if (comFinder != null)
            {
                // The enum is sent as its underlying int, 0 for online and 1 for offline.
                comFinder.ReverseGeoCode((int)searchType, position.Latitude, position.Longitude);
            }
        }

        /// <summary>
        /// Forward lookup for location by name. Result will typically consist of street
        /// indices and in addition also lat/lon coordinates in order of best match first.
        /// If name is a city the best match will typically be country and city.
        /// If name is a street the best match will typically be country, city and street name.
        /// </summary>
        /// <param name="placeName">Name of places to search for. Can be partial.</param>
        /// <param name="category">Category to filter on (only POIs). Can be partial.</param>
        /// <param name="placeType">Type of placename search to perform.</param>
        /// <param name="geoPosition">Current position.</param>
        /// <param name="radius">Restrict the search to values within radius from current position.</param>
        /// <param name="maxResults">An upper limit on the number of results returned.</param>
        /// <param name="lookahead">Search mode. Normal search (Did you mean) or lookahead which completes names and categories upon typing.</param>
        /// <param name="didYouMeanCount">
        /// Limit the number of spelling suggestions (“Did you mean”) returned. Finder is doing fuzzy search,
        /// and most often it will find the place the user wanted if it is misspelled, and highlight the correct spelling.
        /// </param>
        public void PlaceGeoCode(string placeName, string category, PlaceSearchType placeType, GeoCoordinate geoPosition, 
            uint radius, uint maxResults, bool lookahead, uint didYouMeanCount)
        {
            if (comFinder != null)
            {
                // The native interface takes a flag as an int, so lookahead becomes 1 or 0.
                comFinder.PlaceGeoCode(placeName, category, (int)placeType, geoPosition.Latitude, geoPosition.Longitude,
                    radius, maxResults, lookahead ? 1:0, didYouMeanCount );
            }
        }

        /// <summary>
        /// Forward lookup for location by search string. Result will typically consist of indices and in addition also lat/lon coordinates.
        /// If name is a city the best match will typically be country and city. If name is a street the best match will typically be country,
        /// city and street name.
        /// </summary>
        /// <param name="searchString">Freeform text that combines all address elements</param>
        /// <param name="geoPosition">Current position.</param>
        /// <param name="maxResults">An upper limit on the number of results returned.</param>
        /// <param name="lookahead">Search mode. Normal search (Did you mean) or lookahead which completes names and categories.</param>
        /// <param name="didYouMeanCount"> 
        /// Limit the number of spelling suggestions (“Did you mean”) returned. Finder is doing fuzzy search, and most often it will
        /// find the place the user wanted if it is misspelled, and highlight the correct spelling.
        /// </param>
        public void GeoCode(string searchString, GeoCoordinate geoPosition, uint maxResults,
            bool lookahead, uint didYouMeanCount)
        {
            if (comFinder != null)
            {
                comFinder.GeoCode(searchString, geoPosition.Latitude, geoPosition.Longitude, maxResults, 
                    lookahead ? 1 : 0, didYouMeanCount);
            }
        }

        /// <summary>
        /// Forward lookup for location by address. Result will typically consist of indices and in addition also lat/lon coordinates.
        /// </summary>
        /// <param name="country">Country to search in (e.g., "Norway")</param>
        /// <param name="state">State to search in (e.g., "TX")</param>
        /// <param name="city">City to search in (e.g., "Frisco")</param>
        /// <param name="street">Street to search for (e.g., "First Street E")</param>
        /// <param name="houseNumber">House number to search for (e.g., "1").</param>
        /// <param name="maxResults">An upper limit on the number of results returned.</param>
        /// <param name="didYouMeanCount">
        /// Limit the number of spelling suggestions (“Did you mean”) returned. Finder is doing 
        /// fuzzy search, and most often it will find the place the user wanted if it is misspelled, and highlight the correct spelling.
        /// </param>
        public void StructuredGeoCode(string country, string state, string city, string street, string houseNumber,
            uint maxResults, uint didYouMeanCount)
        {
            if (comFinder != null)
            {
                comFinder.StructuredGeoCode(country, state, city, street, houseNumber, maxResults, didYouMeanCount);
            }
        }

        /// <summary>
        /// Searches for around positions relative towards a route.
        /// </summary>
        /// <param name="route">Route to search around.</param>
        /// <param name="radius">Search area in meters.</param>
        public void RouteGeoCode(Route route, uint radius)
        {
            if (comFinder != null)
            {
                // Passes the wrapped native route, so route must be non-null and backed by a
                // native object.
                comFinder.RouteGeoCode(route.comRoute, radius);
            }
        }

        /// <summary>
        /// Cancel pending search.
        /// </summary>
        public void Cancel()
        {
            if (comFinder != null)
            {
                // Only the pending search is cancelled. Any result reported for it still comes
                // through SearchDone with the code the native side gives.
                comFinder.Cancel();
            }
        }
    }
}
