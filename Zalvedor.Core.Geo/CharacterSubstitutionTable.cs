using System;
using System.Collections.Generic;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// The spellings a position parser accepts for each token. Letters match in either case, and
    /// the longest spelling is listed first so it wins.
    /// </summary>
    public class CharacterSubstitutionTable
    {
        public enum CharacterTableType
        {
            /// <summary>Every spelling below is accepted.</summary>
            AcceptsAnything
        }

        public enum TokenType
        {
            TokSpace,
            TokLat,
            TokLon,
            TokLatLonSep,
            TokN,
            TokS,
            TokE,
            TokW,
            TokMinus,
            TokDegree,
            TokMinute,
            TokSecond,
            TokAngleComponentSep,
            TokDecimal
        }

        private readonly Dictionary<TokenType, string[]> spellings;

        public CharacterSubstitutionTable(CharacterTableType t)
        {
            spellings = new Dictionary<TokenType, string[]>
            {
                [TokenType.TokLat] = new[] { "latitude", "lat" },
                [TokenType.TokLon] = new[] { "longitude", "long", "lon" },
                [TokenType.TokLatLonSep] = new[] { ",", ";", "/" },
                [TokenType.TokN] = new[] { "N" },
                [TokenType.TokS] = new[] { "S" },
                [TokenType.TokE] = new[] { "E" },
                [TokenType.TokW] = new[] { "W" },
                [TokenType.TokMinus] = new[] { "-", "\u2212" },
                [TokenType.TokDegree] = new[] { "deg", "\u00B0", "\u00BA", "\u02DA" },
                [TokenType.TokMinute] = new[] { "'", "\u2032", "\u2019" },
                [TokenType.TokSecond] = new[] { "''", "\"", "\u2033", "\u201D" },
                [TokenType.TokAngleComponentSep] = new[] { ":" },
                [TokenType.TokDecimal] = new[] { "." },
            };
        }

        /// <summary>
        /// Consumes the token at ix when it is there, moving ix past it. TokSpace takes a whole
        /// run of white space.
        /// </summary>
        public bool GetToken(TokenType tt, string input, ref int ix)
        {
            if (tt == TokenType.TokSpace)
            {
                int start = ix;
                while (ix < input.Length && char.IsWhiteSpace(input[ix]))
                    ix++;
                return ix > start;
            }
            foreach (var spelling in spellings[tt])
            {
                if (string.Compare(input, ix, spelling, 0, spelling.Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ix += spelling.Length;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Consumes a hemisphere letter at ix and returns which, or null when none is there.
        /// </summary>
        public TokenType? GetNSEW(string input, ref int ix)
        {
            foreach (var tt in new[] { TokenType.TokN, TokenType.TokS, TokenType.TokE, TokenType.TokW })
            {
                if (GetToken(tt, input, ref ix))
                    return tt;
            }
            return null;
        }
    }
}
