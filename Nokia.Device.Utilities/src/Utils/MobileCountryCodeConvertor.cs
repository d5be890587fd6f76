using System;
namespace Nokia.Device.Utilities.Utils
{

    /// <summary>
    /// MCC means mobile country code
    /// </summary>
    internal class MobileCountryCodeConvertor
    {
        /// <summary>
        /// Rows hold an MCC and its two-letter code. The final row is the "END" sentinel that stops
        /// the scan, so it must stay last; any row placed after it could never be found.
        /// </summary>
        private string[,] mccArray;


        /// <summary>
        /// Takes mcc string of 3 chars as argument
        /// returns country code
        /// </summary>
        /// <param name="mcc"></param>
        /// <returns>Country Code</returns>
        internal string GetMobileCountryCode(string mcc)
        {

            // Null or empty input returns the empty string without scanning the table.
            if (!string.IsNullOrEmpty(mcc))
            {
                // count indexes rows: column 0 holds the MCC and column 1 holds the country code.
                int count;
                // The sentinel is the only bound on this loop. The condition is tested before each
                // comparison, so the "END" row itself is never matched, and an input of "END" also
                // yields the empty string.
                for (count = 0; mccArray[count, 0] != "END"; count++)
                {
                    // string.Equals compares ordinally and case-sensitively, so the MCC must be
                    // exactly the three-digit text: "404" gives "IN" but "404 " gives "". The
                    // first matching row wins, so where a code appears in more than one row the
                    // earlier one decides.
                    if (string.Equals(mccArray[count, 0], mcc))
                        return mccArray[count, 1];
                }
            }
            // A miss returns the empty string, never null. SimData relies on a non-null result to
            // avoid repeating the lookup.
            return string.Empty;
        }
        /// <summary>
        /// stores mcc and Country codes
        /// </summary>
        public MobileCountryCodeConvertor()
        {
            // Several MCCs can share one country: "404", "405" and "406" all give "IN", and "310"
            // through "316" all give "US". The table is rebuilt for every new instance, and lookup
            // is a linear scan in row order.
            string[,] mcc = new string[,]
            {  {"412","AF"}, //Afghanistan
               {"276","AL"}, //Albania
               {"603","DZ"}, //Algeria
               {"544","AS"}, //American Samoa
               {"213","AD"}, //Andorra
               {"631","AO"}, //Angola
               {"365","AI"}, //Anguilla
               {"344","AG"}, //Antigua and Barbuda
               {"722","AR"}, //Argentine Republic
              { "283","AM"}, //Armenia
              { "363","AW"}, //Aruba
              { "505","AU"}, //Australia
              { "232","AT"}, //Austria
              { "400","AZ"}, //Azerbaijani Republic
              { "364","BS"}, //Bahamas, Commonwealth of the
              { "426","BH"}, //Bahrain
              { "470","BD"}, //Bangladesh
              { "342","BB"}, //Barbados
              { "257","BY"}, //Belarus
              { "206","BE"}, //Belgium
              { "702","BZ"}, //Belize
              { "616","BJ"}, //Benin
              { "350","BM"}, //Bermuda
              { "402","BT"}, //Bhutan
              {"736","BO"}, //Bolivia
              {"218","BA"}, //Bosnia and Herzegovina
              {"652","BW"}, //Botswana
              {"724","BR"}, //Brazil
              { "348","VG"}, //British Virgin Islands (UK), Gt Britain and Northern Ireland
              { "528","BN"}, //Brunei Darussalam
              { "284","BG"}, //Bulgaria
              { "613","BF"}, //Burkina Faso
              { "642","BI"}, //Burundi
              { "456","KH"}, //Cambodia
              { "624","CM"}, //Cameroon
              { "302","CA"}, //Canada
              { "625","CV"}, //Cape Verde Islands
              { "346","KY"}, //Cayman Islands, British West Indies
              { "623","CF"}, //Central African Republic
              { "622","TD"}, //Chad
              {"730","CL"}, //Chile
              {"460","CN"}, //China
              {"461","CN"}, //China
              {"732","CO"}, //Columbia
              {"654","KM"}, //Comoro islands
              { "629","CG"}, //Congo, Democratic Republic, R
              { "548","CK"}, //Cook Islands
              { "712","CR"}, //Costa Rica
              { "612","CI"}, //Côte d'Ivoire (Ivory Coast)
              { "219","HR"}, //Croatia
              { "368","CU"}, //Cuba
              { "280","CY"}, //Cyprus
              { "230","CZ"}, //Czech Republic
              { "630","CD"}, //Democratic Republic of the Congo (formerly Zaire)
              { "238","DK"}, //Denmark
              { "638","DJ"}, //Djibouti
              { "366","DM"}, //Dominica
              { "370","DO"}, //Dominican Republic
              { "514","TL"}, //East Timor
              { "740","EC"}, //Ecuador
              { "602","EG"}, //Egypt
              { "706","SV"}, //El Salvador
              { "627","GQ"}, //Equatorial Guinea
              { "657","ER"}, //Eritrea
              { "248","EE"}, //Estonia
              { "636","ET"}, //Ethiopia
              { "750","FK"}, //Falkland Islands (Malvina)
              { "288","FO"}, //Faroe Islands
              { "542","FJ"}, //Fiji
              { "244","FI"}, //Finland
              { "208","FR"}, //France
              { "742","GF"}, //French Guiana
              { "547","PF"}, //French Polynesia
              { "628","GA"}, //Gabon
              { "607","GM"}, //Gambia
              { "282","GE"}, //Georgia
              {"262","DE"}, //Germany
              {"620","GH"}, //Ghana
              {"266","GI"}, //Gibraltar
              {"202","GR"}, //Greece
              {"290","GL"}, //Greenland
              {"352","GD"}, //Grenada
              {"340","GP"}, //Guadeloupe
              {"535","GU"}, //Guam
              {"704","GT"}, //Guatemala
              {"611","GN"}, //Guinea
              {"632","GW"}, //Guinea-Bissau
              {"738","GY"}, //Guyana
              {"372","HT"}, //Haiti
              {"708","HN"}, //Honduras
              {"454","HK"}, //Hongkong, China
              {"216","HU"}, //Hungary
              {"274","IS"}, //Iceland
              {"404","IN"}, //India
              {"405","IN"}, //India
              {"406","IN"}, //India
              {"510","ID"}, //Indonesia
              {"432","IR"}, //Iran, Islamic Republic of
              {"418","IQ"}, //Iraq
              {"272","IE"}, //Ireland
              {"425","IL"}, //Israel
              { "222","IT"}, //Italy
              { "338","JM"}, //Jamaica
              { "441","JP"}, //Japan
              { "440","JP"}, //Japan
              { "416","JO"}, //Jordan
              { "401","KZ"}, //Kazakhstan
              { "639","KE"}, //Kenya
              { "545","KI"}, //Kiribati
              { "467","KP"}, //Korea, Democratic People's Republic
              { "450","KR"}, //Korea, Republic of
              { "419","KW"}, //Kuwait
              { "437","KG"}, //Kyrgyz Republic
              { "457","LA"}, //Lao People's Democratic Republic
              { "247","LV"}, //Latvia
              { "415","LB"}, //Lebanon
              { "651","LS"}, //Lesotho
              { "618","LR"}, //Liberia
              { "606","LY"}, //Libya
              { "295","LI"}, //Liechtenstein
              { "246","LT"}, //Lithuania
              {"270","LU"}, //Luxembourg
              { "455","MO"}, //Macau, China
              { "294","MK"}, //Macedonia, TFYR
              { "646","MG"}, //Madagascar
              { "650","MW"}, //Malawi
              { "502","MY"}, //Malaysia
              { "472","MV"}, //Maldives
              { "610","ML"}, //Mali Republic
              { "278","MT"}, //Malta
              { "551","MH"}, //Marshall islands
              { "340","MQ"}, //Martinique
              { "609","MR"}, //Mauritania
              { "617","MU"}, //Mauritius
              { "334","MX"}, //Mexico
              { "550","FM"}, //Micronesia, Federated States
              { "259","MD"}, //Moldova, Republic of
              { "212","MC"}, //Monaco
              { "428","MN"}, //Mongolia
              { "297","ME"}, //Montenegro
              { "354","MS"}, //Montserrat, British West Indies
              { "604","MA"}, //Morocco
              { "643","MZ"}, //Mozambique
              { "414","MM"}, //Myanmar#
              { "649","NA"}, //Namibia
              { "536","NR"}, //Nauru
              { "429","NP"}, //Nepal
              { "204","NL"}, //Netherlands
              { "362","AN"}, //Netherlands Antilles
              { "546","NC"}, //New Caledonia
              { "530","NZ"}, //New Zealand
              { "710","NI"}, //Nicaragua
              { "614","NE"}, //Niger
              { "621","NG"}, //Nigeria
              { "534","MP"}, //Northern Mariana Islands
              { "242","NO"}, //Norway
              { "422","OM"}, //Oman
              { "410","PK"}, //Pakistan
              { "552","PW"}, //Palau
              { "423","PS"}, //Palestinian Terr, Occupied
              { "714","PA"}, //Panama
              { "537","PG"}, //Papua New Guinea
              { "744","PY"}, //Paraguay
              { "716","PE"}, //Peru
              { "515","PH"}, //Philippines
              { "260","PL"}, //Poland
              { "268","PT"}, //Portugal
              { "330","PR"}, //Puerto Rico
              { "427","QA"}, //Qatar
              { "647","RE"}, //Reunion
              { "226","RO"}, //Romania
              { "250","RU"}, //Russian Federation
              { "635","RW"}, //Rwandese Republic
              { "356","KN"}, //Saint Kitts and Nevis
              { "358","LC"}, //Saint Lucia
              { "308","PM"}, //Saint Pierre and Miquelon
              { "360","VC"}, //Saint Vincent and the Grenadines
              { "549","WS"}, //Samoa
              { "292","SM"}, //San Marino
              { "626","ST"}, //Sao Tome and Principe
              { "420","SA"}, //Saudi Arabia
              { "608","SN"}, //Senegal
              { "220","RS"}, //Serbia
              { "633","SC"}, //Seychelles
              { "619","SL"}, //Sierra Leone
              { "525","SG"}, //Singapore
              { "231","SK"}, //Slovak Republic
              { "293","SI"}, //Slovenia
              { "540","SB"}, //Solomon Islands
              {"637","SO"}, //Somali Democratic Republic
              {"655","ZA"}, //South Africa
              {"214","ES"}, //Spain
              {"413","LK"}, //Sri Lanka
              {"634","SD"}, //Sudan
              {"746","SR"}, //Suriname
              {"653","SZ"}, //Swaziland
              {"240","SE"}, //Sweden
              {"228","CH"}, //Switzerland
              { "417","SY"}, //Syria
              { "466","TW"}, //TaiwanChina
              { "436","TJ"}, //Tajikistan
              { "640","TZ"}, //Tanzania, United Republic of
              { "520","TH"}, //Thailand
              { "615","TG"}, //Togolese Republic
              { "539","TO"}, //Tonga
              { "374","TT"}, //Trinidad and Tobago
              { "605","TN"}, //Tunisia
              { "286","TR"}, //Turkey
              { "438","TM"}, //Turkmenistan
              { "376","TC"}, //Turks and Caicos Islands
              { "641","UG"}, //Uganda
              { "255","UA"}, //Ukraine
              { "424","AE"}, //United Arab Emirates
              { "430","AE"}, //United Arab Emirates
              { "431","AE"}, //United Arab Emirates
              { "235","GB"}, //United Kingdom of Great Britain and Northern Ireland
              {"234","GB"}, //United Kingdom of Great Britain and Northern Ireland
              { "310","US"}, //United states of America
              { "311","US"}, //United states of America
              { "312","US"}, //United states of America
              { "313","US"}, //United states of America
              { "314","US"}, //United states of America
              { "315","US"}, //United states of America
              { "316","US"}, //United states of America
              { "332","VI"}, //United States Virgin Islands (USA)
              {"748","UY"}, //Uruguay, Eastern Republic of
              {"434","UZ"}, //Uzbekistan
              {"541","VU"}, //Vanuatu
              {"225","VA"}, //Vatican City State
              {"734","VE"}, //Venezuela
              {"452","VN"}, //Viet Nam, Socialist Rep
              {"543","WF"}, //Wallis and Futuna Islands
              {"421","YE"}, //Yemen
              {"645","ZM"}, //Zambia
              {"648","ZW"}, //Zimbabwe
              {"END","END"} 
            };

            // The array is kept exactly as built, and GetMobileCountryCode reads it only up to the
            // sentinel.
            mccArray = mcc;
        }
    }
}
