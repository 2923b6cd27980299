/*
 * Parses and rebuilds a comma-separated authentication record that holds two keys, user and
 * company names, an expiry date, an application version and an email address. The string
 * constructor picks a format from the text's shape: a MAGIC_FIVE_PART_STRING_OPENER prefix means
 * seven '~'-escaped fields, otherwise a plain split must give five or six fields. A failure is
 * recorded in Format instead of being thrown. ToString writes the fields back in the format given
 * by EmittedFormat, which can move a six-field record to the escaped seven-field form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DALRIVIO.Utilities.AuthenticationData
{
    public class AuthenticationDataString
    {
        /// <summary>
        /// Version 0.0, used when the text has no version field and by the three-argument
        /// constructor.
        /// </summary>
        private static readonly Version VERSION_V0 = new Version();
        private static readonly Version VERSION_V2 = new Version(2, 0, 0, 0);
        /// <summary>
        /// Parsing and ToString both use this culture, so day-before-month order is the same in
        /// both directions whatever the current culture is.
        /// </summary>
        private static readonly CultureInfo expiryCulture = new CultureInfo("en-GB");
        /// <summary>
        /// Marks the escaped seven-field form; the constructor strips it before splitting and
        /// ToString adds it back in front.
        /// </summary>
        private const string MAGIC_FIVE_PART_STRING_OPENER = "`$`$`$";

        /// <summary>
        /// Sets Format to Invalid, so ToString returns an empty string and HasValidFormat is false
        /// until Format is changed.
        /// </summary>
        public AuthenticationDataString(
            string authenticationKey, string userName, string companyName
        ) : this(
            AuthenticationDataStringFormat.Invalid,
            VERSION_V0,
            authenticationKey,
            "",
            userName,
            companyName,
            "",
            DateTime.MinValue
        )
        { }

        /// <summary>
        /// Null strings become empty strings, and only a null appVersion is rejected. Format is
        /// stored as given, without checking it against the other values.
        /// </summary>
        public AuthenticationDataString(
            AuthenticationDataStringFormat format, Version appVersion,
            string authenticationKey, string applicationKey,
            string userName, string companyName, string emailAddress,
            DateTime expiryDate
        )
        {
            Format = format;
            // To aid in debugging:
            if (null == appVersion)
            {
                throw new ArgumentNullException(nameof(appVersion));
            }
            AppVersion = appVersion;

            AuthenticationKey = null != authenticationKey ? authenticationKey : "";
            ApplicationKey = null != applicationKey ? applicationKey : "";
            UserName = null != userName ? userName : "";
            CompanyName = null != companyName ? companyName : "";
            EmailAddress = null != emailAddress ? emailAddress : "";
            ExpiryDate = expiryDate;
        }

        /// <summary>
        /// Bad input never throws here. The result is reported through Format, and most failures
        /// return at once, leaving the later properties at their defaults.
        /// </summary>
        public AuthenticationDataString(string s)
        {
            if (null == s)
            {
                // Every other property stays at its default, so the strings are null rather than
                // empty.
                Format = AuthenticationDataStringFormat.PreRefactor;
                return;
            }

            string[] parts;

            if (s.StartsWith(MAGIC_FIVE_PART_STRING_OPENER, StringComparison.Ordinal))
            {
                Format = AuthenticationDataStringFormat.SevenPartWithMagicPrefix;
                parts = SplitSevenPartWithMagicPrefix(
                    s.Substring(MAGIC_FIVE_PART_STRING_OPENER.Length)
                ).ToArray();
                // The count must be exactly seven. For example, an unescaped comma inside a field
                // gives eight parts and is rejected here.
                if (parts.Length != 7)
                {
                    Format = AuthenticationDataStringFormat.InvalidSevenPartWrongLength;
                    return;
                }
                EmailAddress = parts[6];
            }
            else
            {
                // Plain forms have no escapes, so '~' is kept literally and a comma inside a field
                // changes the field count.
                var split = s.Split(new[] { ',' });
                switch (split.Length)
                {
                    case 5:
                        Format = AuthenticationDataStringFormat.FivePart;
                        EmailAddress = "";
                        break;
                    case 6:
                        Format = AuthenticationDataStringFormat.SixPart;
                        EmailAddress = "";
                        break;
                    default:
                        // Any other count, including seven plain fields, is reported with the same
                        // wrong-length format as a bad prefixed string.
                        Format = AuthenticationDataStringFormat.InvalidSevenPartWrongLength;
                        return;
                }
                parts = split;
            }
            AuthenticationKey = parts[0];
            ApplicationKey = parts[1];
            UserName = parts[2];
            CompanyName = parts[3];

            // TryParseExpiry catches only FormatException, so only that kind of parse failure
            // leads to the Invalid branch below.
            if (TryParseExpiry(parts[4], out var expiryDate, expiryCulture))
            {
                ExpiryDate = expiryDate;
            }
            else
            {
                Format = AuthenticationDataStringFormat.Invalid;
                return;
            }

            if (parts.Length > 5)
            {
                if (Version.TryParse(parts[5], out var appVersion))
                {
                    AppVersion = appVersion;
                }
                else
                {
                    // Unlike the other failures, this does not return. AppVersion is left unset.
                    Format = AuthenticationDataStringFormat.Invalid;
                }
            }
            else
            {
                // Five-field text carries no version, so it gets 0.0.
                AppVersion = VERSION_V0;
            }
        }

        public AuthenticationDataStringFormat Format { get; set; }

        public AuthenticationDataStringFormat EmittedFormat
        {
            get
            {
                return EmittedFormatIsAlwaysSeven
                    ? AuthenticationDataStringFormat.SevenPartWithMagicPrefix
                    : Format;
            }
        }

        private bool EmittedFormatIsAlwaysSeven
        {
            get
            {
                return Format == AuthenticationDataStringFormat.SixPart && AppVersion < VERSION_V2;
            }
        }

        public bool HasValidFormat
        {
            // Compares the underlying enum values, so a format is valid only if its value is
            // greater than Invalid's.
            get { return Format > AuthenticationDataStringFormat.Invalid; }
        }


        public Version AppVersion { get; }

        public string AuthenticationKey { get; set; }

        public string ApplicationKey { get; set; }

        public string UserName { get; set; }

        public string CompanyName { get; set; }

        public string EmailAddress { get; set; }

        public bool HasEmailAddress
        {
            get { return !string.IsNullOrEmpty(EmailAddress); }
        }

        public DateTime ExpiryDate { get; set; }

        private string ExpiryAsString
        {
            get
            {
                // The "d" pattern drops the time of day, so a date read back from this text is at
                // midnight.
                return ExpiryDate.ToString("d", expiryCulture);
            }
        }

        private static bool TryParseExpiry(string expiryString, out DateTime dateTime, IFormatProvider provider)
        {
            try
            {
                dateTime = DateTime.Parse(expiryString, provider);
                return true;
            }
            catch (FormatException)
            {
                dateTime = DateTime.MinValue;
                return false;
            }
        }

        /// <summary>
        /// A '~' makes the next character literal and an unescaped ',' ends a field. A trailing
        /// lone '~' is dropped, and n separators always give n+1 fields. For example, "a~,b,c~~d"
        /// gives "a,b" and "c~d". The iterator runs lazily, and the caller forces it with ToArray.
        /// </summary>
        private IEnumerable<string> SplitSevenPartWithMagicPrefix(string s)
        {
            var sb = new StringBuilder();
            var inEscape = false;
            foreach (var c in s)
            {
                if (inEscape)
                {
                    sb.Append(c);
                    inEscape = false;
                }
                else
                {
                    switch (c)
                    {
                        case '~':
                            inEscape = true;
                            break;
                        case ',':
                            yield return sb.ToString();
                            sb.Clear();
                            break;
                        default:
                            sb.Append(c);
                            break;
                    }
                }
            }
            yield return sb.ToString();
        }

        public override string ToString()
        {
            // Uses EmittedFormat rather than Format. Any format that has no case here, such as
            // PreRefactor or InvalidSevenPartWrongLength, throws.
            switch (EmittedFormat)
            {
                case AuthenticationDataStringFormat.Invalid:
                    return "";
                case AuthenticationDataStringFormat.FivePart:
                    // The five- and six-field forms are joined without escaping, so any comma
                    // inside a field would change the field count on re-parse.
                    return string.Join(",", FiveParts);
                case AuthenticationDataStringFormat.SixPart:
                    return string.Join(",", InitialSixParts);
                case AuthenticationDataStringFormat.SevenPartWithMagicPrefix:
                    return
                        MAGIC_FIVE_PART_STRING_OPENER
                        + string.Join(",", SevenParts
                            .Select(p => EscapeSeparator(p)));
                default:
                    throw new Exception(string.Format("{0}: cannot format as {1}", nameof(ToString), EmittedFormat));
            }
        }

        private IEnumerable<string> FiveParts
        {
            get
            {
                return new[]
                {
                    AuthenticationKey,
                    ApplicationKey,
                    UserName,
                    CompanyName,
                    ExpiryAsString
                };
            }
        }

        private IEnumerable<string> InitialSixParts
        {
            get
            {
                return new[]
                {
                    AuthenticationKey,
                    ApplicationKey,
                    UserName,
                    CompanyName,
                    ExpiryAsString,
                    AppVersion.ToString()
                };
            }
        }

        private IEnumerable<string> SevenParts
        {
            get
            {
                return new[]
                {
                    AuthenticationKey,
                    ApplicationKey,
                    UserName,
                    CompanyName,
                    ExpiryAsString,
                    AppVersion.ToString(),
                    EmailAddress
                };
            }
        }

        private static string EscapeSeparator(string s)
        {
            // Tildes are doubled first so that the '~' added in front of each comma is not doubled
            // as well. For example, "x,y~" becomes "x~,y~~".
            return s.Replace("~", "~~").Replace(",", "~,");
        }
    }
}
