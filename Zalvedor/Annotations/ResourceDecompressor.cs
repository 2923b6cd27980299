using System;
using System.IO;

namespace Annotations
{
    /// <summary>
    /// Unpacks the stored numbers for EmbeddedResource. The resource is not in the source, so
    /// this always fails.
    /// </summary>
    internal static class ResourceDecompressor
    {
        internal static byte[] Decompress(long key, Stream stream)
        {
            throw new NotSupportedException("hidden constant: resource not available");
        }
    }
}
