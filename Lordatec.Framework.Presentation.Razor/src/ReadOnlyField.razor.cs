/*
 * Shows read-only content inside a FormItem with an optional label. The content div takes its
 * class from WithBorder and AdditionalClasses, and its width from InputWidth through a CSS
 * variable.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class ReadOnlyField : RazorComponent {
  [Parameter]
  public string? Label { get; set; }
  [Parameter]
  public bool WithBorder { get; set; } = false;
  [Parameter]
  public string? InputWidth { get; set; }

  private string ContentStyle => $"--dd-read-only-field-input-width: {ContentWidth};";

  /// <summary>
  /// Example: WithBorder true and AdditionalClasses "dd-fill wide" give "dd-read-only-field-content
  /// dd-input-field dd-fill". Contains matches substrings, and a null AdditionalClasses adds no
  /// fill class.
  /// </summary>
  private string ContentClass =>
    "dd-read-only-field-content"
    + (WithBorder ? " dd-input-field" : "")
    + (AdditionalClasses?.Contains("dd-fill") ?? false ? " dd-fill" : "");

  /// <summary>
  /// A null or empty InputWidth falls back to max-content.
  /// </summary>
  private string ContentWidth =>
    !string.IsNullOrEmpty(InputWidth) ? InputWidth : "max-content";

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenComponent<FormItem>(0);
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddComponentParameter(2, "Id", Id);
    builder.AddComponentParameter(3, "Label", Label);
    builder.AddComponentParameter(4, "class", "dd-read-only-field " + AdditionalClasses);
    builder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder => {
      itemBuilder.OpenElement(6, "div");
      itemBuilder.AddAttribute(7, "class", ContentClass);
      itemBuilder.AddAttribute(8, "style", ContentStyle);
      itemBuilder.AddContent(9, ChildContent);
      itemBuilder.CloseElement();
    }));
    builder.CloseComponent();
  }
}
