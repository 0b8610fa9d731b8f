/*
 * Text input that raises the Search callback either when Enter or NumpadEnter is released or, if
 * Immediate is set, when the value changes by more than leading or trailing whitespace. Typed text
 * goes from HandleInput into CurrentValueAsString. TryParseValueFromString accepts every string
 * unchanged, so input never produces a validation error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor;

public partial class SearchField : InputField<string>, ITextFocusTarget
{
    [Parameter] public bool Immediate { get; set; } = true;
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public RenderFragment Submit { get; set; }
    [Parameter] public RenderFragment Discard { get; set; }

    [Parameter] public EventCallback<string> Search { get; set; }

    public void SearchFor(string searchValue)
    {
        CurrentValue = searchValue;
    }

    protected virtual void HandleInput(ChangeEventArgs args)
    {
        // A null or non-string event value becomes an empty string before it is stored.
        CurrentValueAsString = args.Value as string ?? string.Empty;
    }

    protected virtual void HandleKeyUp(KeyboardEventArgs args)
    {
        if (args.Key is "Enter" or "NumpadEnter")
        {
            Search.InvokeAsync(CurrentValue);
        }
    }

    protected override void OnValueChanged(string oldValue, string newValue)
    {
        // Comparing trimmed values means "abc" changing to "abc " raises no search, and null to
        // null is treated as unchanged.
        if (oldValue?.Trim() == newValue?.Trim())
        {
            return;
        }

        if (Immediate)
        {
            Search.InvokeAsync(CurrentValue);
        }
    }

    protected override bool TryParseValueFromString(string value, out string result, out string validationErrorMessage)
    {
        result = value;
        validationErrorMessage = null;
        return true;
    }
}
