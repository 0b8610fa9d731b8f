// Stand-in for WixToolset.Mba.Core (not served here): the bootstrapper application base with the
// events the installer subscribes to, its factory and the assembly attribute that names the
// factory. Burn's part (loading the factory, raising the events) is done by ExampleEngine.
namespace WixToolset.Mba.Core
{
    public interface IBootstrapperApplication
    {
    }

    public abstract class BootstrapperApplication : IBootstrapperApplication
    {
        protected readonly IEngine engine;

        protected BootstrapperApplication(IEngine engine)
        {
            this.engine = engine;
        }

        // Burn raises all of these; the example engine raises those of detect, plan and apply.
#pragma warning disable CS0067
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
        public event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
        public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<CachePackageBeginEventArgs> CachePackageBegin;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
        public event EventHandler<ExecuteCompleteEventArgs> ExecuteComplete;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        public event EventHandler<ShutdownEventArgs> Shutdown;
        public event EventHandler<ErrorEventArgs> Error;
#pragma warning restore CS0067

        /// <summary>The application's main loop; the engine calls it once, on its own thread.</summary>
        protected abstract void Run();

        internal void Start() => Run();

        internal void Raise(DetectRelatedBundleEventArgs e) => DetectRelatedBundle?.Invoke(this, e);
        internal void Raise(DetectPackageCompleteEventArgs e) => DetectPackageComplete?.Invoke(this, e);
        internal void Raise(PlanPackageBeginEventArgs e) => PlanPackageBegin?.Invoke(this, e);
        internal void Raise(PlanCompleteEventArgs e) => PlanComplete?.Invoke(this, e);
        internal void Raise(ExecutePackageCompleteEventArgs e) => ExecutePackageComplete?.Invoke(this, e);
        internal void Raise(ExecuteCompleteEventArgs e) => ExecuteComplete?.Invoke(this, e);
        internal void Raise(ApplyCompleteEventArgs e) => ApplyComplete?.Invoke(this, e);
        internal void Raise(ShutdownEventArgs e) => Shutdown?.Invoke(this, e);
    }

    /// <summary>Creates the bootstrapper application; named by <see cref="BootstrapperApplicationFactoryAttribute"/>.</summary>
    public abstract class BaseBootstrapperApplicationFactory
    {
        protected abstract IBootstrapperApplication Create(IEngine engine, IBootstrapperCommand command);

        internal IBootstrapperApplication CreateApplication(IEngine engine, IBootstrapperCommand command) => Create(engine, command);
    }

    /// <summary>Names the factory the engine loads from the bootstrapper application's assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class BootstrapperApplicationFactoryAttribute : Attribute
    {
        public BootstrapperApplicationFactoryAttribute(Type bootstrapperApplicationFactoryType)
        {
            BootstrapperApplicationFactoryType = bootstrapperApplicationFactoryType;
        }

        public Type BootstrapperApplicationFactoryType { get; }
    }
}
