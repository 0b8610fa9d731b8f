using System.ComponentModel;
using System.Diagnostics;

namespace Lordatec.Framework.Presentation
{
  /// <summary>
  /// Helper class to register <see cref="INotifyPropertyChanged"/> events.
  /// </summary>
  [DebuggerStepThrough]
  public class PropertyChangeHandler : IDisposable
  {
    /// <summary>
    /// Initializes a new instance from any object that implements the <see cref="INotifyPropertyChanged"/> interface.
    /// </summary>
    public PropertyChangeHandler(INotifyPropertyChanged notifier)
    {
      // The notifier's event holds this handler strongly, while the notifier is held only weakly.
      Check.ArgumentNotNull(notifier, nameof(notifier));
      notifier.PropertyChanged += OnPropertyChanged;
      NotifierReference = new(notifier);
    }

    /// <summary>
    /// Reference to the <see cref="INotifyPropertyChanged"/> object.
    /// </summary>
    public WeakReference NotifierReference { get; }

    /// <summary>
    /// List of property handlers.
    /// </summary>
    protected IList<Action> Handlers => _handlers;

    /// <summary>
    /// Adds a new handler which is used for all properties.
    /// </summary>
    /// <param name="handler">Handler to be added.</param>
    public virtual void AddHandler(Action handler)
    {
      Check.ArgumentNotNull(handler, nameof(handler));
      _handlers.Add(handler);
    }

    /// <summary>
    /// Adds a new handler which is only used for a specific property.
    /// </summary>
    /// <param name="propertyName">Property the handler is specific for.</param>
    /// <param name="handler">Handler to be added.</param>
    public virtual void AddPropertyHandler(string propertyName, Action handler)
    {
      Check.ArgumentNotNullOrEmpty(propertyName, nameof(propertyName));
      Check.ArgumentNotNull(handler, nameof(handler));

      // A list is created on first use per property; adding the same handler twice makes it run
      // twice.
      _propertyHandlers.GetOrAdd(propertyName, _ => new()).Add(handler);
    }

    private readonly List<Action> _handlers = new();
    private readonly Dictionary<string, List<Action>> _propertyHandlers = new();

    /// <summary>
    /// Invokes handlers for this instance.
    /// </summary>
    protected void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      // A null property name maps to the empty string, so only handlers stored under it would run.
      if (_propertyHandlers.TryGetValue(e.PropertyName ?? string.Empty,
            out var handlersForProperty))
        foreach (var handler in handlersForProperty.ToList())
          handler();

      // General handlers run after the property-specific ones.
      foreach (var handler in _handlers.ToList()) handler();
    }

    /// <summary>
    /// Removes all references to the handlers.
    /// </summary>
    public virtual void Dispose()
    {
      // Detaching needs the notifier to still be alive; the handler lists are cleared in any case.
      if (NotifierReference.Target is INotifyPropertyChanged notifier) notifier.PropertyChanged -= OnPropertyChanged;

      _handlers.Clear();
      _propertyHandlers.Clear();
    }
  }
}
