/*
 * Starts geocoding searches of several kinds: reverse, free text, place, structured and along a
 * route. These methods return nothing, so results can only reach the IFinderObserver passed to
 * SetObserver, which must be set before a search starts.
 */
namespace MeldaNia.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("255BBD67-6A2A-4e54-A426-8AE074B92004")]
    interface IFinder
    {
        void SetObserver(IFinderObserver observer);
        void ReverseGeoCode(int searchType, double latitude, double longitude);
        /// <summary>
        /// The result limit and the did-you-mean count are unsigned.
        /// </summary>
        void GeoCode(string searchString, double latitude, double longitude, UInt32 maxResults, int lookahead, UInt32 didYouMeanCount);
        void PlaceGeoCode(string placeName, string category, int placeType, double latitude, double longitude, UInt32 radius, UInt32 maxResults, int lookahead, UInt32 didYouMeanCount);
        void StructuredGeoCode(string country, string state, string city, string street, string houseNumber, UInt32 maxResults, UInt32 didYouMeanCount);
        /// <summary>
        /// Route searches take an IRoute and an unsigned radius.
        /// </summary>
        void RouteGeoCode(IRoute route, UInt32 radius);
        void Cancel();
    }
}
