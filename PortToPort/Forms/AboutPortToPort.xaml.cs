namespace PortToPort.Forms
{
    using System.Windows;
    using Services;

    /// <summary>
    /// Shows the program's version and the version and date of the engine's distance tables.
    /// </summary>
    public partial class AboutPortToPort : Window
    {
        public AboutPortToPort()
        {
            InitializeComponent();

            tbVersion.Text = "Version " + VersionInfo.GetAssemblyFileVersion();
            tbDataVersion.Text = "Distance tables version " + EngineService.GetDataVersion();
            tbDataDate.Text = $"Dated {EngineService.GetDataDate():dd-MMM-yyyy}";
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
