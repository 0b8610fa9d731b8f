// Stand-in for WixSharp (not served here): custom actions and where they run in the install
// sequence, written to the package's WiX source by ManagedProject.BuildMsi.
using System.Xml.Linq;
using WixToolset.Dtf.WindowsInstaller;
using static WixSharp.WixSource;

namespace WixSharp
{
    public delegate ActionResult CustomActionMethod(Session session);

    public enum When { After, Before }

    public enum Return { check, ignore }

    public enum Execute { immediate, deferred, rollback, commit }

    /// <summary>A standard action to schedule against; <see cref="PreviousAction"/> is the action added before.</summary>
    public sealed class Step
    {
        public static readonly Step InstallInitialize = new("InstallInitialize");
        public static readonly Step InstallExecute = new("InstallExecute");
        public static readonly Step PreviousAction = new(null);

        private Step(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>A Windows Installer condition.</summary>
    public sealed class Condition
    {
        public static readonly Condition Installed = new("Installed");
        public static readonly Condition BeingUninstalled = new("REMOVE=\"ALL\"");
        public static readonly Condition NOT_BeingRemoved = new("NOT (REMOVE=\"ALL\")");

        private Condition(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public abstract class Action
    {
        public Return Return { get; set; }
        public When When { get; set; }
        public Step Step { get; set; }
        public Execute Execute { get; set; }
        public Condition Condition { get; set; }

        internal abstract string Name { get; }

        internal abstract IEnumerable<XElement> ToXml(string id);

        /// <summary>A deferred action reads its data from the property named like the action.</summary>
        private protected static XElement ActionData(string id, string value) =>
            new(Wix + "SetProperty", Attr("Id", id), Attr("Value", value), Attr("Before", id), Attr("Sequence", "execute"));
    }

    /// <summary>A managed custom action that runs elevated (not impersonated).</summary>
    public sealed class ElevatedManagedAction : Action
    {
        private readonly CustomActionMethod _method;

        public ElevatedManagedAction(CustomActionMethod method, Return returnType, When when, Step step, Condition condition)
        {
            _method = method;
            Return = returnType;
            When = when;
            Step = step;
            Condition = condition;
            ActionAssembly = method.Method.DeclaringType!.Assembly.Location;
        }

        public string ActionAssembly { get; set; }

        /// <summary>The properties handed to the deferred action, as "NAME=[NAME];...".</summary>
        public string UsesProperties { get; set; }

        internal override string Name => _method.Method.Name;

        internal static string BinaryId(string assembly) => Path.GetFileNameWithoutExtension(assembly);

        internal override IEnumerable<XElement> ToXml(string id)
        {
            yield return new XElement(Wix + "CustomAction", Attr("Id", id), Attr("BinaryRef", BinaryId(ActionAssembly)), Attr("DllEntry", Name),
                Attr("Execute", Execute), Attr("Return", Return), Attr("Impersonate", false));
            if (UsesProperties != null)
            {
                yield return ActionData(id, UsesProperties);
            }
        }
    }

    /// <summary>Runs a program without a console window (WiX Util's QuietExec).</summary>
    public sealed class WixQuietExecAction : Action
    {
        public WixQuietExecAction(string appPath, string args)
        {
            AppPath = appPath;
            Args = args;
        }

        public string AppPath { get; }
        public string Args { get; }
        public bool Impersonate { get; set; } = true;

        internal override string Name => "QuietExec";

        internal override IEnumerable<XElement> ToXml(string id)
        {
            yield return new XElement(Wix + "CustomAction", Attr("Id", id), Attr("BinaryRef", "Wix4UtilCA_X64"), Attr("DllEntry", "WixQuietExec64"),
                Attr("Execute", Execute), Attr("Return", Return), Attr("Impersonate", Impersonate));
            yield return ActionData(id, $"\"{AppPath}\" {Args}");
        }
    }
}
