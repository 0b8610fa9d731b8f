using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// A button-like label around a hidden file input: clicking it opens the browser's file dialog, and
/// the chosen files are handed to OnFilesOpen.
/// </summary>
public class FilePicker : RazorComponent
{
  /// <summary>
  /// The file types offered, as in the accept attribute of a file input, e.g. ".pem".
  /// </summary>
  [Parameter]
  public string? Accept { get; set; }

  [Parameter]
  public bool Multiple { get; set; }

  [Parameter]
  public EventCallback<InputFileChangeEventArgs> OnFilesOpen { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "label");
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddAttribute(2, "id", Id);
    builder.AddAttribute(3, "class", "dd-file-picker " + AdditionalClasses);
    builder.AddContent(4, ChildContent);
    builder.OpenComponent<InputFile>(5);
    builder.AddComponentParameter(6, "OnChange", OnFilesOpen);
    builder.AddComponentParameter(7, "accept", Accept);
    builder.AddComponentParameter(8, "multiple", Multiple);
    builder.AddComponentParameter(9, "style", "display: none");
    builder.CloseComponent();
    builder.CloseElement();
  }
}
