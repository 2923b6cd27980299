// Stand-in for the Infralution Licensing System (WPF edition): not served; its authentication server always refuses, so no licence is ever valid.
namespace Infralution.Licensing.WPF
{
    public class AuthenticatedLicense
    {
        internal AuthenticatedLicense(AuthenticatedLicenseStatus status, string licenseKey, string computerID, string productName)
        {
            Status = status;
            LicenseKey = licenseKey;
            ComputerID = computerID;
            ProductName = productName;
        }

        public AuthenticatedLicenseStatus Status { get; }
        public string LicenseKey { get; }
        public string ComputerID { get; }
        public string ProductName { get; }

        // Sent by the server with an authenticated licence, so never filled here.
        public string AuthenticationData { get; }
        public int SerialNo { get; }
    }
}
