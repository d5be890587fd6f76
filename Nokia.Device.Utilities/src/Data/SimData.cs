using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Nokia.Device.Utilities.Utils;
using System.Security.Cryptography;
using Nokia.Device.Utilities.Interface;

namespace Nokia.Device.Utilities.Data
{
    /// <summary>
    ///  SimData is Public class
    /// 
    /// </summary>
    public class SimData
    {
        /// <summary>
        /// Country code for a specified Mobile Country Code
        /// </summary>
        private String m_CountryCode;
        /// <summary>
        /// Mobile Country Code read from IMSI 
        /// </summary>
        private String m_MCC;
        /// <summary>
        ///  Base Mobile Subscription Identity Number 
        ///  This is used form User Identifcation
        /// </summary>
        private String m_BaseMSIN;
        /// <summary>
        ///  SHA1-hashed value of m_BaseMSIN
        /// </summary>
        private byte[] m_HashedMSIN;

        /// <summary>
        ///  list containging US and Canada MCC   
        /// List is not exposed to user.
        /// </summary>
        private List<String> m_UsCanadaMCCList = null;

        /// <summary>
        /// Sim Data constructor
        /// All sim specific information comes from IMSI of respective sim.
        /// @param strImsi:  International Mobile Subscription Identity
        /// @param strMcc:   Mobile Country Code
        /// @param strMnc:   Mobile Network Code
        /// @param strBaseMsin: Base Mobile Subscription Identity Number
        /// @param strLac : Local Area Code
        /// @param strcellId: Cell ID
        /// </summary>
        internal SimData(String strIMSI, String strMCC, String strMNC, String strBaseMsin, String strLAC, String strCellId)
        {
            // This list is not exposed, user is not supposed to use this list.
            m_UsCanadaMCCList = new List<string>() { "302", "310", "311", "312", "313", "314", "315", "316" };

            // MCC and BaseMSIN are assigned through setters that also clear their cached derived
            // values.
            IMSI = strIMSI;
            MCC = strMCC;
            MNC = strMNC;
            BaseMSIN = strBaseMsin;
            LAC = strLAC;
            CellId = strCellId;

        }

        /// <summary>
        /// International Mobile Subscription Identity
        /// </summary>
        public String IMSI
        {
            get; private set;
        }

        /// <summary>
        /// Local Area Code
        /// @return String
        /// </summary>
        public String LAC
        {
            get; private set;
        }

        /// <summary>
        /// Cell ID
        /// @return String
        /// </summary>
        public String CellId
        {
            get; private set;
        }

        /// <summary>
        /// Mobile Country Code
        /// @return String
        /// </summary>
        public String MCC
        {
            get
            {
                return m_MCC;
            }
            private set
            {
                m_MCC = value;
                // Clears the cached country code so that CountryCode looks it up again for the new
                // MCC.
                m_CountryCode = null;
            }
        }

        /// <summary>
        /// Mobile Network Code
        /// @return String
        /// </summary>
        public String MNC
        {
            get; private set;
        }

        /// <summary>
        /// Base Mobile Subscription Identity Number 
        /// </summary>
        public String BaseMSIN
        {
            get
            {
                return m_BaseMSIN;
            }
            private set
            {
                m_BaseMSIN = value;
                // Clears the cached hash so that HashedMSIN is recomputed from the new value.
                m_HashedMSIN = null;
            }
        }

        /// <summary>
        /// SHA1-Hashed Base Mobile Subscription Identity Number
        /// </summary>
        public byte[] HashedMSIN
        {
            get
            {
                if (m_HashedMSIN == null)
                {
                    // SHA-1 over the UTF-8 bytes of the MSIN gives a 20-byte digest. A null
                    // BaseMSIN makes GetBytes throw.
                    SHA1Managed ObjSha1Managed = new SHA1Managed();
                    m_HashedMSIN = ObjSha1Managed.ComputeHash(Encoding.UTF8.GetBytes(m_BaseMSIN));
                }

                // The same cached array is returned on every read, so any change a caller makes to
                // it shows up in later reads.
                return m_HashedMSIN;
            }
        }

        /// <summary>
        /// Country Code for the specified network resource.
        /// </summary>
        public String CountryCode
        {
            get
            {
                // An unknown MCC yields an empty string rather than null, so a miss is cached too
                // and the lookup is not repeated.
                if (m_CountryCode == null)
                {
                    MobileCountryCodeConvertor Objmcc = new MobileCountryCodeConvertor();
                    m_CountryCode = Objmcc.GetMobileCountryCode(m_MCC);
                }
                return m_CountryCode;
            }
        }

        /// <summary>
        /// True: if SIM Data available; False: SIM Data not available
        /// </summary>
        /// <returns>Boolean</returns>
        public Boolean HasValidData()
        {
            // IMSI, LAC and CellId are not part of this check.
            return (!String.IsNullOrEmpty(BaseMSIN) && !String.IsNullOrEmpty(MCC) && !String.IsNullOrEmpty(MNC));
        }

        /// <summary>
        /// True: if User belongs to US or Canada; False: User doesn't belong to US or Canada
        /// </summary>
        /// <returns>Boolean</returns>
        public Boolean IsMCCBelongsToUsOrCanada()
        {
            // This is an exact ordinal match on the MCC text: "310" matches, while "0310" or "
            // 310" does not.
            return m_UsCanadaMCCList.Contains(MCC);
        }
    }
}
