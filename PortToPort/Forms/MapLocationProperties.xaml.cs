namespace PortToPort.Forms
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using Services;
    using Zalvedor.Core.Geo;

    /// <summary>
    /// Lists the map features found at one position. For a load-line zone the user can ask for
    /// its details, which the owner shows on RequestLlInfo.
    /// </summary>
    public partial class MapLocationProperties : Window
    {
        public delegate void RequestLlInfoEventHandler(object sender);

        public event RequestLlInfoEventHandler RequestLlInfo;

        private readonly ObservableCollection<MapObject> _items = new ObservableCollection<MapObject>();
        // Image index 0 marks a load-line zone; only those items offer the load-line details.
        private readonly List<MapObject> _loadlineItems = new List<MapObject>();

        public MapLocationProperties()
        {
            InitializeComponent();
            lbItems.ItemsSource = _items;
        }

        public GeoPoint SelectedLocation
        {
            set
            {
                tbLocation.Text = "Position: " + AsciiPositionService.GetLatAndLonAsciiText(value.LatGeodetic.Degrees, value.Lon.Degrees);
            }
        }

        public void AddLocationItem(int imgIndex, string title, string category, string description)
        {
            var item = new MapObject(imgIndex, title, category, description);
            _items.Add(item);
            if (imgIndex == 0)
                _loadlineItems.Add(item);
        }

        public void SelectFirstItem()
        {
            // With no items the index is coerced back to -1.
            lbItems.SelectedIndex = 0;
        }

        private void LbItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnLlInfo.IsEnabled = _loadlineItems.Contains(lbItems.SelectedItem as MapObject);
        }

        private void BtnLlInfoClick(object sender, RoutedEventArgs e)
        {
            if (RequestLlInfo != null)
                RequestLlInfo(this);
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
