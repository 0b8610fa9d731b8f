using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lordatec.Framework.Common.NativeLanguageSupport;

/// <summary>
/// Extensions of <see cref="CultureInfo" />.
/// </summary>
public static class CultureInfoExtensions
{
	/// <summary>
	/// Converts the culture info to an brief instance.
	/// </summary>
	/// <param name="cultureInfo">The culture info.</param>
	/// <returns>If <paramref name="cultureInfo" /> is not <c>null</c> creates and returns a new instance of type <see cref="CultureInfoBrief" />.</returns>
	[return: NotNullIfNotNull(nameof(cultureInfo))]
	public static CultureInfoBrief? ConvertToBrief(this CultureInfo? cultureInfo)
	{
		// Null stays null, which lets the result be used directly on nullable culture values.
		return cultureInfo == null
			? null
			: new CultureInfoBrief(cultureInfo.Name, cultureInfo.NativeName, cultureInfo.EnglishName);
	}
}
