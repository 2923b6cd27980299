/*
 * Options dialog for the start-up update check. The checkbox starts from the stored defaults, but
 * a value returned by UpdateService overrides it and locks the control. OK writes the checkbox
 * back to the defaults and Cancel closes without saving.
 */
namespace PortToPort.Forms
{
    using System.Windows;
    using Services;

    public partial class ApplicationOptions : Window
    {
        public ApplicationOptions()
        {
            InitializeComponent();

            cbCheckForUpdatesAtStartup.IsChecked = AppDefaultsService.AppDefaults.ApplicationOptionsDefaults.CheckForUpdatesAtStartup;

            var isEnabled = UpdateService.ReadCheckForUpdatesAtStartupValue();

            // With no value the setting is not enforced, so the checkbox stays editable and shows
            // the stored default.
            if (!isEnabled.HasValue)
            {
                return;
            }

            cbCheckForUpdatesAtStartup.IsChecked = isEnabled.Value;
            cbCheckForUpdatesAtStartup.IsEnabled = false;
            cbCheckForUpdatesAtStartup.Content = "Check for updates at start up (disabled by administrator)";

        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox (IsChecked null) is saved as false.
            AppDefaultsService.AppDefaults.ApplicationOptionsDefaults.CheckForUpdatesAtStartup = cbCheckForUpdatesAtStartup.IsChecked != null && cbCheckForUpdatesAtStartup.IsChecked.Value;
            Close();
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
