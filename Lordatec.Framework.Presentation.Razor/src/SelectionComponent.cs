using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Base of the components that show Items and let the user select one. The element reports the
/// selection through its change event with the id of the selected item; a value that is no id goes
/// to <see cref="HandleCustomValue"/>.
/// </summary>
public abstract class SelectionComponent<TItem> : FocusTarget
{
  [Parameter]
  public IEnumerable<TItem>? Items { get; set; }

  [Parameter]
  public TItem? SelectedItem { get; set; }

  [Parameter]
  public EventCallback<TItem> SelectedItemChanged { get; set; }

  protected override void OnParametersSet()
  {
    base.OnParametersSet();

    // Brings the component's own selection in line with the SelectedItem parameter.
    SetSelectedItem(SelectedItem!);
  }

  /// <summary>
  /// Selects the item in the component.
  /// </summary>
  /// <returns>Whether the selection has changed.</returns>
  protected abstract bool SetSelectedItem(TItem item);

  /// <summary>
  /// Gets the item shown under the id.
  /// </summary>
  internal abstract bool TryGetItem(ulong itemId, out TItem item);

  /// <summary>
  /// Handles a change event value that is no item id.
  /// </summary>
  protected virtual Task HandleCustomValue(string value) => Task.CompletedTask;

  /// <summary>
  /// An id that stands for no item (0, or an item no longer shown) clears the selection.
  /// </summary>
  protected async Task HandleChange(ChangeEventArgs args)
  {
    var value = args.Value?.ToString() ?? string.Empty;
    if (!ulong.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var itemId))
    {
      await HandleCustomValue(value);
      return;
    }

    var item = TryGetItem(itemId, out var foundItem) ? foundItem : default!;
    if (!SetSelectedItem(item))
      return;

    SelectedItem = item;
    await SelectedItemChanged.InvokeAsync(item);
  }
}
