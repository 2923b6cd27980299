/*
 * Start-up runs in the constructor in a fixed order. The saved settings load first, and the
 * licence check can stop everything. The engine then opens before the last layout and the
 * favourite and default routing points are applied, and _started is set. The update check starts
 * without being awaited, and the splash closes. On closing, and only after a full start, the
 * favourites go back into the settings, the settings and layout are written, and any downloaded
 * update is installed. The Layouts menu lists, saves and maintains named layout files in a folder
 * under the user's local application data.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PortToPort.Classes;
using PortToPort.Forms;
using PortToPort.Model;
using PortToPort.Services;
using PortToPort.UserControls;

namespace PortToPort
{
    /// <summary>
    /// The program's window: a menu over UcPortToPort. It starts the program (settings, licence,
    /// ports, last layout, favourites, update check) and saves the settings and layout on close.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A per-user folder under local application data that holds the layouts, the last layout
        /// and downloaded updates.
        /// </summary>
        private static readonly string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalmeNix Plc", "PortToPort");
        private static readonly string LayoutFolder = Path.Combine(SettingsFolder, "Layouts");
        private static readonly string LastLayoutFile = Path.Combine(SettingsFolder, "LastLayout.xml");
        private static readonly string UpdateFolder = Path.Combine(SettingsFolder, "Updates");

        /// <summary>
        /// False until the start-up has run through, so a refused licence saves nothing on close.
        /// </summary>
        private bool _started;

        public MainWindow()
        {
            // Loaded before the controls are built, so every later step here reads the saved
            // defaults.
            AppDefaultsService.LoadApplicationDefaultsFromFile();
            InitializeComponent();
            DataContext = ucPortToPort;

            // On false the application is already shutting down.
            if (!LicensingService.CheckLicensing("PortToPort"))
            {
                return;
            }
            LicensingService.ExpiryWarning();

            ucPortToPort.EngineOpen();
            if (File.Exists(LastLayoutFile))
            {
                LoadLayout(LastLayoutFile);
            }
            // The favourites are handed over before the initial routing options are set, the order
            // these two calls keep here.
            ucPortToPort.RoutingPoints.FavouriteRoutingPointCodes = AppDefaultsService.AppDefaults.RoutingPointDefaults.FavouriteRoutingPointCodes;
            ucPortToPort.RoutingPoints.SetInitialRoutingOptionsToDefault();
            // Set only after the routing points are in place, so returning early or throwing
            // before this line leaves nothing to save on close.
            _started = true;

            if (UpdateService.ShouldCheckForUpdates())
            {
                // CheckForUpdates is async void. The constructor carries on at its first await, so
                // the splash may end while the check is still running.
                CheckForUpdates();
            }
            Splash.EndDisplay();
        }

        /// <summary>
        /// Called by the ports grid's "Add nearest port to voyage".
        /// </summary>
        public void AddPortToVoyageBuilder(Port port)
        {
            ucPortToPort.VoyageBuilder.AddPortToVoyage(port);
            VoyageService.RaiseVoyageHasChanged(new VoyageChangeArgs(VoyageChangeReason.PortsChanged));
        }

        private async void CheckForUpdates()
        {
            Directory.CreateDirectory(UpdateFolder);
            // Any state other than Available leaves the update message untouched.
            if (await UpdateService.CheckForUpdateAvailableAsync(UpdateFolder) != UpdateService.UpdateState.Available)
            {
                return;
            }

            ucPortToPort.UpdateMessage = "Downloading an update...";
            try
            {
                // With no progress reporter and no cancellation the download runs to the end. A
                // failure is shown through the catch below as the message and tooltip.
                UpdateService.UpdateInfo update = await UpdateService.DownloadUpdate(UpdateFolder, null, CancellationToken.None);
                ucPortToPort.UpdateMessage = $"Update {update.LatestVersion} downloaded";
                ucPortToPort.UpdateMessageTooltip = update.Type == UpdateService.UpdateType.Data
                    ? "The new distance tables are used from the next start."
                    : "The new version installs when PortToPort closes.";
            }
            catch (Exception e)
            {
                ucPortToPort.UpdateMessage = "Update download failed";
                ucPortToPort.UpdateMessageTooltip = e.Message;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_started)
            {
                return;
            }
            // Copied back before saving, because the routing point control holds the current list.
            AppDefaultsService.AppDefaults.RoutingPointDefaults.FavouriteRoutingPointCodes = ucPortToPort.RoutingPoints.FavouriteRoutingPointCodes;
            AppDefaultsService.SaveApplicationDefaultsToFile();
            File.WriteAllText(LastLayoutFile, ucPortToPort.SaveLayoutToXml());

            // The install comes after the settings and layout are written.
            if (Directory.Exists(UpdateFolder) && UpdateService.UpdateReadyToInstall(UpdateFolder))
            {
                UpdateService.InstallUpdate(UpdateFolder);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reads the pane flags afresh: a pane closed by its own button is not always announced
        /// (the Voyage Builder pane never is).
        /// </summary>
        private void Panes_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in miPanes.Items)
            {
                BindingOperations.GetBindingExpression(item, MenuItem.IsCheckedProperty).UpdateTarget();
            }
        }

        #region Layouts
        private void LoadLayout(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                ucPortToPort.LoadLayout(stream);
            }
            // Brings the panes' check state in line with the layout just loaded.
            ucPortToPort.UpdateRibbonDockablePanelsCheckBoxState();
        }

        /// <summary>
        /// Lists the saved layouts under "Load Layout" each time the Layouts menu opens.
        /// </summary>
        private void Layouts_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // SubmenuOpened also bubbles up from nested submenus such as Load Layout. Rebuilding
            // then would clear the very submenu that is opening, so only the top Layouts menu
            // rebuilds.
            if (e.OriginalSource != miLayouts)
            {
                return;
            }
            miLoadLayout.Items.Clear();
            foreach (string name in UcMaintainLayouts.LayoutNamesIn(LayoutFolder))
            {
                var item = new MenuItem { Header = name };
                // Each iteration captures its own name, so each item loads its own file.
                item.Click += (s, a) => LoadLayout(UcMaintainLayouts.LayoutFile(LayoutFolder, name));
                miLoadLayout.Items.Add(item);
            }
            // With no saved layouts the Load Layout entry is disabled.
            miLoadLayout.IsEnabled = miLoadLayout.HasItems;
        }

        private void SaveLayout_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new GetLayoutName { Owner = this, Icon = Icon };
            // GetLayoutName compares the typed name in lower case.
            dialog.CurrentLayoutNames.AddRange(UcMaintainLayouts.LayoutNamesIn(LayoutFolder).Select(n => n.ToLower()));
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The name becomes a file name.
            if (dialog.LayoutName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("A layout name cannot contain any of these characters: \\ / : * ? \" < > |", "Save Layout",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Creates the folder on the first save; the call does nothing if it already exists.
            Directory.CreateDirectory(LayoutFolder);
            // A layout saved under an existing name overwrites that file.
            File.WriteAllText(UcMaintainLayouts.LayoutFile(LayoutFolder, dialog.LayoutName), ucPortToPort.SaveLayoutToXml());
        }

        private void MaintainLayouts_Click(object sender, RoutedEventArgs e)
        {
            // Changes made there show up the next time the Layouts menu opens, because the list is
            // rebuilt each time.
            new MaintainLayouts { Owner = this, Icon = Icon, LayoutFolder = LayoutFolder }.ShowDialog();
        }
        #endregion
    }
}
