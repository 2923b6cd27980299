// Stand-in for the Infralution Licensing System (WPF edition): not served; its authentication server always refuses, so no licence is ever valid.
using System.Xml.Linq;

namespace Infralution.Licensing.WPF
{
    public class AuthenticatedLicenseParameters
    {
        internal AuthenticatedLicenseParameters(string xmlParameters)
        {
            ProductName = XElement.Parse(xmlParameters).Element("EncryptedLicenseParameters").Element("ProductName").Value;
        }

        public string ProductName { get; }
    }
}
