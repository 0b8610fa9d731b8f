// Stand-in for WixToolset.Mba.Core (the Burn engine's managed API, not served here): the engine
// interface, the command line command and the enums, with only the members the installer calls.
namespace WixToolset.Mba.Core
{
    /// <summary>The engine a bootstrapper application talks to (Burn's side).</summary>
    public interface IEngine
    {
        void Log(LogLevel level, string message);
        string GetVariableString(string name);
        void SetVariableString(string name, string value, bool formatted);
        bool ContainsVariable(string name);
        void Detect();
        void Plan(LaunchAction action);
        void Apply(IntPtr hwndParent);
        void Quit(int exitCode);
    }

    /// <summary>What the bundle was started for.</summary>
    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }
        RelationType Relation { get; }
        ResumeType Resume { get; }
    }

    public enum LogLevel { None, Standard, Verbose, Error }

    public enum LaunchAction { Unknown, Help, Layout, Uninstall, Cache, Install, Modify, Repair, UpdateReplace, UpdateReplaceEmbedded }

    public enum RelationType { None, Detect, Upgrade, Addon, Dependent }

    public enum ResumeType { None, RebootPending }

    public enum PackageState { Unknown, Obsolete, Absent, Present }

    public enum RequestState { None, Absent, Present, Repair }

    public enum FeatureState { Unknown, Absent, Local }

    public enum RelatedOperation { None, Downgrade, MajorUpgrade }

    public enum ApplyRestart { None, RestartRequired, RestartInitiated }

    public enum ErrorType { Elevate, WindowsInstaller, ExePackage, Apply }

    public enum InstallMessage { Error, Info, ActionStart, ActionData }

    public enum BOOTSTRAPPER_SHUTDOWN_ACTION { None, Restart }
}
