using System.IO;

namespace Lordatec.Installer.Provider
{
	/// <summary>
	/// The installer's embedded resources (such as the license text), from the provider given at start.
	/// </summary>
	public static class EmbeddedResources
	{
		private static EmbeddedResourceProvider _provider;

		/// <summary>
		/// Sets the provider the resources come from.
		/// </summary>
		public static void Initialize(EmbeddedResourceProvider provider)
		{
			_provider = provider;
		}

		/// <summary>
		/// The text of the resource whose name ends with the given name.
		/// </summary>
		public static string GetText(string name)
		{
			using var reader = new StreamReader(_provider.Open(name));
			return reader.ReadToEnd();
		}
	}
}
