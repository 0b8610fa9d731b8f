using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lordatec.Framework.Common.NativeLanguageSupport;

/// <summary>
/// Common constants.
/// </summary>
public static class Constants
{
	/// <summary>
	/// Regular expression which describes a <seealso cref="CultureInfo.Name" />.
	/// </summary>
	/// <remarks>
	/// See: http://tools.oasis-open.org/version-control/browse/wsvn/xliff/trunk/xliff-core-2.0-schema/xliff_core_2.0.rnc?rev=1579 .
	/// </remarks>
	public const string CultureRegExString = @"^[a-z]{2,3}(?:-[A-Z]{2,3}(?:-[a-zA-Z]{4})?)?$";

	/// <summary>
	/// Regular expression which describes a <seealso cref="CultureInfo.Name" />.
	/// </summary>
	public static Regex CultureRegEx = new (CultureRegExString);

	/// <summary>
	/// Maximum of characters of <seealso cref="CultureInfo.Name" />.
	/// </summary>
	public const int CultureMaxLength = 12;

	/// <summary>
	/// Tool id of LordatecXliffTool.
	/// </summary>
	public const string LordatecXliffToolId = "LordatecXliffTool";

	/// <summary>
	/// Model version of Xliff.
	/// </summary>
	public const uint ModelVersion = 1;

	/// <summary>
	/// Version of Xliff.
	/// </summary>
	public const string Version = "1.0";

	/// <summary>
	/// English culture.
	/// </summary>
	public static readonly CultureInfo DefaultCulture;

	/// <summary>
	/// Name of <see cref="DefaultCulture" />.
	/// </summary>
	public const string DefaultCultureName = "en";

	/// <summary>
	/// Extension of Xliff.
	/// </summary>
	public const string XliffFileExtension = "xlf";

	/// <summary>
	/// Collection of supported cultures.
	/// </summary>
	public static readonly ICollection<CultureInfo> SupportedCultures;

	/// <summary>
	/// Collection of supported cultures.
	/// </summary>
	public static readonly List<CultureInfoBrief> SupportedCulturesBrief;

	/// <summary>
	/// Uses static constructor to ensure that fields are defined in the right order.
	/// </summary>
	static Constants()
	{
		// Order matters: SupportedCultures and SupportedCulturesBrief keep this order, and
		// DefaultCulture is looked up by name among them.
		var names = new[]
		{
			"de", DefaultCultureName, "en-US", "es", "fr", "it", "ja", "tr", "uk", "ru", "cs", "da", "el", "fi", "ko",
			"nl", "no", "pl", "pt", "sv", "zh-CN", "zh-TW",
		};
		SupportedCultures = new Collection<CultureInfo>();
		foreach (var name in names)
		{
			CultureInfo? ci = null;
			try
			{
				ci = new CultureInfo(name);
			}
			catch (CultureNotFoundException)
			{
			}

			if (ci != null)
				SupportedCultures.Add(ci);
		}

		// DefaultCulture is null if the default culture could not be created above.
		DefaultCulture = SupportedCultures.FirstOrDefault(ci => ci.Name == DefaultCultureName);
		SupportedCulturesBrief = SupportedCultures.Select(x => x.ConvertToBrief()).ToList();
	}
}
