using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Base of the fields whose value is one of Items. The element reports the id of the chosen item
/// as text, which is parsed back to the item.
/// </summary>
public abstract class OptionsField<TItem> : InputField<TItem>
{
  [Parameter]
  public IEnumerable<TItem>? Items { get; set; }

  [Parameter]
  public RenderFragment<TItem>? ItemTemplate { get; set; }

  [Parameter]
  public string? Placeholder { get; set; }

  protected ItemList<TItem> ItemList { get; } = new();

  protected override void OnParametersSet()
  {
    ItemList.Assign(Items);
    base.OnParametersSet();
    ItemList.SetSelectedItem(CurrentValue);
  }

  protected override void OnValueChanged(TItem? oldValue, TItem? newValue)
  {
    ItemList.SetSelectedItem(newValue);
    base.OnValueChanged(oldValue, newValue);
  }

  /// <summary>
  /// Empty text selects no item; an id that is not in the list fails without a message.
  /// </summary>
  protected override bool TryParseValueFromString(string? value, out TItem? result, out string? validationErrorMessage)
  {
    validationErrorMessage = null;
    if (string.IsNullOrEmpty(value))
    {
      result = default;
      return true;
    }

    if (ulong.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var id) && ItemList.TryGetItem(id, out var item))
    {
      result = item;
      return true;
    }

    result = default;
    return false;
  }
}
