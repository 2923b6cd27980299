/*
 * Window that hosts the ucMaintainLayouts control and passes its folder, names and change flag
 * through to the caller. Set LayoutFolder before showing the window, since loading displays the
 * layouts and wires the control's close button.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace PortToPort.Forms
{
    /// <summary>
    /// Interaction logic for MaintainLayouts.xaml
    /// </summary>
    public partial class MaintainLayouts : Window
    {
        public MaintainLayouts()
        {
            InitializeComponent();
        }

        public String LayoutFolder
        {
            get { return ucMaintainLayouts.LayoutFolder; }
            set { ucMaintainLayouts.LayoutFolder = value; }
        }

        public List<String> LayoutNames
        {
            get { return ucMaintainLayouts.LayoutNames; }
        }

        public bool LayoutsChanged
        {
            get { return ucMaintainLayouts.LayoutsChanged; }
        }

        private void  Window_Loaded(object sender, RoutedEventArgs e)
        {
            ucMaintainLayouts.DisplayLayouts();
            ucMaintainLayouts.CloseButton.Click += BtnCloseClick;
        }

        void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            // This is always true, so DialogResult does not show whether layouts changed;
            // LayoutsChanged carries that.
            DialogResult = true;
            Close();
        }
    }
}
