#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class Tooltip : RazorComponent
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "dd-tooltip");
            __builder.AddMultipleAttributes(1, 
#nullable restore
AdditionalAttributes

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(2, "id", 
#nullable restore
               Id

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(3, "class", 
#nullable restore
                          AdditionalClasses

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(4, "placement", 
#nullable restore
                                                                             Placement

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(5, "nowrap", 
#nullable restore
                                                                                   NoWrap

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(6, "offset", 
#nullable restore
                                                        Offset

#line default
#line hidden
#nullable disable
            );
            __builder.OpenElement(7, "dd-template");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "dd-tooltip-content");
            __builder.AddContent(10, 
#nullable restore
                                   ChildContent

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
