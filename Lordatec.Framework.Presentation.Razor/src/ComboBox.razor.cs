/*
 * Shows a combo box either as a read-only text field or as a "dd-combo-box" custom element, with
 * the items, selection and options passed as attributes. Items are serialized to JSON as id/value
 * pairs, and each item also gets a keyed template child. After the first render, a .NET object
 * reference is registered with script through "lordatecSetComboBoxObserver", so script can call
 * HandleChange with the chosen item id and the typed text. Disposal calls that same function
 * without the reference and then disposes the reference. Field state such as ItemList,
 * FocusElement, IsModified and IsInvalid comes from the OptionsField base.
 */
using System.Globalization;
using System.Text.Json;
using Lordatec.Framework;
using Lordatec.Framework.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor
{
  public class ComboBox<TItem> : OptionsField<TItem>, ITextFocusTarget, IAsyncDisposable
  {
    [Parameter]
    public Func<TItem, string>? ItemValueFunc { get; set; }

    [Parameter]
    public bool IsAutoOpenEnabled { get; set; } = true;

    [Parameter]
    public AutoCompletionMode? AutoCompletionMode { get; set; } = Lordatec.Framework.Presentation.Razor.AutoCompletionMode.FirstMatch;

    [Parameter]
    public bool AllowCustomValue { get; set; }

    [Parameter]
    public TextSearchMode? TextSearchMode { get; set; }

    [Parameter]
    public string? CustomValue { get; set; }

    [Parameter]
    public EventCallback<string?> CustomValueChanged { get; set; }

    [Parameter]
    public bool HideToggleButton { get; set; }

    [Parameter]
    public bool DisableFiltering { get; set; }

    /// <summary>
    /// Created in the constructor, handed to script on the first render, and disposed in
    /// DisposeAsyncCore.
    /// </summary>
    private readonly DotNetObjectReference<ComboBox<TItem>> _jsRef;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // In read-only mode, only the current value text and ChildContent render. The early return
      // skips the custom element and every script call tied to it.
      if (IsReadOnly)
      {
        builder.OpenComponent<ReadOnlyField>(0);
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddComponentParameter(2, "Id", Id);
        builder.AddComponentParameter(3, "Label", Label);
        builder.AddComponentParameter(4, "WithBorder", ReadOnlyWithBorder);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
          content.OpenElement(6, "span");
          content.AddAttribute(7, "class", "dd-nowrap");
          content.AddContent(8, CurrentValueAsString);
          content.CloseElement();
          content.AddMarkupContent(9, "\r\n      ");
          content.AddContent(10, ChildContent);
        }));
        builder.CloseComponent();
        return;
      }

      builder.OpenElement(11, "dd-combo-box");
      builder.AddMultipleAttributes(12, AdditionalAttributes);
      builder.AddAttribute(13, "id", Id);
      builder.AddAttribute(14, "class", "dd-form-item " + AdditionalClasses);
      builder.AddAttribute(15, "items", SerializeItems());
      // Both the label path and the value path point at "value", so the element shows the text
      // from GetItemValue and also uses it as the value.
      builder.AddAttribute(16, "item-id-path", "id");
      builder.AddAttribute(17, "item-label-path", "value");
      builder.AddAttribute(18, "item-value-path", "value");
      builder.AddAttribute(19, "selected-item", SerializeSelectedItem());
      builder.AddAttribute(20, "label", Label);
      builder.AddAttribute(21, "disabled", !IsEnabled);
      builder.AddAttribute(22, "readonly", IsReadOnly);
      builder.AddAttribute(23, "placeholder", Placeholder);
      builder.AddAttribute(24, "allow-custom-value", AllowCustomValue);
      builder.AddAttribute(25, "custom-value", CustomValue);
      builder.AddAttribute(26, "auto-open-disabled", !IsAutoOpenEnabled);
      // A null mode yields a null attribute value, and Blazor leaves such attributes out of the
      // markup.
      builder.AddAttribute(27, "text-search-mode", TextSearchMode.HasValue ? TextSearchModeEx.ToAttribute(TextSearchMode.Value) : null);
      builder.AddAttribute(28, "auto-completion-mode", AutoCompletionMode.HasValue ? AutoCompletionModeEx.ToAttribute(AutoCompletionMode.Value) : null);
      builder.AddAttribute(29, "hide-toggle-button", HideToggleButton);
      builder.AddAttribute(30, "modified", IsModified);
      builder.AddAttribute(31, "invalid", IsInvalid);
      builder.AddAttribute(32, "error", ErrorMessage);
      builder.AddAttribute(33, "spellcheck", "false");
      builder.AddAttribute(34, "autofocus", AutoFocus);
      builder.AddAttribute(35, "disable-filtering", DisableFiltering);
      builder.AddElementReferenceCapture(36, element => FocusElement = element);

      // Each entry's div id is the same invariant id string that ToSerializableEntry writes.
      // SetKey on that id lets diffing keep the matching templates when the list changes.
      foreach (ItemList<TItem>.Entry entry in ItemList.Entries)
      {
        string id = entry.Id.ToString(CultureInfo.InvariantCulture);
        builder.OpenElement(37, "dd-template");
        builder.SetKey(id);
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "id", id);
        if (ItemTemplate != null)
        {
          builder.AddContent(40, ItemTemplate(entry.Item));
        }
        else
        {
          builder.AddContent(41, GetItemValue(entry.Item));
        }
        builder.CloseElement();
        builder.CloseElement();
      }

      builder.AddContent(42, ChildContent);
      builder.CloseElement();
    }

    public async Task ClearAsync()
    {
      Check.ArgumentNotNull(JsRuntime);

      // The clear call runs only after a render has captured the element reference.
      if (FocusElement.IsValid())
      {
        await JsRuntime.InvokeVoidAsync("lordatecClearComboBox", FocusElement);
      }
    }

    public ComboBox() : base()
    {
      _jsRef = DotNetObjectReference.Create(this);
    }

    public async ValueTask DisposeAsync()
    {
      await DisposeAsyncCore();
      GC.SuppressFinalize(this);
    }

    // Virtual so an inheriting class can do its own cleanup and then call back here
    protected virtual async ValueTask DisposeAsyncCore()
    {
      // The element is passed without the .NET reference, and this runs before _jsRef is disposed.
      await JsRuntime!.InvokeVoidAsync("lordatecSetComboBoxObserver", FocusElement);
      _jsRef.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
      await base.OnAfterRenderAsync(firstRender);
      if (firstRender)
      {
        // This waits for the first render, because FocusElement is only captured while rendering.
        await JsRuntime!.InvokeVoidAsync("lordatecSetComboBoxObserver", FocusElement, _jsRef);
      }

    }

    [JSInvokable]
    public async Task HandleChange(string selectedItemId, string? inputText)
    {
      CurrentValueAsString = selectedItemId;
      // Custom text is published only when it differs from CustomValue. After the awaited
      // callback, CustomValue is read again, so NotifyFieldChanged fires only if custom values are
      // allowed and the value still equals the typed text.
      if (inputText != CustomValue)
      {
        CustomValue = inputText;
        await CustomValueChanged.InvokeAsync(inputText);
        if (AllowCustomValue && CustomValue == inputText)
        {
          NotifyFieldChanged();
        }
      }
    }

    public async Task OpenListAsync(IJSRuntime jsRuntime, bool open = true)
    {
      // This uses the runtime passed in rather than the injected one, and sets the element's
      // "opened" attribute to open or close the list.
      await jsRuntime.InvokeVoidAsync("lordatecSetAttribute", await GetFocusElementAsync(), "opened", open);
    }

    private string SerializeItems()
    {
      return JsonSerializer.Serialize(ItemList.Entries.Select(ToSerializableEntry));
    }

    private string? SerializeSelectedItem()
    {
      ItemList<TItem>.Entry entry = ItemList.SelectedEntry;
      // An entry id of 0 is treated as no selection, so the attribute gets null and is left out.
      if (entry.Id == 0)
      {
        return null;
      }
      return JsonSerializer.Serialize(ToSerializableEntry(entry));
    }

    private object ToSerializableEntry(ItemList<TItem>.Entry entry)
    {
      // For example, an entry with id 5 and item text "Red" serializes as
      // {"id":"5","value":"Red"}.
      return new
      {
        id = entry.Id.ToInvariantString(),
        value = GetItemValue(entry.Item)
      };
    }

    private string GetItemValue(TItem item)
    {
      // Without ItemValueFunc, the item's own ToString supplies the text for the template, the
      // label and the value.
      if (ItemValueFunc == null)
      {
        return item!.ToString()!;
      }
      return ItemValueFunc(item);
    }

    [Inject] private IJSRuntime? JsRuntime { get; set; }
  }
}
