namespace PortToPort.Forms
{
    using System;
    using System.Windows;

    /// <summary>
    /// Shows an exception's message and its full details.
    /// </summary>
    public partial class ReportError : Window
    {
        public ReportError(Window owner)
        {
            InitializeComponent();
            // CenterOwner in the XAML needs Owner to position the window.
            Owner = owner;
        }

        public void SetContentFromException(Exception e)
        {
            tbMessage.Text = e.Message;
            // ToString holds the type, the message, inner exceptions and the stack trace.
            tbDetails.Text = e.ToString();
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
