/*
 * Renders a question dialog from a QuestionDialogModel as a MessageDialog with up to three
 * buttons, in the order Cancel, Yes, No. Yes is always shown, while Cancel and No appear only when
 * their content is not null or empty. Each button reports its result through Model.Close, and
 * closing the dialog itself reports No. Model.Default picks the primary, auto-focused button: Left
 * or Cancel marks cancel, Middle or Yes marks yes, and Right or No marks no.
 */
using Lordatec.Framework.Presentation.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class QuestionDialog : View<QuestionDialogModel> {
  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenComponent<MessageDialog>(0);
    builder.AddComponentParameter(1, "Icon", Model.SeverityIcon);
    builder.AddComponentParameter(2, "Title", Model.Title);
    builder.AddComponentParameter(3, "Hint", Model.Hint);
    builder.AddComponentParameter(4, "HideCloseButton", Model.HideCloseButton);
    // Dismissing the dialog without a button gives the same result as the No button; if Close is
    // null, nothing is reported.
    builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, () => Model.Close?.Invoke(QuestionDialogResult.No)));
    builder.AddComponentParameter(6, "MinSize", (DialogSize?)Model.DialogSize.ToDialogSize());
    builder.AddComponentParameter(7, "IsDraggable", Model.IsDraggable);
    builder.AddAttribute(8, "Message", (RenderFragment)(messageBuilder => {
      messageBuilder.AddContent(9, Model.Message);
    }));
    builder.AddAttribute(10, "Buttons", (RenderFragment)(buttonsBuilder => {
      if (Model.CancelButtonContent.IsNotNullOrEmpty()) {
        // Example: Default = Left with cancel content makes Cancel primary and focused; with empty
        // cancel content, Left marks no button at all, because the yes and no checks ignore it.
        bool isCancelDefault = Model.Default == QuestionDialogResult.Left || Model.Default == QuestionDialogResult.Cancel;
        buttonsBuilder.OpenComponent<Button>(11);
        buttonsBuilder.AddComponentParameter(12, "Click", EventCallback.Factory.Create(this, () => Model.Close?.Invoke(QuestionDialogResult.Cancel)));
        buttonsBuilder.AddComponentParameter(13, "IsPrimary", isCancelDefault);
        buttonsBuilder.AddComponentParameter(14, "AutoFocus", isCancelDefault);
        buttonsBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(contentBuilder => {
          contentBuilder.AddContent(16, Model.CancelButtonContent);
        }));
        buttonsBuilder.CloseComponent();
      }
      // The Yes button has no content check, so it renders even when YesButtonContent is empty.
      bool isYesDefault = Model.Default == QuestionDialogResult.Middle || Model.Default == QuestionDialogResult.Yes;
      buttonsBuilder.OpenComponent<Button>(17);
      buttonsBuilder.AddComponentParameter(18, "Click", EventCallback.Factory.Create(this, () => Model.Close?.Invoke(QuestionDialogResult.Yes)));
      buttonsBuilder.AddComponentParameter(19, "IsPrimary", isYesDefault);
      buttonsBuilder.AddComponentParameter(20, "AutoFocus", isYesDefault);
      buttonsBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(contentBuilder => {
        contentBuilder.AddContent(22, Model.YesButtonContent);
      }));
      buttonsBuilder.CloseComponent();
      // With Default = Right or No but no NoButtonContent, no button is primary.
      if (Model.NoButtonContent.IsNotNullOrEmpty()) {
        bool isNoDefault = Model.Default == QuestionDialogResult.Right || Model.Default == QuestionDialogResult.No;
        buttonsBuilder.OpenComponent<Button>(23);
        buttonsBuilder.AddComponentParameter(24, "Click", EventCallback.Factory.Create(this, () => Model.Close?.Invoke(QuestionDialogResult.No)));
        buttonsBuilder.AddComponentParameter(25, "IsPrimary", isNoDefault);
        buttonsBuilder.AddComponentParameter(26, "AutoFocus", isNoDefault);
        buttonsBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(contentBuilder => {
          contentBuilder.AddContent(28, Model.NoButtonContent);
        }));
        buttonsBuilder.CloseComponent();
      }
    }));
    builder.CloseComponent();
  }
}
