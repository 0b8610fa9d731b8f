/*
 * Date input built on InputField<DateTime?> that renders either a read-only field showing the date
 * as text or a dd-date-field element that exchanges values as invariant yyyy-MM-dd strings. Edits
 * from the element flow through HandleChange into CurrentValueAsString, which the base class turns
 * into a value through TryParseValueFromString. The same format is used for the minimum, maximum
 * and initial-position attributes, so all dates reach the element in one form.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Lordatec.Framework.Presentation.Razor
{
#pragma warning disable CA1823 // Avoid unused private fields
    public class DateField : InputField<DateTime?>
    {
        /// <summary>
        /// Used for both formatting and parsing, so any value this component writes parses back
        /// exactly.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The read-only branch returns early and shows the value in the current culture's
            // short date form; a null value shows nothing.
            if (IsReadOnly)
            {
                __builder.OpenComponent<ReadOnlyField>(0);
                __builder.AddMultipleAttributes(1, RuntimeHelpers.TypeCheck<IEnumerable<KeyValuePair<string, object>>>((IEnumerable<KeyValuePair<string, object>>)AdditionalAttributes));
                __builder.AddComponentParameter(2, "Id", RuntimeHelpers.TypeCheck<string>(Id));
                __builder.AddComponentParameter(3, "Label", RuntimeHelpers.TypeCheck<string>(Label));
                __builder.AddComponentParameter(4, "InputWidth", "var(--dd-date-field-input-width)");
                __builder.AddComponentParameter(5, "WithBorder", RuntimeHelpers.TypeCheck<bool>(ReadOnlyWithBorder));
                __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.AddContent(7, CurrentValue?.ToShortDateString());
                    __builder2.AddMarkupContent(8, "\r\n      ");
                    __builder2.AddContent(9, ChildContent);
                }));
                __builder.CloseComponent();
                return;
            }

            __builder.OpenElement(10, "dd-date-field");
            __builder.AddMultipleAttributes(11, RuntimeHelpers.TypeCheck<IEnumerable<KeyValuePair<string, object>>>((IEnumerable<KeyValuePair<string, object>>)AdditionalAttributes));
            __builder.AddAttribute<ChangeEventArgs>(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, new Action<ChangeEventArgs>(HandleChange)));
            __builder.AddAttribute(13, "id", Id);
            __builder.AddAttribute(14, "class", "dd-form-item " + AdditionalClasses);
            __builder.AddAttribute(15, "label", Label);
            __builder.AddAttribute(16, "value", CurrentValueAsString);
            __builder.AddAttribute(17, "placeholder", Placeholder);
            // Null bounds format to null attributes, which Blazor leaves off the element.
            __builder.AddAttribute(18, "initial-position", FormatValueAsString(InitialPosition));
            __builder.AddAttribute(19, "min", FormatValueAsString(Minimum));
            __builder.AddAttribute(20, "max", FormatValueAsString(Maximum));
            __builder.AddAttribute(21, "disabled", !IsEnabled);
            __builder.AddAttribute(22, "readonly", IsReadOnly);
            __builder.AddAttribute(23, "spellcheck", "false");
            __builder.AddAttribute(24, "autofocus", AutoFocus);
            __builder.AddAttribute(25, "autoselect", AutoSelect);
            __builder.AddAttribute(26, "auto-open-disabled", !IsAutoOpenEnabled);
            __builder.AddAttribute(27, "modified", IsModified);
            __builder.AddAttribute(28, "invalid", IsInvalid);
            __builder.AddAttribute(29, "error", ErrorMessage);
            __builder.AddElementReferenceCapture(30, __value => FocusElement = __value);
            __builder.AddContent(31, ChildContent);
            __builder.CloseElement();
        }

        [Parameter]
        public DateTime? Minimum { get; set; }

        [Parameter]
        public DateTime? Maximum { get; set; }

        [Parameter]
        public DateTime? InitialPosition { get; set; }

        [Parameter]
        public bool IsAutoOpenEnabled { get; set; } = true;

        [Parameter]
        public string? Placeholder { get; set; }

        [Parameter]
        public bool AutoSelect { get; set; }

        /// <summary>
        /// A missing or non-string value becomes an empty string, which TryParseValueFromString
        /// rejects.
        /// </summary>
        protected virtual void HandleChange(ChangeEventArgs args)
            => CurrentValueAsString = args.Value as string ?? string.Empty;

        /// <summary>
        /// A null value formats to null rather than an empty string.
        /// </summary>
        protected override string? FormatValueAsString(DateTime? value)
            => !value.HasValue
               ? null
               : value.Value.ToString(DateFormat, CultureInfo.InvariantCulture);

        protected override bool TryParseValueFromString(string value, [NotNullWhen(true)] out DateTime? result, out string validationErrorMessage)
        {
            // Parsing needs the exact pattern and marks the result as local time. Both outcomes
            // leave the error message null.
            if (DateTime.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dateTime))
            {
                result = dateTime;
                validationErrorMessage = null!;
                return true;
            }

            result = default;
            validationErrorMessage = null!;
            return false;
        }
    }
#pragma warning restore CA1823 // Avoid unused private fields
}
