using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PortToPort.UserControls
{
    /// <summary>
    /// Lists the saved layouts, one file "&lt;name&gt;.xml" each in LayoutFolder, and renames or
    /// deletes them. The host hooks CloseButton.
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
            if (lbLayouts.SelectedItem != null)
                tbNewName.Text = (string)lbLayouts.SelectedItem;
            UpdateRenameButton();
        }

        private void TbNewNameTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateRenameButton();
        }

        private void UpdateRenameButton()
        {
            btnRename.IsEnabled = lbLayouts.SelectedItem != null && tbNewName.Text.Trim().Length > 0 &&
                                  tbNewName.Text.Trim() != (string)lbLayouts.SelectedItem;
        }

        private void BtnRenameClick(object sender, RoutedEventArgs e)
        {
            var oldName = (string)lbLayouts.SelectedItem;
            var newName = tbNewName.Text.Trim();

            if (newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("A layout name cannot contain any of these characters: \\ / : * ? \" < > |", "Maintain Layouts",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Names differing only in case would be the same file on Windows, so they count as taken
            // unless it is the layout being renamed.
            if (LayoutNames.Any(n => n != oldName && string.Equals(n, newName, StringComparison.CurrentCultureIgnoreCase)))
            {
                MessageBox.Show("A layout with this name already exists.", "Maintain Layouts",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            File.Move(LayoutFile(oldName), LayoutFile(newName));
            LayoutsChanged = true;
            DisplayLayouts();
            lbLayouts.SelectedItem = newName;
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
