/*
 * Edits a directory path as a form field, shown either as plain read-only text or as a TextField
 * with an optional folder-picker button. Values shown to the user go through ToCultureVariantPath.
 * Every path coming back, whether typed, parsed or picked, goes through ToCultureInvariantPath
 * before it reaches CurrentValue. The picker button appears only when an IShowFolderBrowser
 * service is resolved in OnInitialized. Focus and selection requests are passed on to the inner
 * TextField captured at render time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Presentation.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public class DirectoryField : InputField<string>, ITextFocusTarget
{
    /// <summary>
    /// Null when no IShowFolderBrowser is registered, since GetService returns null for unknown
    /// services; a null value hides the pick button.
    /// </summary>
    private IShowFolderBrowser? FolderBrowser { get; set; }

    [Inject]
    private IServiceProvider ServiceProvider { get; set; } = null!;

    /// <summary>
    /// A path segment appended to a picked directory with Path.Combine; typed values do not get it.
    /// </summary>
    [Parameter]
    public string? Suffix { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    /// <summary>
    /// Set by the reference capture. It stays null in read-only mode, where no TextField is
    /// rendered.
    /// </summary>
    private TextField? _textField;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (IsReadOnly)
        {
            __builder.OpenComponent<ReadOnlyField>(0);
            __builder.AddMultipleAttributes(1, AdditionalAttributes);
            __builder.AddComponentParameter(2, "Id", Id);
            __builder.AddComponentParameter(3, "Label", Label);
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder2)
			{
				__builder2.AddContent(5, CurrentValueAsString.ToCultureVariantPath());
				__builder2.AddMarkupContent(6, "\r\n      ");
				__builder2.AddContent(7, ChildContent);
			});
            __builder.CloseComponent();
            return;
        }
        __builder.OpenComponent<FormItem>(8);
        __builder.AddComponentParameter(9, "Label", Label);
        __builder.AddComponentParameter(10, "class", "dd-directory-field" + (FullWidth ? " dd-full-width" : ""));
        __builder.AddAttribute(11, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder2)
		{
			__builder2.OpenElement(12, "div");
			__builder2.AddAttribute(13, "class", "dd-directory-field-container dd-fill");
			__builder2.AddAttribute(14, "style", AdditionalStyles);
			__builder2.OpenComponent<TextField>(15);
			__builder2.AddMultipleAttributes(16, AdditionalAttributes);
			__builder2.AddComponentParameter(17, "Value", CurrentValue.ToCultureVariantPath());
			__builder2.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTextFieldValueChanged));
			__builder2.AddComponentParameter(19, "Id", Id);
			__builder2.AddComponentParameter(20, "IsEnabled", IsEnabled);
			__builder2.AddComponentParameter(21, "IsReadOnly", IsReadOnly);
			__builder2.AddComponentParameter(22, "AutoFocus", base.AutoFocus);
			__builder2.AddComponentParameter(23, "Placeholder", Placeholder);
			// The inner TextField does no validation of its own. Its validation state, error
			// message and modified flag all come from this InputField.
			__builder2.AddComponentParameter(24, "CustomValidation", true);
			__builder2.AddComponentParameter(25, "CustomErrorMessage", ErrorMessage);
			__builder2.AddComponentParameter(26, "CustomIsModified", IsModified);
			__builder2.AddComponentParameter(27, "CustomIsValid", !IsInvalid);
			__builder2.AddComponentParameter(28, "class", "dd-large dd-fill " + AdditionalClasses);
			__builder2.AddAttribute(29, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
			{
				if (FolderBrowser != null)
				{
					__builder3.OpenElement(30, "div");
					__builder3.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PickDirectory));
					__builder3.AddAttribute(32, "slot", "suffix");
					__builder3.AddAttribute(33, "class", "dd-directory-field-select-button dd-field-button");
					__builder3.OpenComponent<Icon>(34);
					__builder3.AddComponentParameter(35, "Name", "pick");
					__builder3.AddComponentParameter(36, "class", "dd-small");
					__builder3.CloseComponent();
					__builder3.CloseElement();
				}
			});
			__builder2.AddComponentReferenceCapture(37, delegate(object __value)
			{
				_textField = (TextField)__value;
			});
			__builder2.CloseComponent();
			__builder2.AddMarkupContent(38, "\r\n      ");
			__builder2.AddContent(39, ChildContent);
			__builder2.CloseElement();
		});
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        FolderBrowser = ServiceProvider.GetService(typeof(IShowFolderBrowser)) as IShowFolderBrowser;
    }

    /// <summary>
    /// Parsing never fails. Any string is accepted after conversion to the invariant path form, and
    /// no error message is set.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out string? result, out string? validationErrorMessage)
    {
        result = value.ToCultureInvariantPath();
        validationErrorMessage = null;
        return true;
    }

    /// <summary>
    /// The picker starts from CurrentValue, and a blank or whitespace result counts as a cancel
    /// that leaves the value unchanged. Otherwise forward slashes become the platform separator and
    /// Suffix is appended. For example, on Windows "C:/data" with Suffix "out" gives C:\data\out
    /// before the invariant conversion. A rooted Suffix replaces the directory, as Path.Combine
    /// does.
    /// </summary>
    protected async Task PickDirectory()
    {
        // The pick button is rendered only when FolderBrowser is set, so this guard matters for
        // direct calls.
        Check.StateF(FolderBrowser != null, $"No component for the {nameof(IShowFolderBrowser)} service has been registered in the container.");
        string directory = await FolderBrowser!.ShowFolderBrowserAsync(CurrentValue);
        if (string.IsNullOrWhiteSpace(directory))
        {
            return;
        }
        directory = directory.Replace('/', Path.DirectorySeparatorChar);
        if (!string.IsNullOrWhiteSpace(Suffix))
        {
            directory = Path.Combine(directory, Suffix!);
        }
        CurrentValue = directory.ToCultureInvariantPath();
    }

    protected void OnTextFieldValueChanged(string newValue)
    {
        CurrentValue = newValue.ToCultureInvariantPath();
    }

    /// <summary>
    /// Before the first render, or in read-only mode, there is no TextField and the call does
    /// nothing.
    /// </summary>
    async Task ITextFocusTarget.FocusAndSelectAsync(IJSRuntime jsRuntime, int startIndex, int endIndex)
    {
        if (_textField != null)
        {
            await ((ITextFocusTarget)_textField).FocusAndSelectAsync(jsRuntime, startIndex, endIndex);
        }
    }

    /// <summary>
    /// Unlike the focus methods, this one cannot fall back to doing nothing. It fails the
    /// Check.State guard when no TextField has been rendered.
    /// </summary>
    async Task<(int, int)> ITextFocusTarget.GetSelectionAsync(IJSRuntime jsRuntime)
    {
        Check.State(_textField != null, "Component has not been rendered yet!");
        return await ((ITextFocusTarget)_textField!).GetSelectionAsync(jsRuntime);
    }

    async Task IFocusTarget.FocusAsync(IJSRuntime jsRuntime)
    {
        if (_textField != null)
        {
            await ((IFocusTarget)_textField).FocusAsync(jsRuntime);
        }
    }
}
