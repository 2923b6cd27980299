using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PortToPort.UserControls
{
    /// <summary>
    /// Lists the saved layouts, one file "&lt;name&gt;.xml" each in LayoutFolder, and deletes
    /// them. The host hooks CloseButton.
    /// </summary>
    public partial class UcMaintainLayouts : UserControl
    {
        private const string LayoutFileExtension = ".xml";

        public UcMaintainLayouts()
        {
            InitializeComponent();
        }

        public string LayoutFolder { get; set; }

        /// <summary>
        /// The layout names as listed, without the file extension.
        /// </summary>
        public List<string> LayoutNames { get; } = new List<string>();

        public bool LayoutsChanged { get; private set; }

        public void DisplayLayouts()
        {
            LayoutNames.Clear();
            // A folder not yet created holds no layouts.
            if (Directory.Exists(LayoutFolder))
                LayoutNames.AddRange(Directory.GetFiles(LayoutFolder, "*" + LayoutFileExtension)
                    .Select(Path.GetFileNameWithoutExtension)
                    .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase));

            lbLayouts.ItemsSource = null;
            lbLayouts.ItemsSource = LayoutNames;
        }

        private string LayoutFile(string name)
        {
            return Path.Combine(LayoutFolder, name + LayoutFileExtension);
        }

        private void LbLayoutsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnDelete.IsEnabled = lbLayouts.SelectedItem != null;
        }

        private void BtnDeleteClick(object sender, RoutedEventArgs e)
        {
            var name = (string)lbLayouts.SelectedItem;

            if (MessageBox.Show($"Delete the layout \"{name}\"?", "Maintain Layouts",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            File.Delete(LayoutFile(name));
            LayoutsChanged = true;
            DisplayLayouts();
        }
    }
}
