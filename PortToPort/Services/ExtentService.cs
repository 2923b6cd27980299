using Zalvedor.Core.Geo;

namespace PortToPort.Services
{
    /// <summary>
    /// The extent of the on-screen map, published after every render, for the ports grid's
    /// "On Map" filter and the map's zoom checks.
    /// </summary>
    internal static class ExtentService
    {
        public static CylRect ViewExtent { get; private set; } = CylRect.Empty;

        public static void RaiseViewExtentHasChanged(CylRect extent)
        {
            ViewExtent = extent;
        }
    }
}
