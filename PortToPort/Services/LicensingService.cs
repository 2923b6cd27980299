/*
 * Decides at startup whether the application runs licensed or as an evaluation copy, and later
 * warns about licence expiry. CheckLicensing has to run first. It picks the licence file, builds
 * the shared provider and reads the licence, bound to a machine identifier from GetSystemInfo.
 * When no valid licence results, it falls back to a loop around the evaluation dialog.
 * UpdateLicense and InstallLicense reuse the provider and licence fields it fills, and all results
 * land in the application defaults (installation details, expiry, demo flag), which ExpiryWarning
 * reads to choose its message.
 */
using DALRIVIO.Utilities.AuthenticationData;
using Infralution.Licensing.WPF;
using PortToPort.Classes;
using PortToPort.Forms;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Environment = System.Environment;
using MessageBox = System.Windows.MessageBox;

namespace PortToPort.Services
{
    /// <summary>
    /// Licence state lives in static fields, so one provider and one licence serve the whole
    /// process; UpdateLicense and InstallLicense pass these fields as they stand and rely on
    /// CheckLicensing having set them.
    /// </summary>
    internal static class LicensingService
    {
        /// <summary>
        /// Set by CheckLicensing; when no file exists in any searched place it keeps the common
        /// application data path, so the provider is still given a path.
        /// </summary>
        private static string _licenseFile;
        private static AuthenticatedLicenseProvider _licenseProvider;
        /// <summary>
        /// Replaced by each GetLicense call and by each install dialog result, and may be null.
        /// </summary>
        private static AuthenticatedLicense _license;
        /// <summary>
        /// Fixed expiry read only by ExpiryWarningWs, which ignores the installed licence's own
        /// expiry date.
        /// </summary>
        public static readonly DateTime BralalorLicenseExpires = new DateTime(2025, 12, 31);

        /// <summary>
        /// Handed unchanged to the provider constructor in CheckLicensing; this class never reads
        /// the values itself.
        /// </summary>
        private static readonly string licenseParameters =
            @"<AuthenticatedLicenseParameters>
		<EncryptedLicenseParameters>
			<ProductName>PortToPort</ProductName>
			<RSAKeyValue>
				<Modulus>yhDNTRl0/UTZc72B4TozsUlLg3RzO7zRmj/Vus9ksnL9lBAUZ+1k/OYcIv3QeA8vugQwQxvb/TafUOyqO4HNUgErQarl3D69KxQXjguPOGI9doAEJ6QMlgjXeZvWiEqaf7G+z0lcNgWrM5fDG2ECZitH0tVXRsqPOzWrVL1crLM=</Modulus>
				<Exponent>AQAB</Exponent>
			</RSAKeyValue>
			<DesignSignature>YK54aQXDpuPMDR/FCs9Lm4WsoVjXJXga1PPYN1USammasMkW11ZK7AwPiIOlLJ1kcFNGoFMUTpZpZUxPZ8KsIcMGNOyv8I+9HvoqGEdjulUmI4t0bXQ2OBh/qVpi8NF2ZY0ixAsLF/uhL3haiyC6dMkbiNCDU4CjhZBFZ+ZeHHk=</DesignSignature>
			<RuntimeSignature>aDpaZZN5KhEtFprRfsQI7Epqyq00AkUjy7iuG6a+xAgJUtDdHHklHA56XVmRxXsRKmVLu/gTiAc8dyHcodNuEvzjdK4b010Syq7092EFIW79bn0R7/w8TN47fcB7Nsv6vQ9UArYDSyC+Tf3re3KdpzPMKTFWtUulF5OP61CbBEk=</RuntimeSignature>
			<KeyStrength>7</KeyStrength>
			<ShortSerialNo>False</ShortSerialNo>
		</EncryptedLicenseParameters>
		<AuthenticationServerURL>DB: we get this value from app.config</AuthenticationServerURL>
		<ServerRSAKeyValue>
			<Modulus>vEKX5Yq8aM1ru2WCoHOAW/K97Pafh9MqdGyo8diJWMvJFMuBb5S9Ktj1TLRTSc2OdcrZVMhBtH/Xu7GktDmPL1C7re41wSvMCV83+qVieNnWHdn0PKiENU3L2miBo8J4OuBMNn1NGwz/B3GW5ZCxA4mLlOkqr1qdij7+sHBvxl0=</Modulus>
			<Exponent>AQAB</Exponent>
		</ServerRSAKeyValue>
	</AuthenticatedLicenseParameters>";

        /// <summary>
        /// Deletes the licence file from the three places CheckLicensing searches: the common
        /// application data folder, the older per-user local folder and the application base
        /// directory.
        /// </summary>
        internal static void DeleteLicenseFileFromAllPossibleFolders()
        {
            //look in 'standard' folder
            string commonFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"CalmeNix\PortToPort\");

            //turns out ClickOnce can 'erase' the 'correct' folder
            string licenseFileName = "PortToPort";

            //so clean up all 'possible/probable' folders
            string licensePathAndFileName = commonFolder + licenseFileName + ".Lic";
            // One try covers all three deletions, so an exception on an earlier path skips the
            // later ones.
            try
            {
                if (File.Exists(licensePathAndFileName))
                {
                    File.Delete(licensePathAndFileName);
                }

                // Older per-user location, with a sub-folder named after the licence file.
                licensePathAndFileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + @"CalmeNix Plc\" + licenseFileName + @"\" + licenseFileName + ".lic";
                if (File.Exists(licensePathAndFileName))
                {
                    File.Delete(licensePathAndFileName);
                }

                // Copy kept beside the executable.
                licensePathAndFileName = AppDomain.CurrentDomain.BaseDirectory + licenseFileName + ".lic";
                if (File.Exists(licensePathAndFileName))
                {
                    File.Delete(licensePathAndFileName);
                }
            }
            catch
            {
                // licensePathAndFileName is reassigned before each check, so the message names the
                // path being handled when the exception occurred.
                MessageBox.Show($"There was a problem deleting the following license file:\n{licensePathAndFileName}\n\nYou may need admin privileges to delete this file.\n\nPlease try browsing to this location and deleting the license file as an Admin.", "PortToPort License Files Error",
                    MessageBoxButton.OK
                    , MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Reopens the install form, pre-filled from the saved installation defaults, so the
        /// licence can be replaced. The returned licence always replaces _license. Defaults are
        /// written back only when the form reports an update and the new licence is valid.
        /// </summary>
        internal static void UpdateLicense()
        {
            AuthenticatedLicenseInstallForm installForm = new();
            installForm.authenticationUserName.Text = AppDefaultsService.AppDefaults.InstallationDefaults.UserName;
            installForm.authenticationCompany.Text = AppDefaultsService.AppDefaults.InstallationDefaults.CompanyName;
            installForm.emailAddress.Text = AppDefaultsService.AppDefaults.InstallationDefaults.EmailAddress;
            installForm.authenticationKeyText.Text = AppDefaultsService.AppDefaults.InstallationDefaults.InstallationKey;

            // Passes the provider and licence set by CheckLicensing.
            _license = installForm.ShowDialog(_licenseProvider, _license, true);

            if (installForm.LicenseUpdated)
            {
                if (_license.Status == AuthenticatedLicenseStatus.Valid)
                {
                    AppDefaultsService.AppDefaults.InstallationDefaults.UserName = installForm.authenticationUserName.Text;
                    AppDefaultsService.AppDefaults.InstallationDefaults.CompanyName = installForm.authenticationCompany.Text;
                    AppDefaultsService.AppDefaults.InstallationDefaults.EmailAddress = installForm.emailAddress.Text;
                    // The key is taken from the form's AuthenticationKey property rather than from
                    // the text box it was pre-filled into.
                    AppDefaultsService.AppDefaults.InstallationDefaults.InstallationKey = installForm.AuthenticationKey;

                    // The expiry date is read from the licence's authentication data.
                    AuthenticationDataString authenticationData = new(_license.AuthenticationData);
                    AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires = authenticationData.ExpiryDate;
                }
            }
        }

        /// <summary>
        /// Returns false only after requesting application shutdown: an invalid evaluation monitor,
        /// Exit chosen, or the trial period over. Every other path returns true, including
        /// evaluation mode and expired licences. appName forms the licence file name in every
        /// searched location.
        /// </summary>
        internal static bool CheckLicensing(string appName)
        {
            Splash.Loading("Validating Licence...");
            string[] sysInfo = GetSystemInfo();
            // Search order is common application data, then the base directory, then the older
            // local application data folder; the first existing file wins.
            _licenseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                               @"CalmeNix\PortToPort\")
                           + appName + ".Lic";

            if (!File.Exists(_licenseFile))
            {
                string licensePathAndFileName = AppDomain.CurrentDomain.BaseDirectory + appName + ".lic";
                if (File.Exists(licensePathAndFileName))
                {
                    _licenseFile = licensePathAndFileName;
                }
                else
                {
                    //If we cannot find it above then we look in this old location.
                    licensePathAndFileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + @"CalmeNix Plc\" + appName + @"\" + appName + ".lic";
                    if (File.Exists(licensePathAndFileName))
                    {
                        _licenseFile = licensePathAndFileName;
                    }
                }
            }

            // A new provider is built on each call and stored for UpdateLicense and
            // InstallLicense.
            _licenseProvider = new FennoTixAuthenticatedLicenseProvider(licenseParameters, _licenseFile);

            ((FennoTixAuthenticatedLicenseProvider)_licenseProvider).WinSerialNumber = sysInfo[0];

            // The first attempt binds the licence to the Windows serial number from WMI
            // (sysInfo[0]).
            _license = _licenseProvider.GetLicense(true);
            // A missing or invalid licence triggers a second attempt with the registry machine
            // GUID (sysInfo[3], empty when absent). An error is shown only when that second
            // attempt returns a non-null licence that is still invalid.
            if (_license == null || _license.Status != AuthenticatedLicenseStatus.Valid)
            {
                //Try the Microsoft Cryptography GUID instead
                ((FennoTixAuthenticatedLicenseProvider)_licenseProvider).WinSerialNumber = sysInfo[3];
                _license = _licenseProvider.GetLicense(true);
                if (_license != null && _license.Status != AuthenticatedLicenseStatus.Valid)
                {
                    ShowInvalidStatusMessage(_license);
                }
            }

            // For an invalid licence the splash was already closed by ShowInvalidStatusMessage;
            // here it is closed for the null case.
            if (_license == null)
            {
                Splash.EndDisplay();
            }
            // Stays DateTime.MinValue unless a branch below assigns it.
            DateTime expiry = DateTime.MinValue;
            // Repeats until a valid licence exists or the user continues the evaluation; an
            // install that does not yield a valid licence brings the evaluation dialog back.
            while (_license == null || _license.Status != AuthenticatedLicenseStatus.Valid)
            {
                // The monitor is keyed by the assembly's GUID attribute, which is an empty string
                // if the assembly declares none.
                EvaluationMonitor monitor = new RegistryEvaluationMonitor(AssemblyGuidString(Assembly.GetExecutingAssembly()));

                // An invalid monitor ends the application at once.
                if (monitor.Invalid)
                {
                    Application.Current.Shutdown();
                    return false;
                }

                //setup a  eval dialog. set messages etc....
                EvaluationDialog eval = new()
                {
                    EvaluationMessage = "Thank you for your interest in the Marine Distance Tables.",
                    ExtendedTrialDays = 0,
                };

                EvaluationDialogResult result = eval.ShowDialog(monitor);

                if (result == EvaluationDialogResult.Exit)
                {
                    Application.Current.Shutdown();
                    return false;
                }

                // Continue marks the session as a demo and measures the trial from the monitor's
                // first-use date.
                if (result == EvaluationDialogResult.Continue)
                {
                    AppDefaultsService.AppDefaults.SessionDefaults.IsDemo = true;

                    // Example: if TrialDays were 30, a first use 31.5 days ago gives 31.5 > 30 and
                    // the app exits; at 29.5 days it carries on.
                    if (DateTime.Now.Subtract(monitor.FirstUseDate).TotalDays > eval.TrialDays)
                    {
                        MessageBox.Show("The evaluation period for this software has expired and the application can no longer be used.", "PortToPort Evaluation Version", MessageBoxButton.OK, MessageBoxImage.Information);
                        Application.Current.Shutdown();
                        return false;
                    }
                    else
                    {
                        AppDefaultsService.AppDefaults.InstallationDefaults.CompanyName = "Evaluation Copy";
                        AppDefaultsService.AppDefaults.InstallationDefaults.UserName = "Evaluation Copy";
                    }

                    //we now have an expiry for evaluation copies
                    expiry = monitor.FirstUseDate.AddDays(eval.TrialDays);
                    // _license is still invalid after this break, so the check below returns true
                    // at once in evaluation mode.
                    break;
                }

                // The WMI registered user and organisation pre-fill the form; the loop condition
                // then tests the licence the form returned.
                if (result == EvaluationDialogResult.InstallLicense)
                {
                    //Install the license
                    InstallLicense(sysInfo[1], sysInfo[2], "");
                }
            }

            // Only the Continue path reaches here without a valid licence, so evaluation sessions
            // skip the licence data and expiry checks.
            if (_license == null || _license.Status != AuthenticatedLicenseStatus.Valid)
            {
                return true;
            }

            // Installation details, the expiry and the demo flag are taken from the licence only
            // when its authentication data has a valid format.
            AuthenticationDataString authenticationData = new(_license.AuthenticationData);
            if (authenticationData.HasValidFormat)
            {
                AppDefaultsService.AppDefaults.InstallationDefaults.InstallationKey = authenticationData.AuthenticationKey;
                AppDefaultsService.AppDefaults.InstallationDefaults.UserName = authenticationData.UserName;
                AppDefaultsService.AppDefaults.InstallationDefaults.CompanyName = authenticationData.CompanyName;
                AppDefaultsService.AppDefaults.InstallationDefaults.EmailAddress = authenticationData.EmailAddress;
                AppDefaultsService.AppDefaults.InstallationDefaults.SerialNumber = _license.SerialNo;
                expiry = authenticationData.ExpiryDate;
                AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires = expiry;
                AppDefaultsService.AppDefaults.SessionDefaults.IsDemo = false;
            }

            string licExpiredCaption = "PortToPort License Expired";

            // One month of grace follows expiry. For an expiry on day E, days after E up to E plus
            // one month only get a warning; after that the session becomes a demo.
            if (DateTime.Today > expiry.AddMonths(1))
            {
                // The licence stays installed, but this session is flagged as a demo.
                AppDefaultsService.AppDefaults.SessionDefaults.IsDemo = true;

                //expired long ago, go to eval mode

                Splash.EndDisplay();

                // The date shown is the stored LicenseExpires, which equals expiry whenever the
                // authentication data had a valid format.
                MessageBox.Show(
                    $"The license for this software expired on {AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires:dd-MMM-yyyy}.\n\n"
                    +
                    "The application can now only be run as an Evaluation version.",
                    licExpiredCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            else if (DateTime.Today > expiry)
            {
                Splash.EndDisplay();

                MessageBox.Show(
                    $"The license for this software expired on {AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires:dd-MMM-yyyy}.\n\n"

                    + $"To continue using the software a new license must be installed before {AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires.AddMonths(1):dd-MMM-yyyy}.\n\n"
                    + "The application will only run as an Evaluation version after that date.",
                    licExpiredCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // Reached by every path that does not shut down, including expired licences.
            return true;
        }

        /// <summary>
        /// Shows a status-specific error for five invalid statuses; any other status shows nothing.
        /// Closing the splash is wrapped in an empty catch so that a failure there cannot block the
        /// message.
        /// </summary>
        private static void ShowInvalidStatusMessage(AuthenticatedLicense license)
        {
            try
            {
                Splash.EndDisplay();
            }
            catch (Exception)
            {
            }

            // The title resource is a format string that each case fills with the product name.
            string titleMsg = LicenseResources.InvalidLicenseTitle;

            switch (license.Status)
            {
                case AuthenticatedLicenseStatus.InvalidComputer:
                    // The computer ID is supplied for both format arguments.
                    LicenseUtilities.ShowError(
                        String.Format(titleMsg, "PortToPort"),
                        String.Format(LicenseResources.InvalidComputerMsg, license.ComputerID, license.ComputerID)
                    );
                    break;
                case AuthenticatedLicenseStatus.Unauthenticated:
                    LicenseUtilities.ShowError(
                        String.Format(titleMsg, "PortToPort"),
                        LicenseResources.UnauthenticatedLicenseMsg
                    );
                    break;
                case AuthenticatedLicenseStatus.InvalidSignature:
                    LicenseUtilities.ShowError(
                        String.Format(titleMsg, "PortToPort"),
                        LicenseResources.InvalidSignatureMsg
                    );
                    break;
                case AuthenticatedLicenseStatus.InvalidKey:
                    LicenseUtilities.ShowError(
                        String.Format(titleMsg, "PortToPort"),
                        String.Format(LicenseResources.InvalidKeyMsg, license.LicenseKey)
                    );
                    break;
                case AuthenticatedLicenseStatus.InvalidProduct:
                    LicenseUtilities.ShowError(
                        String.Format(titleMsg, "PortToPort"),
                        string.Format(LicenseResources.InvalidProductMsg, "PortToPort", license.ProductName)
                    );
                    break;
            }
        }

        /// <summary>
        /// Returns four strings: [0] Windows serial number, [1] registered user, [2] organisation,
        /// [3] machine GUID. Each starts empty, so an absent value stays empty.
        /// </summary>
        private static string[] GetSystemInfo()
        {
            string[] sysinfo = new string[4];
            sysinfo[0] = string.Empty;
            sysinfo[1] = string.Empty;
            sysinfo[2] = string.Empty;
            sysinfo[3] = string.Empty;

            //This is the serial number and the registered organization for Windows
            ManagementObjectSearcher wmiSearcher = new(@"Select * from Win32_OperatingSystem");
            // If WMI yields several operating system objects, the last one's values are kept; a
            // missing serial number throws, and CheckLicensing does not catch that exception.
            foreach (ManagementObject wmiInfo in wmiSearcher.Get())
            {
                object wmiSn = wmiInfo["SerialNumber"];
                if (wmiSn == null)
                {
                    throw new Exception("'SerialNumber' not defined in Win32_OperatingSystem. License cannot be verified.");
                }

                // A null user or organisation becomes an empty string.
                object wmiReg = wmiInfo["RegisteredUser"] ?? "";
                object wmiOrg = wmiInfo["Organization"] ?? "";

                sysinfo[0] = wmiSn.ToString();
                sysinfo[1] = wmiReg.ToString();
                sysinfo[2] = wmiOrg.ToString();
            }

            //On 64 bit machines  the guid is written to this key instead: "SOFTWARE\Microsoft\Cryptography"
            string machineId = (string)Microsoft.Win32.RegistryKey
                .OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")?.GetValue("MachineGuid");
            // The 64-bit registry view is read, so a 32-bit process still finds the GUID; a
            // missing key or value leaves [3] empty.
            if (!string.IsNullOrEmpty(machineId))
            {
                sysinfo[3] = machineId;
            }

            return sysinfo;
        }

        /// <summary>
        /// Returns the value of the first GuidAttribute declared on the assembly, or an empty
        /// string when none is declared.
        /// </summary>
        internal static string AssemblyGuidString(Assembly assembly)
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(GuidAttribute), false);
            return attributes.Length == 0 ? string.Empty : ((GuidAttribute)attributes[0]).Value;
        }

        /// <summary>
        /// Shows the install form pre-filled with the given details. Whatever the form ends with is
        /// saved to the installation defaults, whether or not the licence became valid.
        /// </summary>
        internal static void InstallLicense(string username, string company, string emailAddress)
        {
            AuthenticatedLicenseInstallForm installForm = new();

            installForm.authenticationUserName.Text = username;
            installForm.authenticationCompany.Text = company;
            installForm.emailAddress.Text = emailAddress;

            // The dialog result becomes _license, which the CheckLicensing loop then tests.
            _license = installForm.ShowDialog(_licenseProvider, _license, true);
            //We have to do this here as we don't go back via the main license() function
            AppDefaultsService.AppDefaults.InstallationDefaults.UserName = installForm.authenticationUserName.Text;
            AppDefaultsService.AppDefaults.InstallationDefaults.CompanyName = installForm.authenticationCompany.Text;
            AppDefaultsService.AppDefaults.InstallationDefaults.EmailAddress = installForm.emailAddress.Text;
            AppDefaultsService.AppDefaults.InstallationDefaults.InstallationKey = installForm.AuthenticationKey;
        }

        /// <summary>
        /// Warns when 0 to 27 whole days remain, and shows an error and requests shutdown when the
        /// count is negative. TimeSpan.Days truncates toward zero, so being less than one day past
        /// the date still gives 0 and the warning.
        /// </summary>
        private static void ExpiryWarningWs()
        {
            string licExpiredCaption = "License Expiry";
            //lets be lazy and only work with days because for one it saves normalising
            int expiresInDays = BralalorLicenseExpires.Subtract(DateTime.Now).Days;

            MessageBoxImage icon;

            if (expiresInDays >= 0 && expiresInDays < 28)
            {
                icon = MessageBoxImage.Warning;

                MessageBox.Show($"Your license to use this software will expire on {BralalorLicenseExpires:dddd, dd-MMM-yyy}.",
                 licExpiredCaption, MessageBoxButton.OK, icon);
            }

            if (expiresInDays < 0)
            {
                licExpiredCaption = "License Expired";
                icon = MessageBoxImage.Error;
                MessageBox.Show($"Your license to use this software expired on {BralalorLicenseExpires:dddd, dd-MMM-yyy}.",
                    licExpiredCaption, MessageBoxButton.OK, icon);
                Application.Current.Shutdown();

            }
        }

        /// <summary>
        /// Bralalor builds check a fixed date, and demo sessions get no warning here.
        /// </summary>
        internal static void ExpiryWarning()
        {
            if (ProjectConfiguration.IsBralalor)
            {
                ExpiryWarningWs();
                return;
            }

            if (AppDefaultsService.AppDefaults.SessionDefaults.IsDemo)
            {
                return;
            }
            string licExpiredCaption = "License Expiry";
            MessageBoxImage icon = MessageBoxImage.Information;
            //lets be lazy and only work with days because for one it saves normalising
            int expiresInDays = AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires.Subtract(DateTime.Now).Days;

            // Past expiry by more than 28 whole days: error, then shutdown. Example: 30 days past
            // gives -30 < -28; 28.9 days past truncates to -28 and falls to the next branch.
            if (expiresInDays < -28)
            {
                licExpiredCaption = "License Expired";
                icon = MessageBoxImage.Error;

                MessageBox.Show(
                    $"Your license to use this software expired on {AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires:dddd, dd-MMM-yyyy}.\n\n" + "The application will run as an Evaluation Version",
                    licExpiredCaption, MessageBoxButton.OK, icon);

                Application.Current.Shutdown();
                return;
            }

            // From 0 to 28 days past expiry the error is shown, but the application keeps running.
            if (expiresInDays < 0)
            {
                licExpiredCaption = "License Expired";
                icon = MessageBoxImage.Error;

                MessageBox.Show($"Your license to use this software expired on {AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires:dddd, dd-MMM-yyy}.\n\n" +
                                $"The software will revert to an Evaluation Version after {AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires.AddMonths(1):dddd, dd-MMM-yyy}.",
                    licExpiredCaption, MessageBoxButton.OK, icon);

                return;
            }

            //next licence warnings, these are a 'once' only thing, we don't want user to accidentally click today only to see a message again tomorrow.
            bool showWarning = false;

            // With under 28 days left the warning icon shows on every call, and LastExpiryWarning
            // is left unchanged. The 28–59 and 60–90 day bands use the information icon, show only
            // when LastExpiryWarning allows it, and each records a new value there.
            if (expiresInDays < 28)
            {
                icon = MessageBoxImage.Warning;
                showWarning = true;
            }
            else if (expiresInDays < 60 && AppDefaultsService.AppDefaults.InstallationDefaults.LastExpiryWarning < 2)
            {
                AppDefaultsService.AppDefaults.InstallationDefaults.LastExpiryWarning = 1;
                showWarning = true;
            }
            else if (expiresInDays < 91 && AppDefaultsService.AppDefaults.InstallationDefaults.LastExpiryWarning < 1)
            {
                // Records 2; the 28–59 day branch only shows when the value is below 2.
                AppDefaultsService.AppDefaults.InstallationDefaults.LastExpiryWarning = 2;
                showWarning = true;
            }

            if (showWarning)
            {
                MessageBox.Show(
                    $"Your license to use this software will expire on {AppDefaultsService.AppDefaults.InstallationDefaults.LicenseExpires:dddd, dd-MMM-yyy}.\n\n" +
                    "To ensure continued use of the Distance Tables thereafter, a new\nlicense should be purchased and installed prior to this date.",
                    licExpiredCaption, MessageBoxButton.OK, icon);
            }
        }
    }
}
