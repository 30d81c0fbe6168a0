namespace Org.BouncyCastle.X509
{
    /// <summary>
    /// Wi-SUN X.509 certificate profile flags class.
    /// </summary>
    public static class WiSunFlags
    {
        //The value to determine whether to enable override the CRL validation end date of certificate.
        private static bool enableEndDateOverride = false;

        //The value to determine whether the end date exists.
        private static bool endDateDetected = false;

        /// <summary>
        /// Property used for Wi-SUN to enable the end date to be overridden during CRL validation of certificate.
        /// </summary>
        public static bool EnableEndDateOverride
        {
            // One value is shared by every caller in the application domain, so setting it here
            // changes CRL end-date handling for all later validations until it is set again. It
            // starts as false.
            set
            {
                enableEndDateOverride = value;
            }
            get
            {
                return enableEndDateOverride;
            }
        }

        /// <summary>
        /// Property used to determine whether the end date exists.
        /// </summary>
        public static bool EndDateDetected
        {
            // This flag is static like the override switch, starts as false, and is only changed
            // by assigning it here.
            set
            {
                endDateDetected = value;
            }
            get
            {
                return endDateDetected;
            }
        }
    }
}
