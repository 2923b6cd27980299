/*
 * Lets the user go to either a typed position or a port chosen in the port selector. Typing in the
 * position box or picking a port checks the matching option, so the input the user touched last is
 * the one used. On OK the chosen input is checked: a port must be selected, or the text must parse
 * as a position. On failure a warning is shown and the dialog stays open. After OK the caller
 * reads SelectedPort, or Position when SelectedPort is null, plus ShowPositionOnMap.
 */
namespace PortToPort.Forms
{
    using System.Windows;
    using System.Windows.Controls;
    using Model;
    using Services;
    using UserControls;
    using Zalvedor.Core.Geo;

    /// <summary>
    /// Asks for a typed position or a port to go to. On OK either SelectedPort is set, or it is
    /// null and Position holds the typed position.
    /// </summary>
    public partial class GoToPosition : Window
    {
        private GeoPoint _position;
        private Port _selectedPort;

        public GoToPosition()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter fills the box and selects the position option. Writing the text also raises
        /// TbPositionTextChanged, which checks the same option.
        /// </summary>
        public GeoPoint Position
        {
            get { return _position; }
            set
            {
                _position = value;
                // The text is written in a form GeoPoint.TryParse reads back.
                tbPosition.Text = AsciiPositionService.GetLatAndLonAsciiText(value.LatGeodetic.Degrees, value.Lon.Degrees);
                rbPosition.IsChecked = true;
            }
        }

        public Ports PortInfo
        {
            set { ucPortSelector.Ports = value; }
        }

        public bool ShowPositionOnMap
        {
            get { return cbShowOnMap.IsChecked == true; }
        }

        public Port SelectedPort
        {
            get { return _selectedPort; }
        }

        private void TbPositionTextChanged(object sender, TextChangedEventArgs e)
        {
            rbPosition.IsChecked = true;
        }

        private void UcPortSelectorPortSelected(object sender, PortSelectedEventArgs e)
        {
            rbPort.IsChecked = true;
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            if (rbPort.IsChecked == true)
            {
                if (ucPortSelector.SelectedPort == null)
                {
                    MessageBox.Show("Please choose a port.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The port is taken only on OK, so a port picked and then left for a typed
                // position is dropped.
                _selectedPort = ucPortSelector.SelectedPort;
            }
            else
            {
                // A null table accepts every spelling the parser knows.
                if (!GeoPoint.TryParse(tbPosition.Text, out GeoPoint typed, null))
                {
                    MessageBox.Show("The position could not be read. Enter it as degrees and minutes, e.g. 51 30.00N 001 05.50W.",
                        Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Position changes only here, after a successful parse; a failed parse leaves the
                // value the caller gave.
                _position = typed;
                _selectedPort = null;
            }

            DialogResult = true;
            Close();
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            // On cancel the caller should ignore Position and SelectedPort.
            DialogResult = false;
            Close();
        }
    }
}
