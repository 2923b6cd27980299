using System;
using System.Globalization;
using System.Buffers.Text;
namespace Zalvedor.Core
{
	public static partial class SpanExtensions
	{
		public static int ParseInteger(this ReadOnlySpan<byte> span)
		{
			// Only a leading number is parsed and the consumed count is dropped, so trailing bytes
			// are ignored. An empty span throws.
			if (!Utf8Parser.TryParse(span, out int val, out _)) throw new FormatException();
			return val;
		}
		public static ReadOnlySpan<T> Split<T>(this ReadOnlySpan<T> span, T delimiter, out ReadOnlySpan<T> rest) where T : IEquatable<T>
		{
			int i = 0;
			while (i < span.Length)
			{
				var element = span[i];
				if (element.Equals(delimiter))
				{
					// A delimiter as the last element gives an empty rest, the same as when no
					// delimiter is found.
					rest = i + 1 < span.Length ? span.Slice(i + 1) : ReadOnlySpan<T>.Empty;
					return span.Slice(0, i);
				}
				i += 1;
			}
			rest = ReadOnlySpan<T>.Empty;
			return span;
		}
		/// <summary>
		/// Only an empty span yields the default; whitespace still goes to double.Parse, which uses
		/// the current culture.
		/// </summary>
		public static double ParseDouble(this ReadOnlySpan<char> span, double @default = double.NaN) => (!span.IsEmpty) ? double.Parse(span.ToString()) : @default;
		public static int ParseInt(this ReadOnlySpan<char> span, int @default = -1) => (!span.IsEmpty) ? int.Parse(span.ToString()) : @default;
		public static DateTime? ParseDate(this ReadOnlySpan<char> span, string format) => (!span.IsEmpty) ? DateTime.ParseExact(span.ToString(), format, CultureInfo.InvariantCulture) : null;
		public static ReadOnlySpan<T> Take<T>(this ref ReadOnlySpan<T> span, int n) where T : IEquatable<T>
		{
			// If n exceeds the length, this Slice throws before the caller's span is advanced.
			var head = span.Slice(0, n);
			span = span.Slice(n);
			return head;
		}
		/// <summary>
		/// Converts hex into bytes returning a new buffer.
		/// </summary>
		public static byte[] GetHexAsBytes(this string hex) => GetHexAsBytes(hex.AsSpan());
		/// <summary>
		/// Converts hex into bytes returning a new buffer.
		/// </summary>
		public static byte[] GetHexAsBytes(this ReadOnlySpan<char> hex)
		{
			// Sized by integer halving, so an odd-length input such as "abc" gives a one-byte
			// buffer.
			var dest = new byte[hex.Length / 2];
			GetHexAsBytes(hex, dest);
			return dest;
		}
		/// <summary>
		/// Converts hex into bytes into the passed buffer. Returns the actual number of bytes consumed.
		/// </summary>
		public static int GetHexAsBytes(this string hex, Span<byte> dest) => GetHexAsBytes(hex.AsSpan(), dest);
		/// <summary>
		/// Converts hex into bytes into the passed buffer. Returns the actual number of bytes consumed.
		/// </summary>
		public static int GetHexAsBytes(this ReadOnlySpan<char> hex, Span<byte> dest)
		{
			var byteCount = hex.Length;
			if (dest.Length < (byteCount / 2)) throw new ArgumentException();
			// Reads pairs from the left, so an odd trailing char is skipped, and byteCount / 2
			// rounds down. For "1F" this gives 1 * 16 + 15 = 31; "0a1" writes one byte and returns
			// 1.
			for (var i = 0; i < (byteCount - 1); i += 2) dest[i / 2] = (byte)(GetHexValue((byte)hex[i]) * 16 + GetHexValue((byte)hex[i + 1]));
			return byteCount / 2;
		}
		private static byte GetHexValue(byte val)
		{
			// Both cases are accepted; anything outside 0-9, A-F and a-f throws.
			if (val >= '0' && val <= '9') return (byte)(val - '0');
			else if (val >= 'A' && val <= 'F') return (byte)(10 + (val - 'A'));
			else if (val >= 'a' && val <= 'f') return (byte)(10 + (val - 'a'));
			throw new ArgumentException();
		}
		private static byte ToAsciiHex(int nibble)
		{
			// Output is lowercase, and only values 0 to 15 map.
			switch (nibble)
			{
				case 0: return (byte)'0';
				case 1: return (byte)'1';
				case 2: return (byte)'2';
				case 3: return (byte)'3';
				case 4: return (byte)'4';
				case 5: return (byte)'5';
				case 6: return (byte)'6';
				case 7: return (byte)'7';
				case 8: return (byte)'8';
				case 9: return (byte)'9';
				case 10: return (byte)'a';
				case 11: return (byte)'b';
				case 12: return (byte)'c';
				case 13: return (byte)'d';
				case 14: return (byte)'e';
				case 15: return (byte)'f';
				default: throw new FormatException("Impossible to convert to hex char.");
			}
		}
		/// <summary>
		/// Converts bytes to hex chars.
		/// </summary>
		public static string GetBytesAsHex(this byte[] bytes) => GetBytesAsHex(bytes.AsSpan());
		/// <summary>
		/// Converts bytes to hex chars.
		/// </summary>
		public static string GetBytesAsHex(this Span<byte> ba) => GetBytesAsHex((ReadOnlySpan<byte>)ba);
		/// <summary>
		/// Converts bytes to hex chars. Needs 2x bytes available space.
		/// </summary>
		public static void GetBytesAsHex(this Span<byte> ba, Span<char> asciiHexChars) => GetBytesAsHex((ReadOnlySpan<byte>)ba, asciiHexChars);
		/// <summary>
		/// Converts bytes to hex chars. Needs 2x bytes available space.
		/// </summary>
		public static void GetBytesAsHex(this Span<byte> ba, Span<byte> asciiHexBytes) => GetBytesAsHex((ReadOnlySpan<byte>)ba, asciiHexBytes);
		/// <summary>
		/// Write ascii bytes of a string.
		/// </summary>
		public static int WriteAsciiBytes(this string s, Span<byte> asciiBytes, int destOffset = 0) => WriteAsciiBytes(s.AsSpan(), asciiBytes, destOffset);
		/// <summary>
		/// Converts bytes to hex chars.
		/// </summary>
		public static string GetBytesAsHex(this ReadOnlySpan<byte> ba)
		{
			var chars = new char[ba.Length * 2];
			GetBytesAsHex(ba, chars);
			return new string(chars);
		}
		/// <summary>
		/// Converts bytes to hex chars. Needs 2x bytes available space.
		/// </summary>
		public static void GetBytesAsHex(this ReadOnlySpan<byte> ba, Span<char> asciiHexChars)
		{
			if (asciiHexChars.Length < ba.Length * 2) throw new ArgumentException();
			for (var i = 0; i < ba.Length; i++)
			{
				asciiHexChars[i * 2] = (char)ToAsciiHex(ba[i] >> 4);
				asciiHexChars[i * 2 + 1] = (char)ToAsciiHex(ba[i] & 0x0F);
			}
		}
		/// <summary>
		/// Converts bytes to hex chars as ascii bytes. Needs 2x bytes available space.
		/// </summary>
		public static void GetBytesAsHex(this ReadOnlySpan<byte> ba, Span<byte> asciiHexBytes)
		{
			if (asciiHexBytes.Length < ba.Length * 2) throw new ArgumentException();
			for (var i = 0; i < ba.Length; i++)
			{
				asciiHexBytes[i * 2] = ToAsciiHex(ba[i] >> 4);
				asciiHexBytes[i * 2 + 1] = ToAsciiHex(ba[i] & 0x0F);
			}
		}
		/// <summary>
		/// Write ascii bytes of chars at the offset. Returns the number of bytes written.
		/// </summary>
		public static int WriteAsciiBytes(this ReadOnlySpan<char> s, Span<byte> asciiBytes, int destOffset = 0) => System.Text.Encoding.ASCII.GetBytes(s, asciiBytes.Slice(destOffset));
	}
}
