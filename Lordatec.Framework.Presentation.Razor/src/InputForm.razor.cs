using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// An editable form in which users can enter information into an Object/Model with ease.<br/>
/// This component automatically sets the current model as EditContext for all its child components. <br/>
/// This is equal to embedding a Form within a SetEditContext component.<br/>
/// Use with Blazors EditContext to use validation with annotated models.
/// </summary>
public class InputForm : RazorComponent
{

   #region Properties

   [Parameter]
   [EditorRequired]
   public object? Model { get; set; }

   [Parameter]
   public bool IsEnabled { get; set; } = true;

   #endregion
   #region Methods implementing/overriding Microsoft.AspNetCore.Components.ComponentBase

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<SetEditContext>(0);
      builder.AddComponentParameter(1, "Model", Model);
      // The Form is built inside SetEditContext's child content, so the form and its children see
      // the Model's edit context.
      builder.AddAttribute(2, "ChildContent", (RenderFragment)(formBuilder =>
      {
         formBuilder.OpenComponent<Form>(3);
         // Additional attributes are put before the explicit parameters, so Id, class, style and
         // IsEnabled win over same-named entries.
         formBuilder.AddMultipleAttributes(4, AdditionalAttributes);
         formBuilder.AddComponentParameter(5, "Id", Id);
         // The fixed class comes first and the caller's classes are appended to it.
         formBuilder.AddComponentParameter(6, "class", "dd-input-form " + AdditionalClasses);
         formBuilder.AddComponentParameter(7, "style", AdditionalStyles);
         formBuilder.AddComponentParameter(8, "IsEnabled", IsEnabled);
         formBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(contentBuilder =>
         {
            contentBuilder.AddContent(10, ChildContent);
         }));
         formBuilder.CloseComponent();
      }));
      builder.CloseComponent();
   }

   #endregion

}
