using System;

namespace Annotations
{
    /// <summary>
    /// Reader for the stored texts. The texts are not in the source, so every read fails.
    /// </summary>
    internal static class EmbeddedStringReader
    {
        internal static string ReadString(int id)
        {
            throw new NotSupportedException("hidden constant: resource not available");
        }
    }
}
