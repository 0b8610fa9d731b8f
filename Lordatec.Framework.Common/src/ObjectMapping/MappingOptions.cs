/*
 * Bundles the settings a mapping uses: how enum names are cased, and a string format provider
 * whose values the format properties pass through unchanged. A thread can set its own instance
 * through Current, and a thread that has set none reads the shared Default.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Lordatec.Framework.Common.ObjectMapping;

public sealed class MappingOptions : IProvideStringFormat
{
  static readonly ThreadLocal<MappingOptions> OptionsPerThread = new();
  public static readonly MappingOptions Default = new();

  public static MappingOptions Current
  {
    // The ThreadLocal has no value factory, so a thread that never assigned a value, or assigned
    // null, reads Default.
    get => OptionsPerThread.Value ?? Default;
    set => OptionsPerThread.Value = value;
  }

  public MappingOptions(Case enumCase = Case.Unchanged, IProvideStringFormat? stringFormats = null)
  {
    this.EnumCase = enumCase;
    this.StringFormats = stringFormats ?? new StringFormatProvider(null, null, null, ["o"], DateTimeStyles.None, null, CultureInfo.CurrentCulture);
  }

  public Case EnumCase { get;      }

  public IProvideStringFormat StringFormats { get; }

  public string? IntegerFormat => StringFormats.IntegerFormat;

  public string? FloatingFormat => StringFormats.FloatingFormat;

  public string? EnumFormat => StringFormats.EnumFormat;

  public string[]? DateTimeFormats => StringFormats.DateTimeFormats;

  public DateTimeStyles DateTimeStyles => StringFormats.DateTimeStyles;

  public string[]? TimeSpanFormats => StringFormats.TimeSpanFormats;

  public IFormatProvider? FormatProvider => StringFormats.FormatProvider;
}
