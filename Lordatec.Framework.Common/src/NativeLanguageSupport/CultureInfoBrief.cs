using System.Globalization;

namespace Lordatec.Framework.Common.NativeLanguageSupport;

/// <summary>
/// Wrapper of <see cref="CultureInfo" /> with less details.
/// </summary>
[Immutable]
public sealed class CultureInfoBrief : UidComparable<string, CultureInfoBrief>
{
	/// <summary>
	/// Create instance of <see cref="CultureInfoBrief" />.
	/// </summary>
	/// <param name="cultureName">see <seealso cref="CultureInfo.Name" />.</param>
	/// <param name="displayName">see <seealso cref="CultureInfo.NativeName" />.</param>
	/// <param name="englishName">see <seealso cref="CultureInfo.EnglishName" />.</param>
	public CultureInfoBrief(string cultureName, string displayName, string englishName)
	{
		// Values are stored as given without validation; equality and hashing use only
		// CultureName.
		CultureName = cultureName;
		DisplayName = displayName;
		EnglishName = englishName;
	}

	/// <summary>
	/// see <seealso cref="CultureInfo.Name" />.
	/// </summary>
	public string CultureName { get; }

	/// <summary>
	/// see <seealso cref="CultureInfo.NativeName" />.
	/// </summary>
	public string DisplayName { get; }

	/// <summary>
	/// see <seealso cref="CultureInfo.EnglishName" />.
	/// </summary>
	public string EnglishName { get; }

	/// <inheritdoc cref="UidComparable{TUid,T}.UidForEquals" />
	protected override string UidForEquals() => CultureName;
}
