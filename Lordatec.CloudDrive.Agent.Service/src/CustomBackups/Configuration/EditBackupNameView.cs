/*
 * Renders the name step: a prompt asking for a unique name and an auto-focused, full-width text
 * field two-way bound to Model.Name.
 */
using System;
using System.Linq.Expressions;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration
{
public class EditBackupNameView : View<EditBackupNameModel>
{
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "p");
      builder.AddContent(1, Nls["Please enter a unique name for the third-party backup:"]);
      builder.CloseElement();
      builder.AddMarkupContent(2, "\r\n\r\n");

      builder.OpenComponent<TextField>(3);
      builder.AddComponentParameter(4, "AutoFocus", true);
      builder.AddComponentParameter(5, "FullWidth", true);
      builder.AddComponentParameter(6, "Value", Model.Name);
      // Every value the field reports is written straight back to Model.Name. The ValueExpression
      // tells the form which model property the field edits, for validation.
      builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => Model.Name = __value));
      builder.AddComponentParameter(8, "ValueExpression", (Expression<Func<string>>)(() => Model.Name));
      builder.CloseComponent();
   }
}
}
