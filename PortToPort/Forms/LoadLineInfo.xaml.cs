namespace PortToPort.Forms
{
    using System.Windows;
    using DALRIVIO.Navvie;

    /// <summary>
    /// Shows one load-line zone; the caller fills in the position and the date.
    /// </summary>
    public partial class LoadLineInfo : Window
    {
        public LoadLineInfo(Zone zone)
        {
            InitializeComponent();
            ucLoadlineZone.LoadlineZone = zone;
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
