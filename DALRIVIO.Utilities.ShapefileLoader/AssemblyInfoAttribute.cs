using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("DALRIVIO.Utilities.ShapefileLoader")]
[assembly: AssemblyDescription("")]
[assembly: Guid("9c6d6829-66e5-49eb-80b9-d20e7d0402ac")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

namespace DALRIVIO.Utilities.ShapefileLoader
{
    /// <summary>
    /// The constructor ignores its string, so the attribute carries no data.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) {} }
}
