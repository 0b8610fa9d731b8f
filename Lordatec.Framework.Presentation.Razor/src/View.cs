/*
 * Base classes for components that observe their model. The non-generic View routes event handling
 * through an optional global ExceptionHandler and re-renders after handlers. View<TModel> skips
 * re-renders when the parent passes the same observable model, and redraws instead when the model
 * or a nested model raises change notifications. Whether a view type has parameters besides Model
 * is found by reflection and cached per type.
 */
using System.ComponentModel;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.Framework.Presentation.Razor;

public abstract class View : ComponentBase, IHandleEvent
{
    private static readonly Dictionary<Type, bool> HasNonModelParameter = new();

    private ITranslateString _nls;

    /// <summary>
    /// When set and it returns true for an exception thrown by an event handler, the exception is
    /// swallowed; otherwise it propagates.
    /// </summary>
    public static Func<View, Exception, bool> ExceptionHandler;

    protected new virtual void StateHasChanged() => base.StateHasChanged();

    /// <summary>
    /// Created on first use from the concrete runtime type and kept for the instance's lifetime.
    /// </summary>
    protected ITranslateString Nls
    {
        [DebuggerStepThrough]
        get => _nls ??= (ITranslateString)TranslatorRegistry.Creator(GetType());
    }

    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object arg)
    {
        Task task;

        try
        {
            task = callback.InvokeAsync(arg);
        }
        catch (Exception e) when (ExceptionHandler?.Invoke(this, e) == true)
        {
            return Task.CompletedTask;
        }

        StateHasChanged();

        // A task that completed or was canceled synchronously needs no second render; a pending or
        // faulted one is awaited and rendered again afterwards.
        return task.Status is TaskStatus.RanToCompletion or TaskStatus.Canceled
            ? Task.CompletedTask
            : CallStateHasChangedOnAsyncCompletion(task);
    }

    private async Task CallStateHasChangedOnAsyncCompletion(Task task)
    {
        try
        {
            await task;
        }
        catch (Exception e) when (ExceptionHandler?.Invoke(this, e) == true)
        {
        }

        StateHasChanged();
    }

    protected internal bool HasNonModelParameters()
    {
        // The cache is static and shared by all instances, so access to it is serialized.
        lock (HasNonModelParameter)
        {
            return HasNonModelParameter.GetOrAdd(GetType(), DetectNonModelParameter);
        }
    }

    private static bool DetectNonModelParameter(Type type)
    {
        try
        {
            // Any property other than Model that carries Parameter or CascadingParameter counts,
            // public or not; if reflection fails the answer is true, which renders more often.
            return type
                .GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase)
                .Any(p => p.Name != "Model" && (p.GetCustomAttribute<ParameterAttribute>() != null || p.GetCustomAttribute<CascadingParameterAttribute>() != null));
        }
        catch (Exception)
        {
            return true;
        }
    }
}

public abstract class View<TModel> : View, IDisposable
{
    [Parameter]
    [EditorRequired]
    public TModel Model { get; set; }

    private TModel _model;
    private ModelObserver _modelObserver;
    private bool _pendingUpdate;
    private bool _shouldRender;
    private readonly bool _hasOtherParameters;

    protected View()
    {
        _hasOtherParameters = HasNonModelParameters();
    }

    /// <summary>
    /// Rendering is gated by a flag that OnParametersSet and StateHasChanged set.
    /// </summary>
    protected override bool ShouldRender() => _shouldRender;

    protected override void StateHasChanged()
    {
        _shouldRender = true;
        base.StateHasChanged();
    }

    protected override void OnParametersSet()
    {
        if (ReferenceEquals(_model, Model))
        {
            // Same model instance: a model without change notifications must be assumed changed,
            // while an observable model re-renders only if other parameters exist and
            // NonModelParameterChanged agrees. An observable model with no other parameters gives
            // false.
            _shouldRender = !(_model is INotifyPropertyChanged) || (_hasOtherParameters && NonModelParameterChanged());
        }
        else
        {
            _shouldRender = true;
            var previous = _model;
            // Order matters: the old observer is dropped before the new model is stored and
            // observed, and OnModelSet receives the previous model.
            UnsubscribeFromModel();
            _model = Model;
            SubscribeToModel();
            OnModelSet(previous);
        }
    }

    protected virtual bool NonModelParameterChanged()
    {
        return true;
    }

    protected virtual void OnModelSet(TModel previous)
    {
    }

    protected virtual bool IgnoreNestedPropertyChangesOf(PropertyInfo property)
    {
        return false;
    }

    protected virtual void ModelOrNestedModelHasChanged()
    {
    }

    private void UnsubscribeFromModel()
    {
        _modelObserver?.Dispose();
        _modelObserver = null;
    }

    private void SubscribeToModel()
    {
        if (Model is not INotifyPropertyChanged notifyPropertyChanged)
            return;

        _modelObserver = new ModelObserver(notifyPropertyChanged, OnModelChanged, IgnoreNestedPropertyChangesOf);
    }

    private void OnModelChanged(object model, ModelChangeType type)
    {
        ModelOrNestedModelHasChanged();
        
        // Bursts of notifications are coalesced: the hook above runs for each one, but only one
        // render is scheduled through Task.Yield until it has run.
        if (_pendingUpdate)
            return;

        _pendingUpdate = true;

        Task.Yield().GetAwaiter().OnCompleted(() =>
        {
            _pendingUpdate = false;
            StateHasChanged();
        });
    }

    public virtual void Dispose()
    {
        UnsubscribeFromModel();
        _model = default;
    }
}
