/*
 * Unit tests for the comma-separated authentication string parser and for the pooling,
 * interned-string and span helpers of the core library. Each authentication test checks both the
 * fields read and the text written back, so a change to either side of the format shows up as a
 * round-trip failure. The memory tests check reuse and capacity by object identity rather than by
 * value. No state is shared between tests.
 */
using System;
using System.Buffers;
using DALRIVIO.Utilities.AuthenticationData;
using Xunit;
using Zalvedor.Core;
using Zalvedor.Core.Memory;

namespace PortToPort.Tests
{
    /// <summary>
    /// The layout is chosen by field count and prefix: five fields, six with an app version, or
    /// seven after the prefix with an email field. The format written back by ToString can differ
    /// from the one read.
    /// </summary>
    public class AuthenticationDataStringTests
    {
        [Fact]
        public void FivePartReadsFieldsAndWritesBackTheSame()
        {
            // The fifth field is read day first, in day/month/year order.
            var a = new AuthenticationDataString("AUTH,APP,Jane Smith,Acme Shipping,31/12/2027");
            Assert.Equal(AuthenticationDataStringFormat.FivePart, a.Format);
            Assert.True(a.HasValidFormat);
            Assert.Equal(("AUTH", "APP", "Jane Smith", "Acme Shipping"), (a.AuthenticationKey, a.ApplicationKey, a.UserName, a.CompanyName));
            Assert.Equal(new DateTime(2027, 12, 31), a.ExpiryDate);
            Assert.False(a.HasEmailAddress);
            Assert.Equal("AUTH,APP,Jane Smith,Acme Shipping,31/12/2027", a.ToString());
        }

        [Fact]
        public void SixPartBeforeVersionTwoIsWrittenAsSevenPart()
        {
            var six = new AuthenticationDataString("AUTH,APP,Jane,Acme,01/02/2027,1.5.0.0");
            Assert.Equal(AuthenticationDataStringFormat.SixPart, six.Format);
            Assert.Equal(new Version(1, 5, 0, 0), six.AppVersion);
            Assert.Equal(new DateTime(2027, 2, 1), six.ExpiryDate);
            // A six-part string whose version is below 2 is written back in the prefixed
            // seven-part layout with an empty trailing email field. A version 2 string is written
            // back exactly as read.
            Assert.Equal(AuthenticationDataStringFormat.SevenPartWithMagicPrefix, six.EmittedFormat);
            Assert.Equal("`$`$`$AUTH,APP,Jane,Acme,01/02/2027,1.5.0.0,", six.ToString());

            var v2 = new AuthenticationDataString("AUTH,APP,Jane,Acme,01/02/2027,2.0.0.0");
            Assert.Equal("AUTH,APP,Jane,Acme,01/02/2027,2.0.0.0", v2.ToString());
        }

        [Fact]
        public void SevenPartUnescapesAndRoundTrips()
        {
            // A tilde before a comma keeps that comma inside the field, and a doubled tilde stands
            // for one tilde. ToString escapes again, so the same text comes back and parses to the
            // same fields.
            var text = "`$`$`$AUTH,APP,Smith~, Jane,Acme ~~ Co,01/02/2027,3.1.0.0,jane@acme.example";
            var a = new AuthenticationDataString(text);
            Assert.Equal(AuthenticationDataStringFormat.SevenPartWithMagicPrefix, a.Format);
            Assert.Equal("Smith, Jane", a.UserName);
            Assert.Equal("Acme ~ Co", a.CompanyName);
            Assert.Equal("jane@acme.example", a.EmailAddress);
            Assert.Equal(new Version(3, 1, 0, 0), a.AppVersion);
            Assert.Equal(text, a.ToString());
            var again = new AuthenticationDataString(a.ToString());
            Assert.Equal((a.UserName, a.CompanyName, a.ExpiryDate), (again.UserName, again.CompanyName, again.ExpiryDate));
        }

        [Fact]
        public void MalformedStringsAreInvalid()
        {
            // A bad date or version leaves the format invalid, and such a string writes as empty
            // text. A wrong field count makes ToString throw instead, with or without the prefix.
            Assert.False(new AuthenticationDataString("AUTH,APP,Jane,Acme,not a date").HasValidFormat);
            Assert.Equal("", new AuthenticationDataString("AUTH,APP,Jane,Acme,not a date").ToString());
            Assert.False(new AuthenticationDataString("AUTH,APP,Jane,Acme,01/02/2027,x.y").HasValidFormat);
            var wrongCount = new AuthenticationDataString("A,B,C");
            Assert.Equal(AuthenticationDataStringFormat.InvalidSevenPartWrongLength, wrongCount.Format);
            Assert.False(wrongCount.HasValidFormat);
            Assert.Throws<Exception>(() => wrongCount.ToString());
            Assert.Equal(AuthenticationDataStringFormat.InvalidSevenPartWrongLength, new AuthenticationDataString("`$`$`$A,B,C,D,01/02/2027,1.0").Format);
        }
    }

    public class CoreMemoryTests
    {
        [Fact]
        public void ObjectPoolReusesFreedItemsAndAllocatesWhenEmpty()
        {
            var made = 0;
            // The pool holds at most 2 items and its factory counts creations. Freed items come
            // back in the order they were freed here, and the third Free is discarded because the
            // pool is full. The Allocate after the pool empties calls the factory again, taking
            // the count to 3.
            var pool = new ObjectPool<object>(() => { made++; return new object(); }, 2);
            var a = pool.Allocate();
            var b = pool.Allocate();
            Assert.Equal(2, made);
            pool.Free(a);
            pool.Free(b);
            pool.Free(new object()); // pool full: dropped
            Assert.Same(a, pool.Allocate());
            Assert.Same(b, pool.Allocate());
            pool.Allocate();
            Assert.Equal(3, made);
        }

        [Fact]
        public void PooledArrayRentsAtLeastTheSizeAndReturnsOnce()
        {
            var pool = ArrayPool<int>.Create();
            // Disposing twice returns the buffer to the pool only once and clears Owner. The next
            // Rent of that size hands back the very same array.
            var rented = pool.RentSafe(100);
            Assert.True(rented.Length >= 100);
            var buffer = rented.GetBuffer();
            rented.Dispose();
            rented.Dispose();
            Assert.Null(rented.Owner);
            Assert.Same(buffer, pool.Rent(100));
        }

        [Fact]
        public void AutoInternedStringsCompareByInternedReference()
        {
            // A string built at run time and a span compare equal and hash alike because both end
            // up interned. FromAlreadyInterned skips interning, so an uninterned string compares
            // unequal to the created value.
            AutoInternedString a = new string(new[] { 'p', 'o', 'r', 't' });
            AutoInternedString b = "port".AsSpan();
            Assert.True(a == b);
            Assert.True(a == "port");
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(AutoInternedString.FromAlreadyInterned(new string('x', 3)) == AutoInternedString.Create("xxx"));
            Assert.Same(AutoInternedString.Empty.ToString(), ((AutoInternedString)ReadOnlySpan<char>.Empty).ToString());
        }

        [Fact]
        public void SpanExtensionsConvertHexAndAscii()
        {
            // Hex output is lowercase and parsing accepts either case. The span overload needs two
            // characters per byte: 4 bytes need 8, so 7 throws.
            var bytes = new byte[] { 0x00, 0x1F, 0xA0, 0xFF };
            Assert.Equal("001fa0ff", bytes.GetBytesAsHex());
            Assert.Equal(bytes, "001FA0ff".GetHexAsBytes());
            Span<byte> ascii = stackalloc byte[8];
            bytes.AsSpan().GetBytesAsHex(ascii);
            Assert.Equal("001fa0ff", System.Text.Encoding.ASCII.GetString(ascii));
            Assert.Throws<ArgumentException>(() => bytes.AsSpan().GetBytesAsHex(new char[7]));
            var dest = new byte[6];
            // Writing starts at offset 2 and returns the 3 bytes written; all other bytes stay
            // zero.
            Assert.Equal(3, "abc".WriteAsciiBytes(dest, 2));
            Assert.Equal(new byte[] { 0, 0, (byte)'a', (byte)'b', (byte)'c', 0 }, dest);
            ReadOnlySpan<byte> utf8 = "42,7"u8;
            // Split returns the bytes before the first comma and puts the remainder in rest, and
            // each part parses as an integer.
            Assert.Equal(42, utf8.Split((byte)',', out var rest).ParseInteger());
            Assert.Equal(7, rest.ParseInteger());
        }
    }
}
