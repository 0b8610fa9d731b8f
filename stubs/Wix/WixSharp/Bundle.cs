// Stand-in for WixSharp's bootstrapper model (WixSharp.Bootstrapper, not served here): the bundle,
// its chain of packages, variables, searches and the managed bootstrapper application. Build
// writes the bundle's WiX source to the output path instead of compiling it.
using System.Xml.Linq;
using static WixSharp.WixSource;

namespace WixSharp.Bootstrapper
{
    public sealed class Bundle
    {
        private readonly HashSet<WixExtension> _extensions = [WixExtension.Bal];
        private readonly List<(string Path, WixEntity[] Items)> _fragments = [];

        public Bundle(string name, params ChainItem[] items)
        {
            Name = name;
            Chain.AddRange(items);
        }

        public string Name { get; }
        public Version Version { get; set; }
        public Guid UpgradeCode { get; set; }
        public string Tag { get; set; }
        public string Manufacturer { get; set; }
        public string Copyright { get; set; }
        public ManagedBootstrapperApplication Application { get; set; }
        public bool Compressed { get; set; }
        public string IconFile { get; set; }
        public Variable[] Variables { get; set; } = [];
        /// <summary>
        /// Build never reads this signature, so nothing gets signed here; WixSharp uses it to sign
        /// the bundle it builds.
        /// </summary>
        public DigitalSignatureBootstrapper DigitalSignature { get; set; }
        public List<ChainItem> Chain { get; } = [];

        public void Include(WixExtension extension) => _extensions.Add(extension);

        /// <summary>Adds elements under the element at <paramref name="path"/> (e.g. "Wix/Bundle").</summary>
        public void AddWixFragment(string path, params WixEntity[] items) => _fragments.Add((path, items));

        /// <summary>Writes the bundle's WiX source to <paramref name="path"/> and returns the path.</summary>
        public string Build(string path)
        {
            var chain = new XElement(Wix + "Chain", Chain.Select(item => item.ToXml()));
            chain.Elements().FirstOrDefault(e => (string)e.Attribute("Id") == Application?.PrimaryPackageId)
                ?.Add(new XAttribute(WixExtension.Bal.XmlNamespace + "PrimaryPackageType", "default"));

            var wix = Root(_extensions, new XElement(Wix + "Bundle",
                Attr("Name", Name), Attr("Version", Version), Attr("Manufacturer", Manufacturer), Attr("UpgradeCode", UpgradeCode),
                Attr("Tag", Tag), Attr("Copyright", Copyright), Attr("IconSourceFile", IconFile), Attr("Compressed", Compressed),
                Application?.ToXml(),
                Variables.Select(v => v.ToXml()),
                chain));

            foreach (var (fragmentPath, items) in _fragments)
            {
                var parent = fragmentPath.Split('/').Skip(1).Aggregate(wix, (element, name) => element.Element(Wix + name)!);
                parent.Add(items.Select(i => i.ToXml()));
            }

            return Save(wix, path);
        }
    }

    /// <summary>The bootstrapper application: a .NET assembly and the files it needs.</summary>
    public sealed class ManagedBootstrapperApplication : WixEntity
    {
        private readonly string[] _dependencies;

        public ManagedBootstrapperApplication(string appAssembly, params string[] dependencies)
        {
            AppAssembly = appAssembly;
            _dependencies = dependencies;
        }

        public string AppAssembly { get; set; }
        public string PrimaryPackageId { get; set; }

        internal override XElement ToXml() =>
            new(Wix + "BootstrapperApplication",
                new XElement(WixExtension.Bal.XmlNamespace + "WixDotNetCoreBootstrapperApplicationHost"),
                new[] { AppAssembly }.Concat(_dependencies).Distinct().Select(file => new XElement(Wix + "Payload", Attr("SourceFile", file))));
    }

    public class DigitalSignatureBootstrapper : DigitalSignature
    {
    }

    public sealed class Variable : WixEntity
    {
        public Variable(string name, string value, bool hidden, bool persisted)
        {
            Name = name;
            Value = value;
            Hidden = hidden;
            Persisted = persisted;
        }

        public string Name { get; }
        public string Value { get; }
        public bool Hidden { get; }
        public bool Persisted { get; }

        internal override XElement ToXml() =>
            new(Wix + "Variable", Attr("Name", Name), Attr("Value", Value), Attr("Hidden", Hidden), Attr("Persisted", Persisted));
    }

    public abstract class ChainItem : WixEntity
    {
        protected ChainItem(string sourceFile)
        {
            SourceFile = sourceFile;
        }

        public string SourceFile { get; }
        public string Id { get; set; }
    }

    public enum BehaviorValues { success, error, scheduleReboot, forceReboot }

    public sealed class ExitCode
    {
        public string Value { get; set; }
        public BehaviorValues Behavior { get; set; }
    }

    public sealed class ExePackage : ChainItem
    {
        public ExePackage(string sourceFile) : base(sourceFile)
        {
        }

        public bool Compressed { get; set; }
        public string Name { get; set; }
        public bool PerMachine { get; set; }
        public bool Permanent { get; set; }
        public bool Vital { get; set; }
        public string InstallArguments { get; set; }
        public string DetectCondition { get; set; }
        public List<ExitCode> ExitCodes { get; } = [];

        internal override XElement ToXml() =>
            new(Wix + "ExePackage", Attr("Id", Id), Attr("SourceFile", SourceFile), Attr("Name", Name), Attr("Compressed", Compressed),
                Attr("PerMachine", PerMachine), Attr("Permanent", Permanent), Attr("Vital", Vital),
                Attr("InstallArguments", InstallArguments), Attr("DetectCondition", DetectCondition),
                ExitCodes.Select(c => new XElement(Wix + "ExitCode", Attr("Value", c.Value), Attr("Behavior", c.Behavior))));
    }

    public sealed class MsiPackage : ChainItem
    {
        public MsiPackage(string sourceFile) : base(sourceFile)
        {
        }

        public bool DisplayInternalUI { get; set; }

        /// <summary>Properties handed to the package, as "NAME=value;...".</summary>
        public string MsiProperties { get; set; }

        internal override XElement ToXml() =>
            new(Wix + "MsiPackage", Attr("Id", Id), Attr("SourceFile", SourceFile), Attr("DisplayInternalUI", DisplayInternalUI),
                (MsiProperties ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                    .Select(p => new XElement(Wix + "MsiProperty", Attr("Name", p[0]), Attr("Value", p[1]))));
    }

    public enum SearchResult { exists, value, version }

    /// <summary>Sets a variable from a file search (WiX Util's FileSearch).</summary>
    public sealed class UtilFileSearch : WixEntity
    {
        public string Path { get; set; }
        public SearchResult Result { get; set; }
        public string Variable { get; set; }

        internal override XElement ToXml() =>
            new(WixExtension.Util.XmlNamespace + "FileSearch", Attr("Id", Variable), Attr("Path", Path), Attr("Result", Result), Attr("Variable", Variable));
    }

    /// <summary>Sets a variable from a registry value (WiX Util's RegistrySearch).</summary>
    public sealed class UtilRegistrySearch : WixEntity
    {
        public RegistryHive Root { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Variable { get; set; }

        /// <summary>
        /// Any hive other than LocalMachine is written as HKCU in this stub, while WixSharp writes
        /// the hive it was given.
        /// </summary>
        internal override XElement ToXml() =>
            new(WixExtension.Util.XmlNamespace + "RegistrySearch", Attr("Root", Root == RegistryHive.LocalMachine ? "HKLM" : "HKCU"),
                Attr("Key", Key), Attr("Value", Value), Attr("Variable", Variable));
    }
}
