// Stand-in for the Infralution Licensing System (WPF edition): not served; its authentication server always refuses, so no licence is ever valid.
namespace Infralution.Licensing.WPF
{
    public static class LicenseResources
    {
        public const string InvalidLicenseTitle = "Invalid {0} Licence";
        public const string InvalidComputerMsg = "The licence is not valid on this computer.\n\nComputer ID of the licence: {0}\nThe licence must be authenticated for computer ID {1}.";
        public const string UnauthenticatedLicenseMsg = "The licence could not be authenticated by the authentication server.";
        public const string InvalidSignatureMsg = "The licence signature is not valid.";
        public const string InvalidKeyMsg = "The licence key {0} is not valid.";
        public const string InvalidProductMsg = "The licence is not for {0}: it is a licence for {1}.";
    }
}
