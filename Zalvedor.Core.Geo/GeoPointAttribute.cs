using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Marks a type as a geographic position.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class GeoPointAttribute : Attribute
    {
    }
}
