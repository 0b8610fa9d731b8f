// Stand-in for the Burn engine itself (the native host behind WixToolset.Mba.Core's IEngine), which
// can't be had here: a short example of the engine's part. It keeps the bundle variables, loads the
// factory that the application's assembly names and runs the application, and on Detect, Plan and
// Apply raises the application's events for the packages it was given, in Burn's order. It installs
// nothing: the plan it records is the result.
using System.Reflection;

namespace WixToolset.Mba.Core
{
    public sealed class ExampleEngine : IEngine
    {
        private BootstrapperApplication _application;

        /// <summary>Bundle variables, Burn's built-in ones (WixBundleVersion, ...) included.</summary>
        public Dictionary<string, string> Variables { get; } = new();

        /// <summary>Related bundles found on the machine, reported on Detect.</summary>
        public List<DetectRelatedBundleEventArgs> RelatedBundles { get; } = [];

        /// <summary>The bundle's packages and their state on the machine, reported on Detect.</summary>
        public List<DetectPackageCompleteEventArgs> Packages { get; } = [];

        public LaunchAction? PlannedAction { get; private set; }

        /// <summary>The state the application requested for each package in the last plan.</summary>
        public Dictionary<string, RequestState> RequestedStates { get; } = new();

        public bool Applied { get; private set; }

        public int? ExitCode { get; private set; }

        public List<string> LogLines { get; } = [];

        /// <summary>
        /// Burn's start: creates the application through the factory its assembly names, runs it
        /// and returns the exit code it quit with.
        /// </summary>
        public int Run(Assembly applicationAssembly, IBootstrapperCommand command)
        {
            var factoryType = applicationAssembly.GetCustomAttribute<BootstrapperApplicationFactoryAttribute>()!.BootstrapperApplicationFactoryType;
            var factory = (BaseBootstrapperApplicationFactory)Activator.CreateInstance(factoryType)!;
            _application = (BootstrapperApplication)factory.CreateApplication(this, command);
            _application.Start();
            _application.Raise(new ShutdownEventArgs());
            return ExitCode ?? 0;
        }

        public void Log(LogLevel level, string message) => LogLines.Add($"{level}: {message}");

        public string GetVariableString(string name) =>
            Variables.TryGetValue(name, out var value) ? value : throw new KeyNotFoundException($"Variable '{name}' is not set.");

        public void SetVariableString(string name, string value, bool formatted) => Variables[name] = value;

        public bool ContainsVariable(string name) => Variables.ContainsKey(name);

        public void Detect()
        {
            RelatedBundles.ForEach(bundle => _application?.Raise(bundle));
            Packages.ForEach(package => _application?.Raise(package));
        }

        public void Plan(LaunchAction action)
        {
            PlannedAction = action;
            RequestedStates.Clear();
            foreach (var package in Packages)
            {
                var e = new PlanPackageBeginEventArgs
                {
                    PackageId = package.PackageId,
                    State = action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present
                };
                _application?.Raise(e);
                RequestedStates[package.PackageId] = e.State;
            }
            _application?.Raise(new PlanCompleteEventArgs());
        }

        public void Apply(IntPtr hwndParent)
        {
            Applied = true;
            foreach (var package in RequestedStates.Where(p => p.Value != RequestState.None))
            {
                _application?.Raise(new ExecutePackageCompleteEventArgs { PackageId = package.Key });
            }
            _application?.Raise(new ExecuteCompleteEventArgs());
            _application?.Raise(new ApplyCompleteEventArgs());
        }

        public void Quit(int exitCode) => ExitCode = exitCode;
    }
}
