/*
 * Shows a confirmation prompt from a ConfirmDialogModel inside a MessageDialog. The body stacks
 * the message, an optional secondary description, an optional recommendation section and an
 * optional checkbox, and the footer holds a cancel and a confirm button. The header close and the
 * cancel button both call Model.Close with false, while confirm calls it with true. Close is
 * invoked with a null check, so a model without it leaves the buttons without effect. The checkbox
 * writes straight into Model.IsOptionChecked, so the caller reads the option from the model.
 */
using Lordatec.Framework;
using Lordatec.Framework.Presentation.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor
{
  public class ConfirmDialog : View<ConfirmDialogModel>
  {
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<MessageDialog>(0);
      builder.AddComponentParameter(1, "Icon", Model.SeverityIcon);
      builder.AddComponentParameter(2, "Title", Model.Title);
      builder.AddComponentParameter(3, "HideCloseButton", false);
      builder.AddComponentParameter(4, "IsDraggable", Model.IsDraggable);
      // Closing from the header counts as cancelling, the same as the cancel button.
      builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, () => Model.Close?.Invoke(false)));
      // The model's size is converted with ToDialogSize and given to the dialog as its minimum
      // size.
      builder.AddComponentParameter(6, "MinSize", (DialogSize?)DialogSizeExtensions.ToDialogSize(Model.DialogSize));
      builder.AddComponentParameter(7, "TechnicalDetails", Model.TechnicalDetails);
      builder.AddComponentParameter(8, "BusyDescription", Model.BusyDescription);
      builder.AddAttribute(9, "Message", (RenderFragment)(message =>
      {
        message.OpenComponent<ColumnLayout>(10);
        message.AddComponentParameter(11, "FullHeight", true);
        message.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
        {
          column.OpenElement(13, "p");
          column.AddContent(14, Model.Message);
          column.CloseElement();

          // The secondary description and the recommendation each render only when their text is
          // not null or empty, so no empty block appears.
          if (StringExtensions.IsNotNullOrEmpty(Model.SecondaryDescription))
          {
            column.OpenElement(15, "p");
            column.AddContent(16, Model.SecondaryDescription);
            column.CloseElement();
          }

          if (StringExtensions.IsNotNullOrEmpty(Model.Recommendation))
          {
            // An empty paragraph comes before the recommendation section, just as one comes before
            // the checkbox below.
            column.AddMarkupContent(17, "<p></p>\r\n            ");
            column.OpenComponent<FormSection>(18);
            column.AddComponentParameter(19, "Title", Model.RecommendationTitle);
            column.AddAttribute(20, "ChildContent", (RenderFragment)(section =>
            {
              section.OpenElement(21, "p");
              section.AddContent(22, Model.Recommendation);
              section.CloseElement();
            }));
            column.CloseComponent();
          }

          if (Model.UseCheckOption)
          {
            column.AddMarkupContent(23, "<p></p>\r\n            ");
            column.OpenComponent<Checkbox>(24);
            column.AddComponentParameter(25, "IsChecked", Model.IsOptionChecked);
            // The new checked state is stored on the model rather than in this component, so it
            // survives until the dialog closes.
            column.AddComponentParameter(26, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => Model.IsOptionChecked = value));
            column.AddAttribute(27, "ChildContent", (RenderFragment)(option =>
            {
              option.AddContent(28, Model.OptionLabel);
            }));
            column.CloseComponent();
          }
        }));
        message.CloseComponent();
      }));
      builder.AddAttribute(29, "Buttons", (RenderFragment)(buttons =>
      {
        buttons.OpenComponent<Button>(30);
        // ConfirmIsPrimary gives the two buttons opposite flags, so exactly one is primary and
        // autofocused. For example, false makes Cancel primary and focused.
        buttons.AddComponentParameter(31, "IsPrimary", !Model.ConfirmIsPrimary);
        buttons.AddComponentParameter(32, "AutoFocus", !Model.ConfirmIsPrimary);
        buttons.AddComponentParameter(33, "Click", EventCallback.Factory.Create(this, () => Model.Close?.Invoke(false)));
        buttons.AddAttribute(34, "ChildContent", (RenderFragment)(caption =>
        {
          caption.AddContent(35, Model.CancelCaption);
        }));
        buttons.CloseComponent();
        buttons.AddMarkupContent(36, "\r\n      ");
        buttons.OpenComponent<Button>(37);
        buttons.AddComponentParameter(38, "IsPrimary", Model.ConfirmIsPrimary);
        buttons.AddComponentParameter(39, "AutoFocus", Model.ConfirmIsPrimary);
        // Only the confirm button follows CanConfirm, so the dialog can always be cancelled.
        buttons.AddComponentParameter(40, "IsEnabled", Model.CanConfirm);
        buttons.AddComponentParameter(41, "Click", EventCallback.Factory.Create(this, () => Model.Close?.Invoke(true)));
        buttons.AddAttribute(42, "ChildContent", (RenderFragment)(caption =>
        {
          caption.AddContent(43, Model.ConfirmCaption);
        }));
        buttons.CloseComponent();
      }));
      builder.CloseComponent();
    }
  }
}
