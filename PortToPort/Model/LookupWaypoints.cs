/*
 * Holds a named waypoint with a geodetic position, free-text remarks and a packed set of 18
 * boolean attributes stored in one integer. A waypoint is built empty, from explicit values, or by
 * reading name, latitude, longitude, remarks and the flag word from a binary stream in that fixed
 * order. LookupWaypointFlags wraps the integer: each property tests, sets or clears one bit, and
 * ToString turns the set bits into one letter each. The Flags property hands out the waypoint's
 * own flags object, so changes made through it alter the waypoint itself.
 */
using System;
using System.IO;
using Zalvedor.Core.Geo;

namespace PortToPort.Model {
    public class LookupWaypoint {
        private string _wptName;
        private readonly GeoPoint _wptPos;
        /// <summary>
        /// Readonly fixes only the reference; the bits inside can still change through Flags.
        /// </summary>
        private readonly LookupWaypointFlags _wptFlags;
        private string _wptRemarks;

        /// <summary>
        /// Only the flags are initialised, to zero with no bits set; name, remarks and position
        /// stay unassigned.
        /// </summary>
        public LookupWaypoint() {
            _wptFlags = new LookupWaypointFlags(0);
        }

        /// <summary>
        /// Reads a string, a double, a double, a string and an Int32 in that order; a writer must
        /// emit them in exactly this order, or every later field is read from the wrong bytes.
        /// </summary>
        public LookupWaypoint(BinaryReader rdr) {
            _wptName = rdr.ReadString();
            // C# evaluates arguments left to right, so the first double read is the latitude and
            // the second the longitude.
            _wptPos = GeoPoint.FromGeodetic(rdr.ReadDouble(), rdr.ReadDouble());
            _wptRemarks = rdr.ReadString();
            _wptFlags = new LookupWaypointFlags(rdr.ReadInt32());
            // A warning bit without any remark text is dropped, so a loaded waypoint never reports
            // IsWarning with null or empty remarks; for example, stored flags 9 with empty remarks
            // become 1.
            if (_wptFlags.IsWarning && string.IsNullOrEmpty(_wptRemarks)) {
                _wptFlags.IsWarning = false;
            }
        }

        /// <summary>
        /// Flags are taken as given, so unlike the stream constructor this keeps a warning bit even
        /// when aRemarks is empty.
        /// </summary>
        public LookupWaypoint(string aName, double aLat, double aLon, int aFlags, string aRemarks) {
            _wptName = aName;
            _wptPos = GeoPoint.FromGeodetic(aLat, aLon);
            _wptFlags = new LookupWaypointFlags(aFlags);
            _wptRemarks = aRemarks;
        }

        public GeoPoint Position {
            get { return _wptPos; }
        }

        public LookupWaypointFlags Flags {
            get { return _wptFlags; }
        }

        public string Name {
            get { return _wptName; }
            set { _wptName = value; }
        }

        public string Remarks {
            get { return _wptRemarks; }
            set { _wptRemarks = value; }
        }

        /// <summary>
        /// A null name or null remarks join as empty text, and the flags appear in their letter
        /// form from LookupWaypointFlags.ToString.
        /// </summary>
        public override string ToString() {
            return _wptName + " " + Position + " " + _wptFlags + " " + _wptRemarks;
        }
    }

    /// <summary>
    /// Mutable wrapper over an int whose low 18 bits each carry one attribute, from bit 0 (value 1,
    /// IsGC) up to bit 17 (value 131072, IsHiddenWaypoint).
    /// </summary>
    public class LookupWaypointFlags {
        private int _mFlags;

        public LookupWaypointFlags(int iFlags) {
            _mFlags = iFlags;
        }

        /// <summary>
        /// Gives raw access to the whole word, including any bits above the 18 named ones.
        /// </summary>
        public int AsInt32 {
            get { return _mFlags; }
            set { _mFlags = value; }
        }

        /// <summary>
        /// Every flag property follows this pattern: the getter masks one power of two, and the
        /// setter ORs it in for true or ANDs with its complement for false, leaving all other bits
        /// untouched.
        /// </summary>
        public bool IsGC {
            get { return ((_mFlags & 1) == 1); }
            set {
                if (value) {
                    _mFlags |= 1;
                }
                else {
                    _mFlags &= ~1;
                }
            }
        }
        public bool IsCpRp {
            get { return ((_mFlags & 2) == 2); }
            set {
                if (value) {
                    _mFlags |= 2;
                }
                else {
                    _mFlags &= ~2;
                }
            }
        }
        public bool IsPort {
            get { return ((_mFlags & 4) == 4); }
            set {
                if (value) {
                    _mFlags |= 4;
                }
                else {
                    _mFlags &= ~4;
                }
            }
        }
        public bool IsWarning {
            get { return ((_mFlags & 8) == 8); }
            set {
                if (value) {
                    _mFlags |= 8;
                }
                else {
                    _mFlags &= ~8;
                }
            }
        }
        public bool IsEnv1 {
            get { return ((_mFlags & 16) == 16); }
            set {
                if (value) {
                    _mFlags |= 16;
                }
                else {
                    _mFlags &= ~16;
                }
            }
        }
        public bool IsEnv2 {
            get { return ((_mFlags & 32) == 32); }
            set {
                if (value) {
                    _mFlags |= 32;
                }
                else {
                    _mFlags &= ~32;
                }
            }
        }
        public bool IsEnv3 {
            get { return ((_mFlags & 64) == 64); }
            set {
                if (value) {
                    _mFlags |= 64;
                }
                else {
                    _mFlags &= ~64;
                }
            }
        }
        public bool IsEnv4 {
            get { return ((_mFlags & 128) == 128); }
            set {
                if (value) {
                    _mFlags |= 128;
                }
                else {
                    _mFlags &= ~128;
                }
            }
        }
        public bool HasDraftRestiction {
            get { return ((_mFlags & 256) == 256); }
            set {
                if (value) {
                    _mFlags |= 256;
                }
                else {
                    _mFlags &= ~256;
                }
            }
        }
        public bool HasAirDraftRestiction {
            get { return ((_mFlags & 512) == 512); }
            set {
                if (value) {
                    _mFlags |= 512;
                }
                else {
                    _mFlags &= ~512;
                }
            }
        }
        public bool HasWidthRestiction {
            get { return ((_mFlags & 1024) == 1024); }
            set {
                if (value) {
                    _mFlags |= 1024;
                }
                else {
                    _mFlags &= ~1024;
                }
            }
        }
        public bool IsSp {
            get { return ((_mFlags & 2048) == 2048); }
            set {
                if (value) {
                    _mFlags |= 2048;
                }
                else {
                    _mFlags &= ~2048;
                }
            }
        }
        public bool IsFixed {
            get { return ((_mFlags & 4096) == 4096); }
            set {
                if (value) {
                    _mFlags |= 4096;
                }
                else {
                    _mFlags &= ~4096;
                }
            }
        }
        public bool IsManSpeed {
            get { return ((_mFlags & 8192) == 8192); }
            set {
                if (value) {
                    _mFlags |= 8192;
                }
                else {
                    _mFlags &= ~8192;
                }
            }
        }
        public bool IsEastOfIdl {
            get { return ((_mFlags & 16384) == 16384); }
            set {
                if (value) {
                    _mFlags |= 16384;
                }
                else {
                    _mFlags &= ~16384;
                }
            }
        }
        public bool IsWestOfIdl {
            get { return ((_mFlags & 32768) == 32768); }
            set {
                if (value) {
                    _mFlags |= 32768;
                }
                else {
                    _mFlags &= ~32768;
                }
            }
        }
        public bool IsPassingPort {
            get { return ((_mFlags & 65536) == 65536); }
            set {
                if (value) {
                    _mFlags |= 65536;
                }
                else {
                    _mFlags &= ~65536;
                }
            }
        }
        public bool IsHiddenWaypoint {
            get { return ((_mFlags & 131072) == 131072); }
            set {
                if (value) {
                    _mFlags |= 131072;
                }
                else {
                    _mFlags &= ~131072;
                }
            }
        }

        /// <summary>
        /// Builds the text in two passes over the same 18 bits: the first counts the set bits to
        /// size the buffer exactly, and the second copies the matching letters.
        /// </summary>
        public override string ToString() {
            var numBits = 0;
            var bit = 1;
            // Bits 18 and above are never examined, so they add nothing to the output.
            for (var n = 0; n < 18; n++) {
                if ((_mFlags & bit) == bit) {
                    numBits++;
                }
                bit <<= 1;
            }
            var buf = new Char[numBits];
            // Character n stands for bit n, so flags 13 (bits 0, 2 and 3) render as "GP!" and 0
            // renders as an empty string.
            const string bitChars = "GCP!1234DAWSFM-+BH";
            numBits = 0;
            bit = 1;
            for (var n = 0; n < 18; n++) {
                if ((_mFlags & bit) == bit) {
                    buf[numBits++] = bitChars[n];
                }
                bit <<= 1;
            }
            return new string(buf);
        }
    }
}
