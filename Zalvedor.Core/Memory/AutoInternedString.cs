/*
 * Wraps a string that is interned when built through the conversions or Create, so two instances
 * with the same text share one reference. Equality between two wrappers is then a reference check,
 * while comparisons with plain strings fall back to content comparison. Conversions from string
 * and from character spans route through Create; FromAlreadyInterned skips interning for callers
 * that already hold an interned reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Memory
{
    /// <summary>
    ///     A string that automatically gets interned on construction.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay(@"{_s}")]
    public struct AutoInternedString : IEquatable<AutoInternedString>, IEquatable<string>
    {
        public static readonly AutoInternedString Empty = new AutoInternedString(string.Empty);
        private readonly string _s;

        private AutoInternedString(string s)
        {
            _s = s;
        }

        public ReadOnlySpan<char> AsSpan()
        {
            return _s.AsSpan();
        }

        public int Length => _s.Length;
        
        public static implicit operator AutoInternedString(string s)
        {
            return Create(s);
        }

        public static implicit operator string(AutoInternedString s)
        {
            return s._s;
        }

        public static implicit operator AutoInternedString(ReadOnlySpan<char> s)
        {
            // An empty span maps to the shared Empty instance without allocating a string; any
            // other span is copied to a new string and then interned.
            return s.Length == 0 ? Empty : Create(s.ToString());
        }

        public static bool operator ==(AutoInternedString left, AutoInternedString right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(AutoInternedString left, AutoInternedString right)
        {
            // Each inequality operator is the negation of the matching equality operator, so the
            // two can never disagree.
            return left == right == false;
        }

        public static bool operator ==(string left, AutoInternedString right)
        {
            return left.Equals(right._s);
        }

        public static bool operator !=(string left, AutoInternedString right)
        {
            return left == right == false;
        }

        public static bool operator ==(AutoInternedString left, string right)
        {
            return left._s.Equals(right);
        }

        public static bool operator !=(AutoInternedString left, string right)
        {
            return left == right == false;
        }

        /// <summary>
        /// No interning is done here, so reference equality only holds if the caller passes a
        /// string that is already interned.
        /// </summary>
        public static AutoInternedString FromAlreadyInterned(string s)
        {
            return new AutoInternedString(s);
        }

        public static AutoInternedString Create(string s)
        {
            return new AutoInternedString(string.Intern(s));
        }

        public override string ToString()
        {
            return _s;
        }

        public override bool Equals(object obj)
        {
            return obj is AutoInternedString other ? other.Equals(this) : false;
        }

        public override int GetHashCode()
        {
            // The hash is taken from the string content, so wrappers that compare equal by
            // reference also hash equally.
            return 127813 + EqualityComparer<string>.Default.GetHashCode(_s);
        }

        public bool Equals(AutoInternedString other)
        {
            // Reference comparison is enough because interning gives equal text one shared
            // instance: creating "ab" twice yields the same reference.
            return ReferenceEquals(_s, other._s);
        }

        public bool Equals(string other)
        {
            return _s.Equals(other);
        }
    }
}
