/*
 * Renders the step that sets when synchronization runs: an explanation, a notice that the agent
 * must be running at that time, and two integer fields. The fields are bound to the nullable
 * Model.Hour and Model.Minute, so either one can be empty.
 */
using System;
using System.Linq.Expressions;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.CustomBackups.Configuration
{
public class EditScheduledTimeView : View<EditScheduledTimeModel>
{
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenElement(0, "p");
      builder.AddContent(1, Nls["Please define when the synchronization should be executed."]);
      builder.CloseElement();
      builder.AddMarkupContent(2, "\r\n");

      builder.OpenComponent<Attention>(3);
      builder.AddAttribute(4, "ChildContent", (RenderFragment)(attention =>
         attention.AddContent(5, Nls["Please note that the VistaSoft Cloud Drive Agent must be running at the specified time in order to perform synchronization. Furthermore, the time should be chosen so that third-party software does not access the directory to be backed up while synchronization is in progress."])));
      builder.CloseComponent();

      // Inserts an empty paragraph as a spacer between the notice and the fields.
      builder.AddMarkupContent(6, "\r\n<p></p>\r\n");

      builder.OpenComponent<FormLayout>(7);
      builder.AddAttribute(8, "ChildContent", (RenderFragment)(layout =>
      {
         layout.OpenComponent<IntegerField>(9);
         layout.AddComponentParameter(10, "Label", Nls["Hour:"]);
         // Only the hour field requests focus, so it is active when the step opens.
         layout.AddComponentParameter(11, "AutoFocus", true);
         layout.AddComponentParameter(12, "Step", (int?)1);
         layout.AddComponentParameter(13, "Minimum", (int?)0);
         // Hour uses a 24-hour range, 0 to 23, in steps of 1, so 2 PM is entered as 14.
         layout.AddComponentParameter(14, "Maximum", (int?)23);
         layout.AddComponentParameter(15, "Value", Model.Hour);
         // The values are int?, so clearing a field can hand null to the model. Any check for a
         // missing hour or minute is left to the model.
         layout.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<int?>(this, __value => Model.Hour = __value));
         layout.AddComponentParameter(17, "ValueExpression", (Expression<Func<int?>>)(() => Model.Hour));
         layout.CloseComponent();

         layout.AddMarkupContent(18, "\r\n   ");

         layout.OpenComponent<IntegerField>(19);
         layout.AddComponentParameter(20, "Label", Nls["Minute:"]);
         // The minute field steps by 10 (0, 10, 20 … 50), while its bounds stay 0 and 59.
         layout.AddComponentParameter(21, "Step", (int?)10);
         layout.AddComponentParameter(22, "Minimum", (int?)0);
         layout.AddComponentParameter(23, "Maximum", (int?)59);
         layout.AddComponentParameter(24, "Value", Model.Minute);
         layout.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<int?>(this, __value => Model.Minute = __value));
         layout.AddComponentParameter(26, "ValueExpression", (Expression<Func<int?>>)(() => Model.Minute));
         layout.CloseComponent();
      }));
      builder.CloseComponent();
   }
}
}
