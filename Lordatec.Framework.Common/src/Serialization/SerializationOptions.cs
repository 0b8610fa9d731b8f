/*
 * Holds serialization settings that are fixed at construction: whether output is indented, which
 * casing to use, and a string format provider whose values the public format properties forward.
 * Default and IndentedDefault are shared instances that differ only in indentation.
 */
using System;
using System.Globalization;

namespace Lordatec.Framework.Common.Serialization;

public class SerializationOptions : IProvideStringFormat
{
  public static readonly SerializationOptions Default = new SerializationOptions();

  public static readonly SerializationOptions IndentedDefault = new SerializationOptions(true);

  public SerializationOptions(bool indented = false, Case @case = Case.Unchanged, IProvideStringFormat? stringFormats = null)
  {
    Indented = indented;
    Case = @case;
    // When no provider is passed, the shared StringFormatProvider.Default answers every forwarded
    // format property.
    StringFormats = stringFormats ?? StringFormatProvider.Default;
  }

  public bool Indented { get; }
  public Case Case { get; }
  /// <summary>
  /// The provider itself stays private, so callers see only the individual values forwarded below.
  /// </summary>
  IProvideStringFormat StringFormats { get; }
  public string? IntegerFormat => StringFormats.IntegerFormat;
  public string? FloatingFormat => StringFormats.FloatingFormat;
  public string? EnumFormat => StringFormats.EnumFormat;
  public string[]? DateTimeFormats => StringFormats.DateTimeFormats;
  public DateTimeStyles DateTimeStyles => StringFormats.DateTimeStyles;
  public string[]? TimeSpanFormats => StringFormats.TimeSpanFormats;
  public IFormatProvider? FormatProvider => StringFormats.FormatProvider;
}
