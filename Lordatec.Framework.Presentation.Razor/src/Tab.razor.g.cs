#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
#nullable restore
    public partial class Tab : ClickTarget
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "dd-tab");
            __builder.AddMultipleAttributes(1, 
#nullable restore
AdditionalAttributes

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(2, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
#nullable restore
                                                HandleChange

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
                                                                             HandleClick

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(4, "id", 
#nullable restore
               Id

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(5, "class", 
#nullable restore
                          AdditionalClasses

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(6, "disabled", 
#nullable restore
                                                                !IsEnabled

#line default
#line hidden
#nullable disable
            );
            __builder.AddElementReferenceCapture(7, (__value) => {
#nullable restore
#line 6 "/data/Projects/Hub/Lordatec.Framework/src/Presentation.Razor/Components/Tab.razor"
                FocusElement = __value;

#line default
#line hidden
#nullable disable
            }
            );
            __builder.AddContent(8, 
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
