using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// A focus target with text whose selection can be set and read.
/// </summary>
public interface ITextFocusTarget : IFocusTarget
{
  /// <summary>
  /// Focuses the element and selects the text from startIndex up to endIndex.
  /// </summary>
  public async Task FocusAndSelectAsync(IJSRuntime jsRuntime, int startIndex, int endIndex)
  {
    var fieldReference = await GetFocusElementAsync();
    if (fieldReference.IsValid())
      await jsRuntime.InvokeVoidAsync("lordatecFocusAndSelectText", fieldReference, startIndex, endIndex);
  }

  /// <summary>
  /// Reads the start and end index of the selected text.
  /// </summary>
  public async Task<(int startIndex, int endIndex)> GetSelectionAsync(IJSRuntime jsRuntime)
  {
    var fieldReference = await GetFocusElementAsync();
    Check.State(fieldReference.IsValid(), "Component has not been rendered yet!");

    var selection = await jsRuntime.InvokeAsync<int[]>("lordatecGetTextSelection", fieldReference);
    return (selection[0], selection[1]);
  }
}
