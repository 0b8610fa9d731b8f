/*
 * Base class for components that expose one element to focus. A derived class sets FocusElement,
 * for example through an element reference capture. Callers that ask for the element before the
 * first render wait on a task that completes once that render finishes. FocusAsync awaits the
 * element and runs the focus script only when the element has been rendered.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public abstract class FocusTarget : RazorComponent, IFocusTarget
{
  private readonly TaskCompletionSource<ElementReference> _getFocusElementTask = new();

  [Parameter]
  public bool AutoFocus { get; set; }

  protected ElementReference FocusElement { get; set; }

  Task<ElementReference> IFocusTarget.GetFocusElementAsync() => GetFocusElementAsync();

  protected Task<ElementReference> GetFocusElementAsync()
  {
    // After the first render the task is complete, so the current FocusElement is returned, which
    // reflects any later re-capture.
    if (!_getFocusElementTask.Task.IsCompleted)
      return _getFocusElementTask.Task;

    return Task.FromResult(FocusElement);
  }

  protected override void OnAfterRender(bool firstRender)
  {
    // The task is completed on the first render only, because SetResult throws if it is called a
    // second time.
    if (firstRender)
      _getFocusElementTask.SetResult(FocusElement);

    base.OnAfterRender(firstRender);
  }
}

public interface IFocusTarget
{
  protected Task<ElementReference> GetFocusElementAsync();

  public async Task FocusAsync(IJSRuntime jsRuntime)
  {
    var fieldReference = await GetFocusElementAsync();
    if (fieldReference.IsValid())
      await jsRuntime.InvokeVoidAsync("lordatecFocusElement", fieldReference);
  }
}
