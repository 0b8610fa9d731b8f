/*
 * Writes an enum value's name in lowercase using invariant rules, so Large becomes large.
 */
namespace Lordatec.Framework.Presentation.Razor;

#nullable enable

internal static class EnumEx
{
  public static string ToAttribute<TEnum>(this TEnum value) where TEnum : Enum
  {
    return value.ToString().ToLowerInvariant();
  }
}
