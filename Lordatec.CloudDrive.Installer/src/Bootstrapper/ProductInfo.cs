using System;
using System.Collections.Generic;

namespace Lordatec.CloudDrive.Installer.Bootstrapper
{
    /// <summary>
    /// The product's names and codes, shared by the bootstrapper, its pages and the bundle builder.
    /// </summary>
    public sealed class ProductInfo
    {
        public ProductInfo(string name, Guid bundleId, Guid productUpgradeId, Guid packageUid, string agentDisplayName, string agentServiceName,
            string agentExecutableName, string manufacturer, List<string> imagingSoftwareRegistryRootKeys)
        {
            Name = name;
            UpgradeCode = bundleId;
            PackageUpgradeCode = productUpgradeId;
            PackageUid = packageUid;
            AgentDisplayName = agentDisplayName;
            AgentServiceName = agentServiceName;
            AgentExecutableName = agentExecutableName;
            Manufacturer = manufacturer;
            ImagingSoftwareRegistryRootKeys = imagingSoftwareRegistryRootKeys;
        }

        /// <summary>Product name, e.g. "VistaSoft Cloud Drive"; also the name of its folders.</summary>
        public string Name { get; }

        /// <summary>File name stem of the built installers: the name with dashes, e.g. "VistaSoft-Cloud-Drive".</summary>
        public string InstallerName => Name.Replace(' ', '-');

        /// <summary>The bundle's upgrade code.</summary>
        public Guid UpgradeCode { get; }

        /// <summary>The MSI package's upgrade code.</summary>
        public Guid PackageUpgradeCode { get; }

        /// <summary>The MSI project's GUID.</summary>
        public Guid PackageUid { get; }

        /// <summary>Id of the MSI package in the bundle's chain: the name without spaces.</summary>
        public string PackageId => Name.Replace(" ", string.Empty);

        public string Manufacturer { get; }

        public string AgentDisplayName { get; }

        /// <summary>Name the agent's Windows service is registered under.</summary>
        public string AgentServiceName { get; }

        public string AgentExecutableName { get; }

        /// <summary>Registry keys under HKLM\SOFTWARE of the imaging software installations the agent backs up.</summary>
        public List<string> ImagingSoftwareRegistryRootKeys { get; }
    }
}
