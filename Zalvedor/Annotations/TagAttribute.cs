using System;

namespace Annotations
{
    /// <summary>
    /// A marker with no meaning at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class TagAttribute : Attribute
    {
    }
}
