/*
 * Edits a file path as a form field: stored values are kept in the form returned by
 * ToCultureInvariantPath, while the text shown is converted back with ToCultureVariantPath. In
 * read-only mode it renders a ReadOnlyField. Otherwise a FormItem wraps a TextField, and typed
 * edits flow through OnTextFieldValueChanged into CurrentValue. When OnInitialized finds an
 * IShowFileDialogs service, a pick button is added as the text field's suffix, and SelectFile
 * writes the chosen file's full path the same way. Focus and selection requests are forwarded to
 * the inner TextField captured during rendering.
 */
using Lordatec.Framework.Common.FileAccess;
using Lordatec.Framework.Presentation.Dialogs;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using System;
using System.IO;
using System.Threading.Tasks;

using static Lordatec.Framework.Check;

#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor;

public class FileField : InputField<string>, ITextFocusTarget, IFocusTarget
{
  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    if (IsReadOnly)
    {
      __builder.OpenComponent<ReadOnlyField>(0);
      __builder.AddMultipleAttributes(1, AdditionalAttributes);
      __builder.AddComponentParameter(2, "Id", Id);
      __builder.AddComponentParameter(3, "Label", Label);
      __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
      {
        __builder2.AddContent(5, CurrentValueAsString!.ToCultureVariantPath());
        __builder2.AddMarkupContent(6, "\r\n      ");
        __builder2.AddContent(7, ChildContent);
      }));
      __builder.CloseComponent();
    }
    else
    {
      __builder.OpenComponent<FormItem>(8);
      __builder.AddComponentParameter(9, "Label", Label);
      // FullWidth adds a second class: true gives "dd-file-field dd-full-width", false gives just
      // "dd-file-field".
      __builder.AddComponentParameter(10, "class", "dd-file-field" + (FullWidth ? " dd-full-width" : ""));
      __builder.AddAttribute(11, "ChildContent", (RenderFragment)((__builder2) =>
      {
        __builder2.OpenElement(12, "div");
        __builder2.AddAttribute(13, "class", "dd-file-field-container dd-fill");
        __builder2.AddAttribute(14, "style", AdditionalStyles);
        __builder2.OpenComponent<TextField>(15);
        __builder2.AddMultipleAttributes(16, AdditionalAttributes);
        __builder2.AddComponentParameter(17, "Value", CurrentValue.ToCultureVariantPath());
        __builder2.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTextFieldValueChanged));
        __builder2.AddComponentParameter(19, "Id", Id);
        __builder2.AddComponentParameter(20, "IsEnabled", IsEnabled);
        __builder2.AddComponentParameter(21, "IsReadOnly", IsReadOnly);
        __builder2.AddComponentParameter(22, "AutoFocus", AutoFocus);
        __builder2.AddComponentParameter(23, "Placeholder", Placeholder);
        // Validation state belongs to this field, not to the TextField; its error message,
        // modified flag and validity are passed down from the base input state.
        __builder2.AddComponentParameter(24, "CustomValidation", true);
        __builder2.AddComponentParameter(25, "CustomErrorMessage", ErrorMessage);
        __builder2.AddComponentParameter(26, "CustomIsModified", IsModified);
        __builder2.AddComponentParameter(27, "CustomIsValid", !IsInvalid);
        __builder2.AddComponentParameter(28, "class", "dd-large dd-fill " + AdditionalClasses);
        __builder2.AddAttribute(29, "ChildContent", (RenderFragment)((__builder3) =>
        {
          // The pick button exists only when a dialog service was resolved, so without one the UI
          // offers no way to reach SelectFile.
          if (FileDialogs != null)
          {
            __builder3.OpenElement(30, "div");
            __builder3.AddAttribute(31, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SelectFile));
            __builder3.AddAttribute(32, "slot", "suffix");
            __builder3.AddAttribute(33, "class", "dd-file-field-select-button dd-field-button");
            __builder3.OpenComponent<Icon>(34);
            __builder3.AddComponentParameter(35, "Name", "pick");
            __builder3.AddComponentParameter(36, "class", "dd-small");
            __builder3.CloseComponent();
            __builder3.CloseElement();
          }
        }));
        // Keeps the rendered TextField so the focus interface members below can delegate to it; it
        // stays null until the first render.
        __builder2.AddComponentReferenceCapture(37, (object __value) => { _textField = (TextField)__value; });
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(38, "\r\n      ");
        __builder2.AddContent(39, ChildContent);
        __builder2.CloseElement();
      }));
      __builder.CloseComponent();
    }
  }

  [Parameter]
  public string? Filter { get; set; }

  [Parameter]
  public string? InitialDirectory { get; set; }

  [Parameter]
  public string? Placeholder { get; set; }

  protected override void OnInitialized()
  {
    base.OnInitialized();

    // GetService is used instead of injection, so a missing registration leaves FileDialogs null
    // rather than failing, and no pick button is rendered.
    FileDialogs = ServiceProvider.GetService(typeof(IShowFileDialogs)) as IShowFileDialogs;
  }

  /// <summary>
  /// Parsing never fails and never reports an error; any text is accepted and normalized to the
  /// invariant path form.
  /// </summary>
  protected override bool TryParseValueFromString(string? value, out string? result, out string? validationErrorMessage)
  {
    result = value.ToCultureInvariantPath();
    validationErrorMessage = null;
    return true;
  }

  protected void SelectFile()
  {
    // Precondition for callers that reach this method other than through the button: OnInitialized
    // must have found a dialog service.
    StateF(FileDialogs != null, $"No component for the {nameof(IShowFileDialogs)} service has been registered in the container.");

    // Single selection, so only the first returned file is used; a null InitialDirectory is passed
    // as an empty default path.
    FileInfo[] files = FileDialogs!.ShowOpenDialog(new OpenFileDialogArguments { MultiSelect = false, Filter = Filter, DefaultPath = InitialDirectory ?? String.Empty });
    // A null or empty result leaves the current value unchanged.
    if (files.IsNullOrEmpty())
      return;

    CurrentValue = files[0].FullName.ToCultureInvariantPath();
  }

  protected virtual void OnTextFieldValueChanged(string? newValue)
  {
    CurrentValue = newValue.ToCultureInvariantPath();
  }

  private IShowFileDialogs? FileDialogs { get; set; }

  [Inject]
  private IServiceProvider ServiceProvider { get; set; } = null!;

  private TextField? _textField;

  async Task ITextFocusTarget.FocusAndSelectAsync(IJSRuntime jsRuntime, int startIndex, int endIndex)
  {
    if (_textField != null)
      await ((ITextFocusTarget)_textField).FocusAndSelectAsync(jsRuntime, startIndex, endIndex);
  }

  async Task<(int startIndex, int endIndex)> ITextFocusTarget.GetSelectionAsync(IJSRuntime jsRuntime)
  {
    // The two focus methods do nothing before the first render, but reading the selection requires
    // the captured TextField.
    State(_textField != null, "Component has not been rendered yet!");

    return await ((ITextFocusTarget)_textField!).GetSelectionAsync(jsRuntime);
  }

  async Task IFocusTarget.FocusAsync(IJSRuntime jsRuntime)
  {
    if (_textField != null)
      await ((IFocusTarget)_textField).FocusAsync(jsRuntime);
  }
}
