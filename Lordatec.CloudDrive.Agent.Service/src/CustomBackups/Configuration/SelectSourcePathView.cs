/*
 * Renders the source path step of a custom backup by hand with a RenderTreeBuilder. It shows a
 * prompt and a directory field bound both ways to Model.SourcePath, with a Focus child driven by
 * Model.FocusSourcePath. When the model shows the changed-path warning, it adds a checkbox bound
 * to Model.IsSourcePathChangeConfirmed.
 */
using System;
using System.Linq.Expressions;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration
{
/// <summary>
/// Page for the folder to back up: a path field with the folder browser; a changed path of a backup
/// that holds data must be confirmed.
/// </summary>
public class SelectSourcePathView : View<SelectSourcePathModel>
{
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      // Sequence numbers stay fixed per call site, those inside child fragments included, so
      // Blazor's diff can match elements between renders.
      builder.OpenElement(0, "p");
      builder.AddContent(1, Nls["Please select the directory to be backed up:"]);
      builder.CloseElement();

      builder.OpenComponent<DirectoryField>(2);
      builder.AddComponentParameter(3, "AutoFocus", true);
      builder.AddComponentParameter(4, "FullWidth", true);
      builder.AddComponentParameter(5, "Value", Model.SourcePath);
      // ValueChanged writes the chosen path back to the model, and ValueExpression names the
      // property the field edits.
      builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.SourcePath = value));
      builder.AddComponentParameter(7, "ValueExpression", (Expression<Func<string>>)(() => Model.SourcePath));
      builder.AddAttribute(8, "ChildContent", (RenderFragment)(field =>
      {
         field.OpenComponent<Focus>(9);
         field.AddComponentParameter(10, "On", Model.FocusSourcePath);
         field.CloseComponent();
      }));
      builder.CloseComponent();

      if (Model.IsChangedPathWarningShown)
      {
         // The empty paragraph spaces the warning below the field.
         builder.AddMarkupContent(11, "<p></p>");
         builder.OpenComponent<Attention>(12);
         builder.AddComponentParameter(13, "Icon", "warning");
         builder.AddAttribute(14, "ChildContent", (RenderFragment)(attention =>
         {
            attention.OpenComponent<Checkbox>(15);
            // Ticking the box sets IsSourcePathChangeConfirmed on the model.
            attention.AddComponentParameter(16, "IsChecked", Model.IsSourcePathChangeConfirmed);
            attention.AddComponentParameter(17, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => Model.IsSourcePathChangeConfirmed = value));
            attention.AddAttribute(18, "ChildContent", (RenderFragment)(text =>
               text.AddContent(19, Nls["The directory differs from the one backed up so far. The backup will hold the data of the new directory only."])));
            attention.CloseComponent();
         }));
         builder.CloseComponent();
      }
   }
}
}
