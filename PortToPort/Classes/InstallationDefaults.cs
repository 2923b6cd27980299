using System;

namespace PortToPort.Classes
{
    /// <summary>
    /// The licence holder and the licence's key, serial number and expiry.
    /// </summary>
    public class InstallationDefaults
    {
        public string UserName { get; set; }

        public string CompanyName { get; set; }

        public string EmailAddress { get; set; }

        public string InstallationKey { get; set; }

        public int SerialNumber { get; set; }

        public DateTime LicenseExpires { get; set; }

        /// <summary>
        /// Which of the early expiry warnings has been shown: 0 none, then 1 or 2.
        /// </summary>
        public int LastExpiryWarning { get; set; }
    }
}
