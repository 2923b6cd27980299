/*
 * Extends the authenticated license provider so the computer ID used for licensing also carries a
 * caller-set Windows serial number; both constructors pass straight to the base.
 */
using Infralution.Licensing;
using System.Security.Cryptography;

namespace Infralution.Licensing.WPF
{
    public class FennoTixAuthenticatedLicenseProvider : AuthenticatedLicenseProvider
    {
        public FennoTixAuthenticatedLicenseProvider(AuthenticatedLicenseParameters parameters, string licenseFile) : base(parameters, licenseFile)
        {
        }

        public FennoTixAuthenticatedLicenseProvider(string xmlParameters, string licenseFile) : base(xmlParameters, licenseFile)
        {
        }

        public string WinSerialNumber { get; set; }
        public override string GetComputerID()
        {
            // An unset serial number interpolates as empty, so base ID ABC123 gives " : ABC123".
            return $"{WinSerialNumber} : {base.GetComputerID()}";
        }
    }
}
