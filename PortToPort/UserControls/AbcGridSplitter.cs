/*
 * Subclasses the WPF GridSplitter without adding or overriding any members.
 */
using System.Windows.Controls;

namespace PortToPort.UserControls
{
    public class AbcGridSplitter : GridSplitter
    {
    }
}
