using System;

namespace Annotations
{
    /// <summary>
    /// Reader of constants packed into a resource that is not in the source. The values are
    /// hidden, so every read fails.
    /// </summary>
    internal static class PackedData
    {
        public static double ReadDouble(int offset)
            => throw new NotSupportedException("hidden constant: resource not available");
    }
}
