/*
 * Carries optional format settings for integers, floating-point numbers, enums, date/time and
 * time-span values, plus an IFormatProvider. All of them are read-only after construction. A null
 * setting means none was chosen, and consumers such as the ulong formatter then fall back to plain
 * conversion.
 */
using System;
using System.Globalization;

namespace Lordatec.Framework
{
    public class StringFormatProvider : IProvideStringFormat
    {
        public StringFormatProvider( string integerFormat         = null,
                                     string floatingFormat        = null,
                                     string enumFormat            = null,
                                     string[] dateTimeFormats     = null,
                                     DateTimeStyles dateTimeStyles = DateTimeStyles.None,
                                     string[] timeSpanFormats     = null,
                                     IFormatProvider formatProvider = null )
        {
            IntegerFormat    = integerFormat;
            FloatingFormat   = floatingFormat;
            EnumFormat       = enumFormat;
            // The arrays are stored as passed and not copied, so later changes the caller makes to
            // them show through here.
            DateTimeFormats  = dateTimeFormats;
            DateTimeStyles   = dateTimeStyles;
            TimeSpanFormats  = timeSpanFormats;
            FormatProvider   = formatProvider;
        }

        public string IntegerFormat { get; }

        public string FloatingFormat { get; }

        public string EnumFormat { get; }

        public string[] DateTimeFormats { get; }

        public DateTimeStyles DateTimeStyles { get; }

        public string[] TimeSpanFormats { get; }

        public IFormatProvider FormatProvider { get; }

        /// <summary>
        /// Equivalent to calling the constructor with no arguments: every setting is null and
        /// DateTimeStyles is None.
        /// </summary>
        public static readonly StringFormatProvider Default =
            new StringFormatProvider(null, null, null, null, DateTimeStyles.None, null, null );
    }
}
