namespace PortToPort.Classes
{
    /// <summary>
    /// The build flavour: the desktop program unless the build defines BRALALOR.
    /// </summary>
    internal static class ProjectConfiguration
    {
#if BRALALOR
        public static bool IsBralalor => true;
#else
        public static bool IsBralalor => false;
#endif
    }
}
