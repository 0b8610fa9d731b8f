using Lordatec.Framework.Presentation.Razor.PresentationBinding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Renders the view that the <see cref="ViewLocator"/> finds for the type of Model, passing the
/// model on; renders nothing without a model.
/// </summary>
public sealed class RenderView : ComponentBase
{
  [Parameter]
  public object? Model { get; set; }

  [Inject]
  private ViewLocator ViewLocator { get; set; } = null!;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    if (Model is null)
      return;

    var viewType = ViewLocator.FindViewType(Model.GetType());
    Check.State(viewType != null, "No view found for the model type {0}", Model.GetType());

    builder.OpenComponent(0, viewType);
    builder.AddComponentParameter(1, "Model", Model);
    builder.CloseComponent();
  }
}
