/*
 * Plain data holders for a licensed product, its status and an installed license, each keyed by an
 * integer product ID, with integer code constants for their fields and no behavior.
 */
namespace ValteTor
{
    public class DP_LICENSED_PRODUCT_INFO_0
    {
        public int dwProductID { get; set; }
    }

    public class DP_PRODUCT_STATUS_INFO_0
    {
        /// <summary>
        /// A new object has dwLicenseType 0, which equals DP_LICENSE_T_INVALID, because int
        /// properties default to zero.
        /// </summary>
        public const int DP_LICENSE_T_INVALID = 0;
        public const int DP_LICENSE_T_TRIAL = 1;
        public const int DP_LICENSE_T_RETAIL = 2;
        public const int DP_PRODUCT_T_PAYMENT = 3;
        /// <summary>
        /// The codes above NONE are distinct powers of two, so several can be joined with bitwise
        /// OR in dwProductStatus.
        /// </summary>
        public const int DP_PRODUCT_S_NONE = 0;
        public const int DP_PRODUCT_S_OK = 1;
        public const int DP_PRODUCT_S_EXPIRED = 2;
        public const int DP_PRODUCT_S_CLOCKBACK = 4;
        public const int DP_PRODUCT_S_VOID = 8;
        public const int DP_PRODUCT_S_CONFIGFAILURE = 16;
        public int dwProductID { get; set; }
        public int dwLicenseType { get; set; }
        public int dwProductStatus { get; set; }
        public int dwDaysBeforeExpire { get; set; }
        public int dwNumberOfUnits { get; set; }
    }

    public class DP_INSTALLED_LICENSE_INFO_0
    {
        /// <summary>
        /// Zero means OK here, so a new object reads as status OK and action NONE until set, and
        /// its strings start null.
        /// </summary>
        public const int DP_SOLO_S_OK = 0;
        public const int DP_SOLO_S_DUPLICATE = 1;
        public const int DP_SOLO_S_VOID = 2;
        public const int DP_SOLO_S_FRAUD = 3;
        public const int DP_SOLO_S_RETURNED = 4;
        public const int DP_SOLO_S_EXPIRED = 5;
        public const int DP_SOLO_S_CHECKVALIDATE = 6;
        public const int DP_SOLO_S_UPGRADE = 7;
        public const int DP_SOLO_S_OTHER = 8;
        public const int DP_SOLO_A_NONE = 0;
        /// <summary>
        /// The action codes above NONE are also powers of two, so they can be OR-combined.
        /// </summary>
        public const int DP_SOLO_A_ACTIVATION = 1;
        public const int DP_SOLO_A_VALUESET = 2;
        public const int DP_SOLO_A_VALUEINCREMENT = 4;
        public int dwProductID { get; set; }
        public string szLicenseID { get; set; }
        public int dwLicenseStatus { get; set; }
        public string szLicenseStatus { get; set; }
        public int dwLicenseAction { get; set; }
        public int dwNumberOfUnits { get; set; }
    }
}
