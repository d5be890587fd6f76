using System;
using System.Device.Location;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using MeldaNia.COM;

namespace MeldaNia
{
    /// <summary>Contains property and meta data of a location.</summary>
    public class Location
    {
        /// <summary>Defines field indices to access single parts of the location.</summary>
        private enum Field
        {
            /// <summary>
            /// The position of each entry is the index passed to GetInfo, so inserting or
            /// reordering entries changes which value every property returns; for example
            /// STREET_NAME is 11 and PLACE_NAME is 20.
            /// </summary>
            ADDR_COUNTRY_CODE = 0,
            ADDR_COUNTRY_NAME,
            ADDR_STATE_NAME,
            ADDR_STATE_CODE,
            ADDR_PROVINCE_NAME,
            /// <summary>
            /// No property reads this field, but removing it would shift every later index.
            /// </summary>
            ADDR_COUNTY_NAME,
            ADDR_CITY_NAME,
            ADDR_DISTRICT_NAME,
            ADDR_POSTAL_CODE,
            ADDR_TOWNSHIP_NAME,
            ADDR_NEIGHBORHOOD_NAME,
            ADDR_STREET_NAME,
            ADDR_HOUSE_NUMBER,
            ADDR_CONTINENT_NAME,
            ADDR_TYPE_NAME,
            ADDR_POPULATION,
            ADDR_BUILDING_NAME,
            ADDR_BUILDING_FLOOR,
            ADDR_BUILDING_ROOM,
            ADDR_BUILDING_ZONE,
            PLACE_NAME,
            PLACE_PRE_NAME,
            PLACE_POST_NAME,
            PLACE_TYPE,
            PLACE_CATEGORY,
            PLACE_CATEGORY_ID,
            PLACE_DESCRIPTION,
            PLACE_PHONE_NUMBER,
            PLACE_URL,
            PLACE_PREMIUM_URL_ID,
            PLACE_PREMIUM_NODE_ID,
            PLACE_ADVERTISEMENT_STRING,
            TZ_OFFSET_MINUTES,
            OTHER_DATA,
            PLACE_ICON_ID,
            /// <summary>
            /// These two are never read through fieldValue; Type and MetaData use their own native
            /// calls.
            /// </summary>
            LOCATION_TYPE,
            LOCATION_META
        }
        /// <summary>Defines location/position data type of current location.</summary>
        public enum LocationType
        {
            /// <summary>
            /// The native int is cast directly, so values must keep this order; an unknown value
            /// gives an unnamed enum value, not an exception.
            /// </summary>
            TypeUndefined,                               ///<The data type of the location is undefined.
            TypeAddress,                                 ///<The location is an address.
            TypePOI,                                     ///<The location is a POI.
            TypeString                                   ///<The location is a recognized string.
        };
        /// <summary>Defines quality of the location data.</summary>
        public enum LocationMetaData
        { 
            /// <summary>
            /// Cast directly from the native int as well, so the order must match and unknown
            /// values stay unnamed.
            /// </summary>
            MetaDataUndefined,                           ///<The quality of the data of location is undefined.
            MetaDataSearchCenter,                        ///<The location has exact location (POI, address, recognized string).
            MetaDataWithDidYouMeanCorrection,            ///<The location has succsessfully recognized, but it's not the original form (string correction).
            MetaDataNoLocationButWithDidYouMeanGuess     ///<The recognized location is not a POI, address or string. An alternative suggestion (which is added to Finder for example) is available for this location. 
        };

        /// <summary>Reference to platform implementation.</summary>
        private ILocation comLocation;

        /// <summary>Constructor.</summary>
        /// <param name="loc">Platform implmentation of Location.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Is only used internally.")]
        internal Location(ILocation loc)
        {
            // A null loc is accepted; string properties then return null, Type and MetaData return
            // Undefined, and GeoCoordinate returns (0, 0).
            comLocation = loc;
        }

        /// <summary>Get the information at position (country code).</summary>
        public string CountryCode
        {
            // Nothing is cached; each read of any field property makes a new native call.
            get { return fieldValue(Field.ADDR_COUNTRY_CODE); }
        }

        /// <summary>Get the information at position (country name).</summary>
        public string CountryName
        {
            get { return fieldValue(Field.ADDR_COUNTRY_NAME); }
        }

        /// <summary>Get the information at position (state name).</summary>
        public string StateName
        {
            get { return fieldValue(Field.ADDR_STATE_NAME); }
        }

        /// <summary>Get the information at position (state code).</summary>
        public string StateCode
        {
            get { return fieldValue(Field.ADDR_STATE_CODE); }
        }

        /// <summary>Get the information at position (province name).</summary>
        public string ProvinceName
        {
            get { return fieldValue(Field.ADDR_PROVINCE_NAME); }
        }

        /// <summary>Get the information at position (city name).</summary>
        public string CityName
        {
            get { return fieldValue(Field.ADDR_CITY_NAME); }
        }

        /// <summary>Get the information at position (district name).</summary>
        public string DistrictName
        {
            get { return fieldValue(Field.ADDR_DISTRICT_NAME); }
        }

        /// <summary>Get the information at position (postal code).</summary>
        public string PostalCode
        {
            get { return fieldValue(Field.ADDR_POSTAL_CODE); }
        }

        /// <summary>Get the information at position (township name).</summary>
        public string TownshipName
        {
            get { return fieldValue(Field.ADDR_TOWNSHIP_NAME); }
        }

        /// <summary>Get the information at position (neighborhood name).</summary>
        public string NeighborhoodName
        {
            get { return fieldValue(Field.ADDR_NEIGHBORHOOD_NAME); }
        }

        /// <summary>Get the information at position (street name).</summary>
        public string StreetName
        {
            get { return fieldValue(Field.ADDR_STREET_NAME); }
        }

        /// <summary>Get the information at position (house number).</summary>
        public string HouseNumber
        {
            get { return fieldValue(Field.ADDR_HOUSE_NUMBER); }
        }

        /// <summary>Get the information at position (continent name).</summary>
        public string ContinentName
        {
            get { return fieldValue(Field.ADDR_CONTINENT_NAME); }
        }

        /// <summary>Get the information at position (type name).</summary>
        public string TypeName
        {
            get { return fieldValue(Field.ADDR_TYPE_NAME); }
        }

        /// <summary>Get the information at position (population).</summary>
        public string Population
        {
            // Returned as native text and not parsed, so callers convert it themselves.
            get { return fieldValue(Field.ADDR_POPULATION); }
        }

        /// <summary>Get the information at position (building name).</summary>
        public string BuildingName
        {
            get { return fieldValue(Field.ADDR_BUILDING_NAME); }
        }

        /// <summary>Get the information at position (building floor).</summary>
        public string BuildingFloor
        {
            get { return fieldValue(Field.ADDR_BUILDING_FLOOR); }
        }

        /// <summary>Get the information at position (building room).</summary>
        public string BuildingRoom
        {
            get { return fieldValue(Field.ADDR_BUILDING_ROOM); }
        }

        /// <summary>Get the information at position (building zone).</summary>
        public string BuildingZone
        {
            get { return fieldValue(Field.ADDR_BUILDING_ZONE); }
        }

        /// <summary>Get the information at position (place name).</summary>
        public string PlaceName
        {
            get { return fieldValue(Field.PLACE_NAME); }
        }

        /// <summary>Get the information at position (place pre-name).</summary>
        public string PlacePreName
        {
            get { return fieldValue(Field.PLACE_PRE_NAME); }
        }

        /// <summary>Get the information at position (place post-name).</summary>
        public string PlacePostName
        {
            get { return fieldValue(Field.PLACE_POST_NAME); }
        }

        /// <summary>Get the information at position (place type).</summary>
        public string PlaceType
        {
            get { return fieldValue(Field.PLACE_TYPE); }
        }

        /// <summary>Get the information at position (place category).</summary>
        public string PlaceCategory
        {
            get { return fieldValue(Field.PLACE_CATEGORY); }
        }

        /// <summary>Get the information at position (place category id).</summary>
        public string PlaceCategoryId
        {
            get { return fieldValue(Field.PLACE_CATEGORY_ID); }
        }

        /// <summary>Get the information at position (place description).</summary>
        public string PlaceDescription
        {
            get { return fieldValue(Field.PLACE_DESCRIPTION); }
        }

        /// <summary>Get the information at position (place phone number).</summary>
        public string PlacePhoneNumber
        {
            get { return fieldValue(Field.PLACE_PHONE_NUMBER); }
        }

        /// <summary>Get the information at position (place URL).</summary>
        public string PlaceUrl
        {
            get { return fieldValue(Field.PLACE_URL); }
        }

        /// <summary>Get the information at position (place premium URL id).</summary>
        public string PlacePremiumUlrId
        {
            get { return fieldValue(Field.PLACE_PREMIUM_URL_ID); }
        }

        /// <summary>Get the information at position (place premium node id).</summary>
        public string PlacePremiumNodeId
        {
            get { return fieldValue(Field.PLACE_PREMIUM_NODE_ID); }
        }

        /// <summary>Get the information at position (place advertisement string).</summary>
        public string PlaceAdverisementString
        {
            get { return fieldValue(Field.PLACE_ADVERTISEMENT_STRING); }
        }

        /// <summary>Get the information at position (time zone offset in minutes).</summary>
        public string TimeZoneOffsetMinutes
        {
            // Text as well; callers must parse it to get a number of minutes.
            get { return fieldValue(Field.TZ_OFFSET_MINUTES); }
        }

        /// <summary>Get the information at position (other data).</summary>
        public string OtherData
        {
            get { return fieldValue(Field.OTHER_DATA); }
        }

        /// <summary>Get the information at position (place icon id).</summary>
        public string PlaceIconId
        {
            get { return fieldValue(Field.PLACE_ICON_ID); }
        }

        #region Read-Only Properties

        /// <summary>Type of the location (POI, address, recognized string).</summary>
        public LocationType Type
        {
            get
            {
                LocationType result = LocationType.TypeUndefined;
                if (comLocation != null)
                {
                    int locationType = 0;
                    comLocation.GetType(out locationType);
                    // Cast without range check; see the enum notes.
                    result = (LocationType) locationType;
                }
                return result;
            }
        }

        /// <summary>Meta data of the location (P.O.I., string correction).</summary>
        public LocationMetaData MetaData
        {
            get
            {
                LocationMetaData result = LocationMetaData.MetaDataUndefined;
                if (comLocation != null)
                {
                    int metaData = 0;
                    comLocation.GetMetaData(out metaData);
                    result = (LocationMetaData) metaData;
                }
                return result;
            }
        }

        /// <summary>Gets the geo coordinate of the position.</summary>
        public GeoCoordinate GeoCoordinate
        {
            get
            {
                // Without a platform object this yields (0, 0), a valid coordinate that callers
                // cannot tell apart from a real result.
                double lat = 0.0;
                double lon = 0.0;
                if (comLocation != null)
                {
                    comLocation.GetGeoPosition(out lat, out lon);
                }
                // GeoCoordinate throws if the native latitude is outside -90..90 or the longitude
                // outside -180..180.
                return new GeoCoordinate(lat, lon);
            }
        }

        #endregion

        /// <summary>Returns a string that represents this instance.</summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Makes twelve native calls: ten field reads plus Type and MetaData. Null fields
            // appear as empty text.
            return base.ToString() + ": couCode=" + this.CountryCode +
                                     ", couName=" + this.CountryName +
                                     ", cityName=" + this.CityName +
                                     ", postalCode=" + this.PostalCode +
                                     ", strName=" + this.StreetName +
                                     ", houseNum=" + this.HouseNumber +
                                     ", typeName=" + this.TypeName +
                                     ", placeName=" + this.PlaceName +
                                     ", placeType=" + this.PlaceType +
                                     ", otherData=" + this.OtherData +
                                     ", type=" + this.Type +
                                     ", meta=" + this.MetaData;
        }

        /// <summary>Gets the value of the data item from the location.</summary>
        /// <param name="fieldId">The field id.</param>
        /// <returns>Value of the address/POI item.</returns>
        private string fieldValue(Field fieldId)
        {
            string result = null;
            if (comLocation != null)
            {
                // The enum position is the native field index.
                comLocation.GetInfo((uint) fieldId, out result);
            }
            return result;
        }
    }
}
