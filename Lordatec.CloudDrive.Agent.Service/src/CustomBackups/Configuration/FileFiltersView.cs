/*
 * Renders the step that restricts which files are backed up: a checkbox that turns exclude filters
 * on, a multi-line text box with one filter per line, and a button that starts a test of the
 * current selection. Below these, the view shows either a running-test bar with a Stop button or
 * the last test result. The view reads all its state from the model on each render and forwards
 * edits and clicks to it. Focus children in the controls let the model move keyboard focus to the
 * filter text or to the test button.
 */
using System;
using System.Linq.Expressions;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration
{
public class FileFiltersView : View<FileFiltersModel>
{
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      // The style block sizes both the text-area host and its inner input part from the CSS
      // variable --dd-text-area-field-height, so the 8em set further down controls the box height.
      builder.AddMarkupContent(0, "<style>\r\n   /* IMPROVE: fix it in the global style in the Lordatec.Framework */\r\n   dd-text-area-field {\r\n      height: var(--dd-text-area-field-height) !important;\r\n   }\r\n\r\n   dd-text-area-field::part(input-field) {\r\n      height: var(--dd-text-area-field-height) !important;\r\n   }\r\n</style>\r\n\r\n");

      builder.OpenElement(1, "p");
      builder.AddContent(2, Nls["The selection of files and directories to backup can be restricted here."]);
      builder.CloseElement();
      builder.AddMarkupContent(3, "\r\n");

      builder.OpenComponent<Checkbox>(4);
      // The checkbox takes autofocus only when filters are off; when they are on, the text area
      // takes it instead.
      builder.AddComponentParameter(5, "AutoFocus", !Model.UseExcludeFilters);
      builder.AddComponentParameter(6, "style", "margin: 0.5em 0");
      builder.AddComponentParameter(7, "IsChecked", Model.UseExcludeFilters);
      builder.AddComponentParameter(8, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, __value => Model.UseExcludeFilters = __value));
      builder.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, Nls["Use one or more exclude filters"])));
      builder.CloseComponent();

      builder.AddMarkupContent(11, "\r\n<p></p>\r\n");

      builder.OpenElement(12, "p");
      builder.AddContent(13, Nls["Exclude filters (one filter condition per line):"]);
      builder.CloseElement();
      builder.AddMarkupContent(14, "\r\n");

      builder.OpenComponent<FormLayout>(15);
      builder.AddAttribute(16, "ChildContent", (RenderFragment)(layout =>
      {
         layout.OpenComponent<FormItem>(17);
         layout.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
         {
            item.OpenComponent<TextAreaField>(19);
            // The text area is disabled while filters are off, but it stays bound to
            // ExcludeFilterText, so the text the user entered is kept in the model.
            item.AddComponentParameter(20, "IsEnabled", Model.UseExcludeFilters);
            item.AddComponentParameter(21, "AutoFocus", Model.UseExcludeFilters);
            // Stops keydown from bubbling, so Enter inserts a new line here instead of reaching
            // the dialog's page-level handler, which would run Next or Save.
            item.AddEventStopPropagationAttribute(22, "onkeydown", true);
            item.AddComponentParameter(23, "class", "dd-fill");
            item.AddComponentParameter(24, "style", "--dd-text-area-field-height: 8em;");
            item.AddComponentParameter(25, "Value", Model.ExcludeFilterText);
            // Each edit replaces ExcludeFilterText as a whole; each line is one filter condition.
            item.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => Model.ExcludeFilterText = __value));
            item.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => Model.ExcludeFilterText));
            item.AddAttribute(28, "ChildContent", (RenderFragment)(field =>
            {
               // Each Focus child takes its own view action and moves focus to the control that
               // contains it.
               field.OpenComponent<Focus>(29);
               field.AddComponentParameter(30, "On", Model.FocusExcludeFilterText);
               field.CloseComponent();
            }));
            item.CloseComponent();

            item.AddMarkupContent(31, "\r\n      ");

            item.OpenComponent<Button>(32);
            item.AddComponentParameter(33, "IsEnabled", Model.CanTest);
            // The model decides both whether the test can start (CanTest) and whether it is
            // highlighted as the recommended action (IsTestRecommended).
            item.AddComponentParameter(34, "IsPrimary", Model.IsTestRecommended);
            item.AddComponentParameter(35, "Click", EventCallback.Factory.Create(this, Model.StartTest));
            item.AddComponentParameter(36, "style", "align-self: start");
            item.AddAttribute(37, "ChildContent", (RenderFragment)(button =>
            {
               button.AddContent(38, Nls["Test selection"]);
               button.AddMarkupContent(39, "\r\n         ");
               button.OpenComponent<Focus>(40);
               // When the model raises FocusStartTest, this Focus child moves focus to the Test
               // selection button.
               button.AddComponentParameter(41, "On", Model.FocusStartTest);
               button.CloseComponent();
            }));
            item.CloseComponent();
         }));
         layout.CloseComponent();
      }));
      builder.CloseComponent();

      builder.AddMarkupContent(42, "\r\n<p></p>");

      // While a test runs, only the progress bar with Stop is rendered, and the early return hides
      // the previous result until the test ends.
      if (Model.IsTesting)
      {
         builder.OpenComponent<Toolbar>(43);
         builder.AddAttribute(44, "ChildContent", (RenderFragment)(toolbar =>
         {
            toolbar.OpenElement(45, "span");
            toolbar.AddContent(46, Nls["Test is running..."]);
            toolbar.CloseElement();
            toolbar.AddMarkupContent(47, "\r\n      ");
            toolbar.OpenComponent<CircularProgress>(48);
            toolbar.AddComponentParameter(49, "style", "--dd-circular-progress-size: 20px");
            toolbar.CloseComponent();
            toolbar.AddMarkupContent(50, "\r\n      ");
            toolbar.OpenComponent<Button>(51);
            // Stop calls StopTestIfRunning, the model method named for the case where the test is
            // still running.
            toolbar.AddComponentParameter(52, "Click", EventCallback.Factory.Create(this, Model.StopTestIfRunning));
            toolbar.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, Nls["Stop"])));
            toolbar.CloseComponent();
         }));
         builder.CloseComponent();

         return;
      }

      // Until a test has produced a result, nothing is shown below the filters.
      if (Model.LastTestResult != null)
      {
         var result = Model.LastTestResult;

         // A result with a warning is shown in an Attention box with the warning text. Otherwise a
         // plain line shows GetSummary(), inserted into the localized "{0}" template.
         if (result.HasWarning)
         {
            builder.OpenComponent<Attention>(55);
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(attention =>
               attention.AddContent(57, Nls["Last test result: {0}", result.Warning])));
            builder.CloseComponent();
         }
         else
         {
            builder.OpenElement(58, "span");
            builder.AddContent(59, Nls["Last test result: {0}", result.GetSummary()]);
            builder.CloseElement();
         }
      }
   }
}
}
