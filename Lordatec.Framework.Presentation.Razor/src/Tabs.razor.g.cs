#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class Tabs : RazorComponent
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "dd-tabs");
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
            __builder.AddAttribute(3, "id", 
#nullable restore
               Id

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(4, "class", 
#nullable restore
                          AdditionalClasses

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(5, "orientation", 
#nullable restore
                                                                                      EnumEx.ToAttribute( Orientation)

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(6, "selected", 
#nullable restore
                                                                                                                         SelectedIndex

#line default
#line hidden
#nullable disable
            );
            __builder.AddContent(7, 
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
