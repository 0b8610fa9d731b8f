/*
 * Renders a modal password prompt from a PasswordDialogModel: a Dialog that hosts a Page whose
 * body holds the message, the password field and optional error and technical sections, and whose
 * footer holds Cancel and OK buttons. BuildRenderTree builds the outer dialog and hands the body
 * to BuildContent and the footer to BuildFooter. All state lives in the model. The view only reads
 * the model's flags and text and routes clicks, Enter and typed characters back to it, so a
 * re-render after the model changes shows the new state. A close request and the Cancel button
 * both call Model.Cancel.
 */
using System;
using System.Linq.Expressions;

using Lordatec.Framework.Presentation.Dialogs;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class PasswordDialog : View<PasswordDialogModel> {

   protected override void BuildRenderTree(RenderTreeBuilder builder) {
      builder.OpenComponent<Dialog>(0);
      builder.AddComponentParameter(1, "IsOpen", true);
      builder.AddComponentParameter(2, "HideCloseButton", Model.HideCloseButton);
      builder.AddComponentParameter(3, "MinSize", (DialogSize?)Model.DialogSize.ToDialogSize());
      builder.AddComponentParameter(4, "IsModal", true);
      builder.AddComponentParameter(5, "IsDraggable", Model.IsDraggable);
      // A close request from the Dialog calls the same Model.Cancel as the Cancel button in
      // BuildFooter.
      builder.AddComponentParameter(6, "CloseRequest", EventCallback.Factory.Create(this, Model.Cancel));
      builder.AddAttribute(7, "Header", (RenderFragment)(headerBuilder => {
         headerBuilder.AddContent(8, Model.Title);
      }));
      builder.AddAttribute(9, "ChildContent", (RenderFragment)(dialogBuilder => {
         dialogBuilder.OpenComponent<Page>(10);
         dialogBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(pageBuilder => {
            pageBuilder.OpenComponent<BusyIndicator>(12);
            // The BusyIndicator gets Model.IsBusy as IsOpen and wraps the whole body from
            // BuildContent as its child content, together with the localized description.
            pageBuilder.AddComponentParameter(13, "Description", Nls["Validating password..."]);
            pageBuilder.AddComponentParameter(14, "IsOpen", Model.IsBusy);
            pageBuilder.AddAttribute(15, "ChildContent", (RenderFragment)BuildContent);
            pageBuilder.CloseComponent();
         }));
         // Setting Footer on the Page makes Page render the toolbar in its footer slot, beside the
         // scrollable body rather than inside it.
         dialogBuilder.AddAttribute(58, "Footer", (RenderFragment)(footerBuilder => {
            footerBuilder.OpenComponent<Toolbar>(59);
            footerBuilder.AddAttribute(60, "ChildContent", (RenderFragment)BuildFooter);
            footerBuilder.CloseComponent();
         }));
         dialogBuilder.CloseComponent();
      }));
      builder.CloseComponent();
   }

   /// <summary>
   /// Builds the body in a fixed order: the scrollable message row, a spacer paragraph, the
   /// password field, then the wrong-password warning and the technical details section. The last
   /// two appear only when the model asks for them.
   /// </summary>
   private void BuildContent(RenderTreeBuilder builder) {
      builder.OpenComponent<RowLayout>(16);
      builder.AddComponentParameter(17, "style", "gap: var(--dd-page-padding-x)");
      builder.AddAttribute(18, "ChildContent", (RenderFragment)(rowBuilder => {
         rowBuilder.OpenComponent<ScrollViewer>(19);
         rowBuilder.AddComponentParameter(20, "class", "dd-fill");
         rowBuilder.AddComponentParameter(21, "area-label", "message");
         rowBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(messageBuilder => {
            messageBuilder.AddContent(23, Model.Message);
         }));
         rowBuilder.CloseComponent();
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(24, "\r\n\r\n               <p></p>\r\n               ");
      builder.OpenComponent<PasswordField>(25);
      builder.AddComponentParameter(26, "Label", Nls["Password:"]);
      builder.AddComponentParameter(27, "AutoFocus", true);
      // Pressing Enter inside the field invokes Model.OnEnter, which is separate from the OK
      // button's Model.Ok.
      builder.AddComponentParameter(28, "OnEnter", EventCallback.Factory.Create(this, Model.OnEnter));
      builder.AddComponentParameter(29, "Value", Model.Password);
      // Value, ValueChanged and ValueExpression together bind the field to Model.Password. Each
      // input event writes the new text back to the model, and the next render passes it in again.
      builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Password = value));
      builder.AddComponentParameter(31, "ValueExpression", (Expression<Func<string>>)(() => Model.Password));
      builder.CloseComponent();
      // The warning row appears only while the model flags a wrong password, and it shows whatever
      // Model.ErrorMessage holds at that render.
      if (Model.WrongPasswordEntered) {
         builder.AddMarkupContent(32, "<p></p>\r\n                  ");
         builder.OpenElement(33, "p");
         builder.OpenComponent<Toolbar>(34);
         builder.AddComponentParameter(35, "class", "dd-icon-size-smaller");
         builder.AddAttribute(36, "ChildContent", (RenderFragment)(errorBuilder => {
            errorBuilder.OpenComponent<Icon>(37);
            errorBuilder.AddComponentParameter(38, "Name", "warning");
            errorBuilder.CloseComponent();
            errorBuilder.AddMarkupContent(39, "\r\n                        ");
            errorBuilder.OpenElement(40, "span");
            errorBuilder.AddAttribute(41, "class", "dd-fill");
            errorBuilder.AddContent(42, Model.ErrorMessage);
            errorBuilder.CloseElement();
         }));
         builder.CloseComponent();
         builder.CloseElement();
      }
      // Only a null value hides this section. An empty string still renders the divider and the
      // expander.
      if (Model.TechnicalDetails != null) {
         builder.OpenElement(43, "div");
         builder.AddAttribute(44, "class", "techDetailsSection");
         builder.OpenComponent<Divider>(45);
         builder.CloseComponent();
         builder.AddMarkupContent(46, "\r\n                     ");
         builder.OpenComponent<Expander>(47);
         builder.AddAttribute(48, "Header", (RenderFragment)(headerBuilder => {
            headerBuilder.OpenElement(49, "span");
            headerBuilder.AddAttribute(50, "class", "dd-expander-header");
            headerBuilder.AddAttribute(51, "area-label", "technical-details-header");
            headerBuilder.AddContent(52, Nls["Technical details"]);
            headerBuilder.CloseElement();
         }));
         // This adds ChildContent to the Expander opened above rather than to the div, because the
         // Expander is still the open frame. The pre's user-select style keeps the details
         // selectable for copying.
         builder.AddAttribute(53, "ChildContent", (RenderFragment)(detailsBuilder => {
            detailsBuilder.OpenElement(54, "pre");
            detailsBuilder.AddAttribute(55, "id", "techDetailsDescriptionTxt");
            detailsBuilder.AddAttribute(56, "style", "user-select: text;");
            detailsBuilder.AddContent(57, Model.TechnicalDetails);
            detailsBuilder.CloseElement();
         }));
         builder.CloseComponent();
         builder.CloseElement();
      }
   }

   private void BuildFooter(RenderTreeBuilder builder) {
      builder.OpenComponent<Fill>(61);
      builder.CloseComponent();
      builder.AddMarkupContent(62, "\r\n               ");
      builder.OpenComponent<Button>(63);
      builder.AddComponentParameter(64, "Click", EventCallback.Factory.Create(this, Model.Cancel));
      builder.AddComponentParameter(65, "area-label", "no-button");
      builder.AddAttribute(66, "ChildContent", (RenderFragment)(cancelBuilder => {
         cancelBuilder.AddContent(67, Nls["Cancel"]);
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(68, "\r\n\r\n               ");
      builder.OpenComponent<Button>(69);
      builder.AddComponentParameter(70, "IsPrimary", true);
      builder.AddComponentParameter(71, "Click", EventCallback.Factory.Create(this, Model.Ok));
      // OK stays disabled until Model.IsCharacterEntered is true. Enter in the field goes through
      // Model.OnEnter and is not gated by this flag.
      builder.AddComponentParameter(72, "IsEnabled", Model.IsCharacterEntered);
      builder.AddComponentParameter(73, "area-label", "yes-button");
      builder.AddAttribute(74, "ChildContent", (RenderFragment)(okBuilder => {
         okBuilder.AddContent(75, Nls["OK"]);
      }));
      builder.CloseComponent();
   }
}
