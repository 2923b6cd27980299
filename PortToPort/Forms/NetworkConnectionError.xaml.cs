/*
 * Dialog owned by the passed window. Close sets DialogResult false, which WPF only allows when the
 * window was opened with ShowDialog.
 */
namespace PortToPort.Forms
{
    using System.Windows;

    public partial class NetworkConnectionError
    {
        public NetworkConnectionError(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        public void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
