using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;

namespace Lordatec.CloudDrive.Agent.Common.VistaSoft;

public static class VistaSoftExtensions
{
	/// <summary>
	/// options is bound here once for use during startup. The IOptions&lt;VistaSoftOptions&gt;
	/// registered below is bound separately from the same section. A missing section gives
	/// defaults.
	/// </summary>
	public static IHostApplicationBuilder AddVistaSoftConfig(this IHostApplicationBuilder builder, out VistaSoftOptions options)
	{
		var configSection = builder.Configuration.GetSection(nameof(VistaSoft));	// "VistaSoft"
		options = configSection.Get<VistaSoftOptions>() ?? new VistaSoftOptions();
		builder.Services.Configure<VistaSoftOptions>(configSection);
		return builder;
	}
}

public sealed class VistaSoftOptions
{
	public const string VistaSoft = nameof(VistaSoft);  // "VistaSoft"
	
	private string? _installPath;
	private string? _dataPath;
	private bool _readRegistry;

	public bool RequiresVersionTxt { get; init; } = true;

	public VistaSoftOptions() 
		: this(readRegistry: false)
	{
		// pure config binding
	}
	
	/// <summary>
	/// true marks the registry as already consulted, so only configured paths are returned and the
	/// registry is never read.
	/// </summary>
	public VistaSoftOptions(bool readRegistry = false)
	{
		_readRegistry = readRegistry;
	}

	// To be found in the registry like: [KEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\LORDATEC DENTAL\VistaSoft]
	public string? InstallPath
	{
		get
		{
			ReadVistaSoftPaths();
			return _installPath;
		}
		init=> _installPath = value;
	}

	// To be found in the registry like: [KEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\LORDATEC DENTAL\VistaSoft]
	public string? DataPath
	{
		get
		{
			ReadVistaSoftPaths();
			return _dataPath;
		}
		init => _dataPath = value;
	}

	private void ReadVistaSoftPaths()
	{
		// Runs at most once per instance; the first read of either path fills both.
		if (_readRegistry)
			return;		// 2nd and following times
		
		string? vistaSoftRegKeySubPath = null;
		if (_installPath == null)
		{
			// VisionX is tried only when the VistaSoft key has no Location. The subkey variable
			// then names the key that was tried last.
			_installPath = GetVistaSoftRegisteredPath(vistaSoftRegKeySubPath = "LORDATEC DENTAL\\VistaSoft", "Location")
			               ?? GetVistaSoftRegisteredPath(vistaSoftRegKeySubPath = "AIR TECHNIQUES\\VisionX", "Location");
		}
		
		// DataDirectory is read only when InstallPath came from the registry, and from that same
		// key. A configured InstallPath leaves DataPath as configured.
		if (_installPath != null && vistaSoftRegKeySubPath != null && _dataPath == null)
			_dataPath = GetVistaSoftRegisteredPath(vistaSoftRegKeySubPath, "DataDirectory");
		
		_readRegistry = true;
	}
	
	// typically "HKEY_LOCAL_MACHINE\SOFTWARE\LORDATEC DENTAL\VistaSoft"
	private static string? GetVistaSoftRegisteredPath(string regKeySubPath, string valueName)
	{
		var registryPath = RegistryGetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + regKeySubPath, valueName, null)?.ToString();
		// Only one trailing separator is removed: "C:\VistaSoft\" becomes "C:\VistaSoft".
		return registryPath?.EndsWith(Path.DirectorySeparatorChar) == true ? registryPath[..^1] : registryPath;
	}
	
	/// <summary>
	/// Static and settable, so replacing it changes the lookup for every instance. Without a
	/// registry (not Windows) no key exists, so the lookup gives null as Registry.GetValue does for a
	/// missing key.
	/// </summary>
	public static Func<string, string, object?, object?> RegistryGetValue { get; set; } = OperatingSystem.IsWindows() ? Registry.GetValue : (_, _, _) => null;
}
