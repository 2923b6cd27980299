/*
 * Dialog that asks for a layout name and reports through DialogResult whether the caller should
 * use the name read back from LayoutName. Callers fill CurrentLayoutNames before showing it. OK is
 * enabled only while the text box holds text, and it asks for confirmation before accepting a
 * listed name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace PortToPort.Forms
{
    /// <summary>
    /// Interaction logic for GetLayoutName.xaml
    /// </summary>
    public partial class GetLayoutName : Window
    {
        private List<string> _currentLayoutNames;

        public GetLayoutName()
        {
            InitializeComponent();
        }

        public string LayoutName
        {
            get { return tbLayoutName.Text; }
            set { tbLayoutName.Text = value; }
        }

        public List<string> CurrentLayoutNames
        {
            get
            {
                // Created on first use with capacity 20, so callers can add names without
                // supplying a list.
                if (_currentLayoutNames == null)
                    _currentLayoutNames = new List<string>(20);

                return _currentLayoutNames;
            }
        }

        private void TbLayoutNameTextChanged(object sender, TextChangedEventArgs e)
        {
            btnOk.IsEnabled = !String.IsNullOrEmpty(tbLayoutName.Text);
        }

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            // The typed text is lowered before the lookup, so a match needs the listed names
            // stored in lower case.
            if (CurrentLayoutNames.Contains(tbLayoutName.Text.ToLower()))
            {
                if (MessageBox.Show("A layout with this name is already in use, Continue?", "Save Layout",
                        MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                    return;
            }

            DialogResult = true;
            Close();
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
