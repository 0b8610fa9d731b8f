using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// A field whose list of items can be opened from code.
/// </summary>
public interface ISelectField
{
  Task OpenListAsync(IJSRuntime jsRuntime, bool open = true);
}
