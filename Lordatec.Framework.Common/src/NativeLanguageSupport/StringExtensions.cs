using System.Globalization;

namespace Lordatec.Framework.Common.NativeLanguageSupport;

/// <summary>
/// Helper methods for the <see cref="string" /> type.
/// </summary>
public static class StringExtensions
{
	/// <summary>
	/// Checks whether <paramref name="cultureName" /> specifies a valid culture and returns the culture if found.
	/// </summary>
	/// <param name="cultureName">Name of the culture to check.</param>
	/// <param name="cultureInfo">The culture info; unchanged if the method returns <c>false</c>.</param>
	/// <returns><c>true</c> if <paramref name="cultureName" /> specifies a valid culture; otherwise <c>false</c>.</returns>
	public static bool TryParse(this string? cultureName, ref CultureInfo? cultureInfo)
	{
		// Null and empty names fail before any lookup, so cultureInfo is left untouched.
		if (string.IsNullOrEmpty(cultureName))
		{
			return false;
		}

		try
		{
			// GetCultureInfo returns a cached read-only instance, so the result must not be
			// modified.
			cultureInfo = CultureInfo.GetCultureInfo(cultureName);
			return true;
		}
		catch (CultureNotFoundException)
		{
			return false;
		}
	}
}
