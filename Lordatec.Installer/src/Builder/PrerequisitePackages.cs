using System.Collections.Generic;
using System.IO;
using System.Linq;
using WixSharp;
using WixSharp.Bootstrapper;

namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// Provides installation of the prerequisite packages in the wix bootstrapper.
	/// </summary>
	public static class PrerequisitePackages
	{
		/// <summary>
		/// Atach the prerequisite packages to the beginning of th BootstrapperApplication ChainItem list.
		/// </summary>
		/// <param name="bundle">Wix-Bundle.</param>
		public static Bundle InsertPrerequisitePackages(this Bundle bundle, params ChainItem[] chainItems)
		{
			// Insert ChainItem in the first place.
			bundle.Chain.InsertRange(0, chainItems);

			// Add version detection for dotnet extensions.
			AddNetFxVersionDetection(bundle);

			// Both overloads return the same bundle instance, so calls can be chained in fluent
			// style.
			return bundle;
		}

		/// <summary>
		/// <para>
		/// Attach the prerequisite packages to the bootstrapper bundle.
		/// </para>
		/// <para>
		/// To its support all x64 and arm architectures, packages are deployed perMachine and the DetectCondition of the Assets needs
		/// to check for the architecture.
		/// </para>
		/// </summary>
		public static Bundle InsertPrerequisitePackages(this Bundle bundle, AssetRepository assetRepository, Asset[] assets)
		{
			// The list is built eagerly, so every package is created here, before any fragment or
			// chain change happens.
			IEnumerable<ExePackage> exePackages = assets.Select(asset =>
			{
				// The type check is exact: a subclass of DotNetAsset does not count and gets the
				// vcredist package, with its "/q" arguments.
				return asset.GetType() == typeof(DotNetAsset)
					? CreateDotnetExePackage(assetRepository, asset)
					: CreateVcRedistExePackage(assetRepository, asset);
			}).ToList();

			List<ChainItem> chainItems = exePackages.Cast<ChainItem>().ToList();

			// Only assets that carry a detect condition add a fragment; the package itself refers
			// to that condition by its Name.
			foreach (Asset asset in assets.Where(i => i.DetectCondition != null))
			{
				// Each condition fragment lands under Wix/Bundle, so two assets that share one
				// condition add it twice.
				bundle.AddWixFragment("Wix/Bundle", asset.DetectCondition.Condition);
			}

			// Insert ChainItem in the first place.
			bundle.Chain.InsertRange(0, chainItems);

			// Add version detection for dotnet extensions.
			AddNetFxVersionDetection(bundle);

			// Inserting at index 0 keeps the assets in their given order and puts all of them
			// ahead of any item already in the chain.
			return bundle;
		}

		/// <summary>
		/// Create ExePackage for prerequisite microsoft dotnet.
		/// </summary>
		/// <param name="filePath">Path to .exe installer.</param>
		public static ExePackage CreateDotnetExePackage(string filePath, string id, string detectCondition = null)
		{
			// The package is per machine, permanent and vital, so it stays on uninstall and a
			// failed install stops the bundle.
			var dotnetPackage = new ExePackage(filePath)
			{
				Id = id,
				Compressed = true,

				Name = Path.GetFileName(filePath),
				PerMachine = true,
				Permanent = true,
				Vital = true,

				InstallArguments = "/quiet /norestart",
				DetectCondition = detectCondition,

				ExitCodes =
				{
					new ExitCode { Value = "0", Behavior = BehaviorValues.success },
					new ExitCode { Value = "3010", Behavior = BehaviorValues.scheduleReboot },
					new ExitCode { Value = "1638", Behavior = BehaviorValues.success },
					new ExitCode { Value = "5100", Behavior = BehaviorValues.success },
				}
			};

			// Exit codes 1638 and 5100 are mapped to success, so the bundle goes on with its chain
			// after either one.
			return dotnetPackage;
		}

		/// <summary>
		/// Create ExePackage for prerequisite microsoft dotnet.
		/// </summary>
		public static ExePackage CreateDotnetExePackage(AssetRepository assetRepository, Asset asset)
		{
			return CreateDotnetExePackage(
				assetRepository.GetAssetPath(asset),
				asset.Id,
				asset.DetectCondition?.Name);
		}

		/// <summary>
		/// Create ExePackages for prerequisite microsoft dotnet.
		/// </summary>
		public static ExePackage[] CreateDotnetExePackages(AssetRepository assetRepository, params Asset[] assets)
		{
			// This does the same per asset as the single-asset overload, collected into an array
			// in input order.
			return assets.Select(asset =>
					CreateDotnetExePackage(
						assetRepository.GetAssetPath(asset),
						asset.Id,
						asset.DetectCondition?.Name))
				.ToArray();
		}

		/// <summary>
		/// Create ExePackage for prerequisite microsoft vcredist.
		/// </summary>
		public static ExePackage CreateVcRedistExePackage(AssetRepository assetRepository, Asset asset)
		{
			return CreateVcRedistExePackage(
				assetRepository.GetAssetPath(asset),
				asset.Id,
				asset.DetectCondition?.Name);
		}

		/// <summary>
		/// Create ExePackage for prerequisite microsoft vcredist.
		/// </summary>
		public static ExePackage CreateVcRedistExePackage(string filePath, string id, string detectCondition = null)
		{
			var vcRedistPackage = new ExePackage(filePath)
			{
				Id = id,
				Compressed = true,

				Name = Path.GetFileName(filePath),
				PerMachine = true,
				Permanent = true,
				Vital = true,

				InstallArguments = "/q /norestart",
				DetectCondition = detectCondition,

				ExitCodes =
				{
					new ExitCode { Value = "0", Behavior = BehaviorValues.success },
					new ExitCode { Value = "3010", Behavior = BehaviorValues.scheduleReboot },
					new ExitCode { Value = "1638", Behavior = BehaviorValues.success },
					new ExitCode { Value = "5100", Behavior = BehaviorValues.success }, // 5100 = The user's system doesn't meet the minimum requirements to install this product.
				}
			};

			// This matches the dotnet package except for the quiet switch, which is "/q" here and
			// "/quiet" there.
			return vcRedistPackage;
		}

		/// <summary>
		/// Adds search for dotnet version to bootstrapper bundle.
		/// </summary>
		private static void AddNetFxVersionDetection(Bundle bootstrapper)
		{
			// The Util extension must be included, otherwise the UtilRegistrySearch element cannot
			// be compiled.
			bootstrapper.Include(WixExtension.Util);
			// Setup registry search to obtain NetVersion for future condition checks
			bootstrapper.AddWixFragment("Wix/Bundle", new UtilRegistrySearch
			{
				Root = RegistryHive.LocalMachine,
				Key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full",
				Value = "Release",
				Variable = "NetVersion"
			});
		}
	}
}
