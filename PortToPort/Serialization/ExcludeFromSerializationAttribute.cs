using System;

namespace PortToPort.Serialization
{
    /// <summary>
    /// Excludes property/field from serialization.
    /// </summary>
    /// <remarks>
    /// This attribute exists as <code>Newtonsoft.Json.JsonIgnoreAttribute</code> cannot be used in context-sensitive way
    /// (e.g. ignore serialization for a daabase, but not for JSON in GM).
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class ExcludeFromSerializationAttribute : Attribute
    {
        /// <summary>
        /// Takes no arguments; its presence alone marks the property.
        /// </summary>
        public ExcludeFromSerializationAttribute()
        {
        }
    }
}
