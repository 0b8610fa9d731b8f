using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Lordatec.Framework.Presentation.Razor.PresentationBinding;

/// <summary>
/// Finds the view for a model among the views known at startup, each given with the model (screen)
/// type of its View&lt;TModel&gt; base. A model gets the view of its own type, else of its nearest
/// base type, else of an interface it implements.
/// </summary>
public sealed class ViewLocator
{
  private readonly ILogger<ViewLocator> _logger;
  private readonly Dictionary<Type, Type> _viewTypesByModelType = new();
  private readonly ConcurrentDictionary<Type, Type?> _resolvedViewTypes = new();

  public ViewLocator(ILogger<ViewLocator> logger, IEnumerable<(Type ViewType, Type ScreenType)> availableViewTypes)
  {
    _logger = logger;

    foreach (var (viewType, screenType) in availableViewTypes)
    {
      // The first view found for a model type is kept.
      if (!_viewTypesByModelType.TryAdd(screenType, viewType))
        _logger.LogWarning("View {ViewType} ignored: {ModelType} already has the view {KnownViewType}", viewType, screenType, _viewTypesByModelType[screenType]);
    }
  }

  /// <summary>
  /// Returns the view type for the model type, or null when there is none.
  /// </summary>
  public Type? FindViewType(Type modelType)
  {
    Check.ArgumentNotNull(modelType, nameof(modelType));

    return _resolvedViewTypes.GetOrAdd(modelType, ResolveViewType);
  }

  private Type? ResolveViewType(Type modelType)
  {
    for (var type = modelType; type != null; type = type.BaseType)
    {
      if (_viewTypesByModelType.TryGetValue(type, out var viewType))
        return viewType;
    }

    var interfaceViewType = modelType.GetInterfaces()
      .Select(i => _viewTypesByModelType.TryGetValue(i, out var viewType) ? viewType : null)
      .FirstOrDefault(v => v != null);

    if (interfaceViewType == null)
      _logger.LogError("No view found for the model type {ModelType}", modelType);

    return interfaceViewType;
  }
}
