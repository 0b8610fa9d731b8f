using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lordatec.Installer.Provider
{
	/// <summary>
	/// Opens the manifest resources of one assembly.
	/// </summary>
	public sealed class EmbeddedResourceProvider
	{
		private readonly Assembly _assembly;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedResourceProvider"/> class.
		/// </summary>
		public EmbeddedResourceProvider(Assembly assembly)
		{
			_assembly = assembly;
		}

		/// <summary>
		/// Opens the resource whose name ends with the given name (resource names start with the folder path).
		/// </summary>
		public Stream Open(string name)
		{
			string resourceName = _assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name, StringComparison.OrdinalIgnoreCase))
				?? throw new FileNotFoundException($"Resource '{name}' not found in {_assembly.GetName().Name}.");
			return _assembly.GetManifestResourceStream(resourceName);
		}
	}
}
