#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
#nullable restore
    public partial class ToggleButton : ClickTarget
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "dd-toggle-button");
            __builder.AddMultipleAttributes(1, 
#nullable restore
AdditionalAttributes

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
                                                                             HandleClick

#line default
#line hidden
#nullable disable
            ));
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 3, "onclick", true);
            __builder.AddAttribute(4, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
#nullable restore
                                                HandleChange

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(5, "id", 
#nullable restore
               Id

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(6, "class", 
#nullable restore
                          AdditionalClasses

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(7, "icon", 
#nullable restore
                                                                 this.Icon

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(8, "on", 
#nullable restore
                                                                                  IsActive

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(9, "disabled", 
#nullable restore
                                                                                                  !IsEnabled

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(10, "autofocus", 
#nullable restore
                                                                                                                     this.AutoFocus

#line default
#line hidden
#nullable disable
            );
            __builder.AddElementReferenceCapture(11, (__value) => {
#nullable restore
#line 7 "/data/Projects/Hub/Lordatec.Framework/src/Presentation.Razor/Components/ToggleButton.razor"
                FocusElement = __value;

#line default
#line hidden
#nullable disable
            }
            );
            __builder.AddContent(12, 
#nullable restore
               ChildContent

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
