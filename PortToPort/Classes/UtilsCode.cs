using System.ComponentModel;
using System.Windows;

namespace PortToPort.Classes
{
    /// <summary>
    /// Small helpers shared by the screens.
    /// </summary>
    internal static class UtilsCode
    {
        /// <summary>
        /// True while a XAML designer hosts the control, so run-time work can be skipped.
        /// </summary>
        public static bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
