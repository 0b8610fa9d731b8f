// Stand-in for WixSharp (not served here): the MSI project, its folders, files and shortcuts.
// BuildMsi writes the WiX source of the package to the output path instead of compiling it.
using System.Xml.Linq;
using static WixSharp.WixSource;

namespace WixSharp
{
    public enum Platform { x86, x64, arm64 }

    public enum InstallScope { perMachine, perUser }

    public enum UpgradeSchedule { afterInstallValidate, afterInstallInitialize, afterInstallExecute, afterInstallFinalize }

    public sealed class MajorUpgrade
    {
        public UpgradeSchedule Schedule { get; set; }
        public string DowngradeErrorMessage { get; set; }
    }

    /// <summary>What Programs and Features shows for the product.</summary>
    public sealed class ControlPanelInfo
    {
        public string Manufacturer { get; set; }
        public string ProductIcon { get; set; }
        public string InstallLocation { get; set; }
    }

    /// <summary>An MSI project whose custom actions are managed code.</summary>
    public sealed class ManagedProject
    {
        private readonly List<Dir> _dirs = [];
        private readonly List<Action> _actions = [];

        public ManagedProject(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public Guid? GUID { get; set; }
        public Version Version { get; set; }
        public ControlPanelInfo ControlPanelInfo { get; } = new();
        /// <summary>
        /// Platform and GUID are never written to the source. WixSharp builds for Platform and
        /// derives missing codes from GUID.
        /// </summary>
        public Platform Platform { get; set; }
        public Guid? UpgradeCode { get; set; }
        public InstallScope Scope { get; set; }
        public string Description { get; set; }
        public MajorUpgrade MajorUpgrade { get; set; }
        /// <summary>Assemblies packed with the managed custom actions.</summary>
        public List<string> DefaultRefAssemblies { get; set; } = [];
        /// <summary>
        /// SignAllFiles and DigitalSignature sign nothing here, unlike WixSharp, which signs the
        /// built package.
        /// </summary>
        public bool SignAllFiles { get; set; }
        public DigitalSignature DigitalSignature { get; set; }

        public void AddDirs(params Dir[] dirs) => _dirs.AddRange(dirs);

        public void AddActions(params Action[] actions) => _actions.AddRange(actions);

        /// <summary>Writes the package's WiX source to <paramref name="path"/> and returns the path.</summary>
        public string BuildMsi(string path)
        {
            var sequence = new XElement(Wix + "InstallExecuteSequence");
            var package = new XElement(Wix + "Package",
                Attr("Name", Name), Attr("Version", Version), Attr("Manufacturer", ControlPanelInfo.Manufacturer),
                Attr("UpgradeCode", UpgradeCode), Attr("Scope", Scope),
                new XElement(Wix + "SummaryInformation", Attr("Description", Description)),
                MajorUpgrade == null ? null : new XElement(Wix + "MajorUpgrade",
                    Attr("Schedule", MajorUpgrade.Schedule), Attr("DowngradeErrorMessage", MajorUpgrade.DowngradeErrorMessage)),
                ControlPanelInfo.ProductIcon == null ? null : new XElement[]
                {
                    new(Wix + "Icon", Attr("Id", "ProductIcon"), Attr("SourceFile", ControlPanelInfo.ProductIcon)),
                    new(Wix + "Property", Attr("Id", "ARPPRODUCTICON"), Attr("Value", "ProductIcon"))
                },
                new XElement(Wix + "SetProperty", Attr("Id", "ARPINSTALLLOCATION"), Attr("Value", ControlPanelInfo.InstallLocation),
                    Attr("After", "CostFinalize"), Attr("Sequence", "execute")),
                _dirs.Select(d => d.ToXml()),
                _actions.OfType<ElevatedManagedAction>().Select(a => a.ActionAssembly).Distinct()
                    .Select(assembly => new XElement(Wix + "Binary", Attr("Id", ElevatedManagedAction.BinaryId(assembly)), Attr("SourceFile", assembly),
                        new XComment(" packed with: " + string.Join(", ", DefaultRefAssemblies) + " "))));

            string previous = null;
            for (var i = 0; i < _actions.Count; i++)
            {
                var action = _actions[i];
                var id = $"Action{i + 1}_{action.Name}";
                package.Add(action.ToXml(id));
                sequence.Add(new XElement(Wix + "Custom", Attr("Action", id),
                    Attr(action.When.ToString(), action.Step == Step.PreviousAction ? previous ?? Step.InstallInitialize.Name : action.Step.Name),
                    Attr("Condition", action.Condition?.Value)));
                previous = id;
            }
            package.Add(sequence);

            return Save(Root([WixExtension.Util], package), path);
        }
    }

    /// <summary>A folder of the installation; a path in brackets names a property or standard folder.</summary>
    public class Dir : WixEntity
    {
        private readonly List<WixEntity> _items = [];

        private readonly bool _isStandardFolder;

        public Dir(string targetPath, params WixEntity[] items)
            : this(new Id(targetPath.Trim('[', ']')), targetPath, items)
        {
            _isStandardFolder = targetPath.StartsWith('[');
        }

        public Dir(Id id, string targetPath, params WixEntity[] items)
        {
            Id = id;
            Name = targetPath;
            _items.AddRange(items);
        }

        public Id Id { get; }
        public string Name { get; }

        public void AddDirs(params Dir[] dirs) => _items.AddRange(dirs);

        public void AddExeShortcut(ExeFileShortcut shortcut) => _items.Add(shortcut);

        internal override XElement ToXml() =>
            _isStandardFolder
                ? new XElement(Wix + "StandardDirectory", Attr("Id", Id.Value), _items.Select(i => i.ToXml()))
                : new XElement(Wix + "Directory", Attr("Id", Id.Value), Attr("Name", Name), _items.Select(i => i.ToXml()));
    }

    /// <summary>The folder the product is installed to (INSTALLDIR).</summary>
    public sealed class InstallDir : Dir
    {
        public InstallDir(Id id, string targetPath, params WixEntity[] items)
            : base(id, targetPath, items)
        {
        }
    }

    /// <summary>The files matching a wildcard path, less those the filter refuses; resolved when the source is written.</summary>
    public sealed class Files : WixEntity
    {
        private readonly string _sourcePath;
        private readonly Predicate<string> _filter;

        public Files(string sourcePath, Predicate<string> filter)
        {
            _sourcePath = sourcePath;
            _filter = filter;
        }

        internal override XElement ToXml()
        {
            var folder = Path.GetDirectoryName(_sourcePath)!;
            // Only the folder itself is searched. WixSharp's Files also takes the matching files
            // in its subfolders.
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(_sourcePath)) : [];
            return new XElement(Wix + "Component", Attr("Id", "Files." + Path.GetFileName(folder)), Attr("Guid", "*"),
                files.Where(f => _filter(Path.GetFileName(f))).Order().Select(f => new XElement(Wix + "File", Attr("Source", f))));
        }
    }

    public sealed class ExeFileShortcut : WixEntity
    {
        public ExeFileShortcut(string name, string target, string arguments)
        {
            Name = name;
            Target = target;
            Arguments = arguments;
        }

        public string Name { get; }
        public string Target { get; }
        public string Arguments { get; }
        public string WorkingDirectory { get; set; }

        internal override XElement ToXml() =>
            new(Wix + "Shortcut", Attr("Id", "Shortcut." + Name.Replace(' ', '_')), Attr("Name", Name), Attr("Target", Target),
                Attr("Arguments", Arguments), Attr("WorkingDirectory", WorkingDirectory));
    }
}
