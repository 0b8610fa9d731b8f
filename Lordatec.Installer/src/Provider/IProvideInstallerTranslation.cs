using System.Globalization;

namespace Lordatec.Installer.Provider
{
	/// <summary>
	/// Providing translation for installer UX.
	/// </summary>
	public interface IProvideInstallerTranslation
	{
		/// <summary>
		/// Retrieve a custom translation from a resource.
		/// </summary>
		/// <param name="culture">Current culture.</param>
		/// <param name="source">Readable source language message. (e.g. english)</param>
		/// <returns>Localized (culture) message.</returns>
		string GetTranslation(CultureInfo culture, string source);
	}
}
