/*
 * Loads one byte array from a manifest resource of the executing assembly and serves typed reads
 * from it at byte offsets that callers supply. The static constructor decodes the resource name
 * from Base64 text as UTF-8, opens that resource stream and passes it to
 * ResourceDecompressor.Decompress, so every read method sees the same array. ReadInt, ReadLong,
 * ReadFloat and ReadDouble use BitConverter, which follows the machine's byte order. CopyBlock
 * reads a variable-length count and then copies that many raw bytes.
 */
using System;
using System.IO;
using System.Reflection;

namespace Annotations
{
    internal class EmbeddedResource
    {
        internal static readonly byte[] payload;
        internal readonly int tag;
        static EmbeddedResource()
        {
            if (payload == null)
            {
				var resourceName = "Q2hlcnNvZnQuQ29yZS5HZW8uTGVnYWN5JQ==";
				var nameBytes = Convert.FromBase64String(resourceName);
				resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				Stream assemblyResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				payload = ResourceDecompressor.Decompress(97L, assemblyResourceStream);
            }
        }
        internal static int ReadInt(int offset)
        {
            return BitConverter.ToInt32(payload, offset);
        }

        internal static long ReadLong(int offset)
        {
            return BitConverter.ToInt64(payload, offset);
        }

        internal static float ReadFloat(int offset)
        {
            return BitConverter.ToSingle(payload, offset);
        }
        internal static double ReadDouble(int offset)
        {
            return BitConverter.ToDouble(payload, offset);
        }
        internal static void CopyBlock(Array array, int offset)
        {
            int count = 0;
            // Top bit clear means a one-byte count from 0 to 127; for example, 0x05 gives 5.
            if ((payload[offset] & 0x80) == 0)
            {
                count = payload[offset];
                offset++;
            }
            else if ((payload[offset] & 0x40) == 0)
            {
                count = (payload[offset] & ~0x80) << 8;
                count |= payload[offset + 1];
                offset += 2;
            }
            else
            {
                count = (payload[offset] & ~0xC0) << 24;
                count |= payload[offset + 1] << 16;
                count |= payload[offset + 2] << 8;
                count |= payload[offset + 3];
                offset += 4;
            }
            // The count is in bytes, not elements, and copying always starts at index 0 of the
            // target array; a zero count copies nothing.
            if (count <= 0)
                return;
            Buffer.BlockCopy(payload, offset, array, 0, count);
        }

    }
}
