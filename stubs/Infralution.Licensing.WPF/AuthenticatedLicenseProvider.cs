// Stand-in for the Infralution Licensing System (WPF edition): not served; its authentication server always refuses, so no licence is ever valid.
using System;
using System.IO;

namespace Infralution.Licensing.WPF
{
    public class AuthenticatedLicenseProvider
    {
        private readonly AuthenticatedLicenseParameters _parameters;
        private readonly string _licenseFile;

        public AuthenticatedLicenseProvider(string xmlParameters, string licenseFile) : this(new AuthenticatedLicenseParameters(xmlParameters), licenseFile)
        {
        }

        public AuthenticatedLicenseProvider(AuthenticatedLicenseParameters parameters, string licenseFile)
        {
            _parameters = parameters;
            _licenseFile = licenseFile;
        }

        public virtual string GetComputerID()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Null when there is no licence file. Otherwise the key the file holds is sent for
        /// authentication, whatever the flag says, and comes back refused.
        /// </summary>
        public AuthenticatedLicense GetLicense(bool authenticate)
        {
            if (!File.Exists(_licenseFile))
            {
                return null;
            }
            return Authenticate(File.ReadAllText(_licenseFile).Trim());
        }

        /// <summary>
        /// The authentication server's stand-in: it refuses every key for this computer, so the
        /// licence is Unauthenticated and carries no authentication data.
        /// </summary>
        internal AuthenticatedLicense Authenticate(string licenseKey)
        {
            return new AuthenticatedLicense(AuthenticatedLicenseStatus.Unauthenticated, licenseKey, GetComputerID(), _parameters.ProductName);
        }
    }
}
