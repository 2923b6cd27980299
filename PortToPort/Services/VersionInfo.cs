using System.Reflection;

namespace PortToPort.Services
{
    /// <summary>
    /// The program's own version, as shown in reports.
    /// </summary>
    internal static class VersionInfo
    {
        public static string GetAssemblyFileVersion()
        {
            return typeof(VersionInfo).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
        }
    }
}
