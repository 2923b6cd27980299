using PortToPort.Model;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using PortToPort.Services;
using PortToPort.Classes;
using System.Collections.Generic;

namespace PortToPort.UserControls
{
    /// <summary>
    /// UcVoyageGrid.xaml
    /// </summary>
    public partial class UcVoyageGrid : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public UcVoyageGrid()
        {
            DataContext = this;
            InitializeComponent();
            VoyageService.VoyageHasChanged += VoyageService_VoyageHasChanged;

            // Columns are matched by header text, so renaming a header stops that column from
            // being hidden.
            if (ProjectConfiguration.IsBralalor)
            {
                var unneededGridCols = new List<string>
                {
                    "Arrival", 
                    "In Port", 
                    "Etd", 
                    "Distance", 
                    "Speed", 
                    "SteamingTime", 
                    "Eta"
                };
                
                foreach (var col in radGridViewVoyage.Columns)
                {
                    if (unneededGridCols.Contains(col.Header.ToString()))
                    {
                        col.IsVisible = false;
                    }
                }
            }
        }
        


        /// <summary>
        /// Uses the e argument within VoyageHasChanged.
        /// </summary>
        /// <param name="e">
        /// Passed on to Reset.
        /// </param>
        private void VoyageService_VoyageHasChanged(object sender, VoyageChangeArgs e)
        {
            Reset(e);
        }

        /// <summary>
        /// Rebuilds the rows from the voyage and selects the root leg when the given reason is Calculated.
        /// </summary>
        private void Reset(VoyageChangeArgs e)
        {
            var rows = new ObservableCollection<VoyageGridRowViewModel>();
            // A legless voyage gets an empty collection, which clears the grid.
            if (VoyageService.Voyage.Legless)
            {
                radGridViewVoyage.ItemsSource = rows;
                return;
            }
            // Row 0 is always the whole voyage, so the first leg sits at index 1.
            rows.Add(new VoyageGridRowViewModel(VoyageService.Voyage.VoyageDurationItem));
            foreach (VoyageLeg leg in VoyageService.Voyage)
            {
                rows.Add(new VoyageGridRowViewModel(leg.VoyageDurationItem));
            }
            radGridViewVoyage.ItemsSource = rows;
            // e may be null; only a Calculated change moves the selection back to the whole-voyage
            // row.
            if (e != null && e.Reason == VoyageChangeReason.Calculated)
            {
                SelectRootLeg();
            }
        }

        /// <summary>
        /// When the selected item is changed, if it is the whole voyage info it will fire VoyageSelected otherwise VoyagePanelLegSelected.
        /// </summary>
        private void RadGridViewVoyageSelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            if (radGridViewVoyage.SelectedItems.Count == 0)
            {
                return;
            }
            
            // With fewer than two ports, no selection event is raised.
            if (VoyageService.Voyage.Ports.Count < 2)
            {
                return;
            }

            // Only the first selected row is used.
            var item = (VoyageGridRowViewModel) radGridViewVoyage.SelectedItems[0];
            if (item.IsWholeVoyage)
            {
                VoyageService.RaiseVoyageSelected();
                return;
            }
            VoyageService.RaiseVoyagePanelLegSelected(item.VoyageLeg);
        }
        
        // Interfacing

        /// <summary>
        /// Selects row matching the root leg.
        /// </summary>
        public void SelectRootLeg()
        {
            if (radGridViewVoyage.Items != null && radGridViewVoyage.Items.Count > 0)
            {
                // Clearing first makes the selection change even when row 0 is already selected,
                // so the selection events fire again. The cleared pass returns early because
                // nothing is selected.
                radGridViewVoyage.SelectedItem = null;
                radGridViewVoyage.SelectedItem = radGridViewVoyage.Items[0];
            }
        }

        /// <summary>
        /// Select row matching a specified leg.
        /// </summary>
        /// <param name="aLeg">Row to select.</param>
        public void SelectLegNumber(int aLeg)
        {
            // aLeg is a row index counted from the whole-voyage row, not a leg number from zero.
            if (radGridViewVoyage.Items != null && radGridViewVoyage.Items.Count > 0 && radGridViewVoyage.Items.Count>aLeg)
            {
                radGridViewVoyage.SelectedItem = null;
                radGridViewVoyage.SelectedItem = radGridViewVoyage.Items[aLeg];
            }
        }
    }
}
