/*
 * Groups the per-kind format strings, DateTimeStyles and the IFormatProvider that string
 * conversion of values relies on.
 */
using System;
using System.Globalization;

namespace Lordatec.Framework;

public interface IProvideStringFormat
{
    string IntegerFormat { get; }

    string FloatingFormat { get; }

    string EnumFormat { get; }

    string[] DateTimeFormats { get; }

    DateTimeStyles DateTimeStyles { get; }

    string[] TimeSpanFormats { get; }

    IFormatProvider FormatProvider { get; }
}
