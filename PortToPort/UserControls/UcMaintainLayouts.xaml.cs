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
            LayoutNames.AddRange(LayoutNamesIn(LayoutFolder));

            lbLayouts.ItemsSource = null;
            lbLayouts.ItemsSource = LayoutNames;
        }

        /// <summary>
        /// The names of the layouts saved in a folder, sorted; a folder not yet created holds none.
        /// </summary>
        internal static List<string> LayoutNamesIn(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder, "*" + LayoutFileExtension)
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        internal static string LayoutFile(string folder, string name)
        {
            return Path.Combine(folder, name + LayoutFileExtension);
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

            File.Delete(LayoutFile(LayoutFolder, name));
            LayoutsChanged = true;
            DisplayLayouts();
        }
    }
}
