/*
 * Renders a column-layout div that holds one Attention component per element of Items, giving each
 * the same Icon and the fragment that ChildContent builds for that element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Shows one message per item, each rendered by ChildContent in an Attention with the Icon.
/// </summary>
public class MessageList<TItem> : ComponentBase
{
  [Parameter]
  public IEnumerable<TItem>? Items { get; set; }

  [Parameter]
  public string? Icon { get; set; }

  [Parameter]
  public RenderFragment<TItem>? ChildContent { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "dd-message-list dd-column-layout dd-flow-direction-column");
    // When Items is null, the div is rendered empty.
    foreach (var item in Items ?? [])
    {
      // Every item uses the same sequence numbers and has no key, so on re-render Blazor pairs the
      // Attentions by their position in the list.
      builder.OpenComponent<Attention>(3);
      builder.AddComponentParameter(4, "Icon", Icon);
      // Without ChildContent, each Attention gets a null ChildContent.
      builder.AddComponentParameter(5, "ChildContent", ChildContent?.Invoke(item));
      builder.CloseComponent();
    }

    builder.CloseElement();
  }
}
