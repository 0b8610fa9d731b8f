#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class Toolbox : RazorComponent
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Lordatec.Framework.Presentation.Razor.Expander>(0);
            __builder.AddMultipleAttributes(1, 
#nullable restore
AdditionalAttributes

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(2, "Id", 
#nullable restore
                      Id

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(3, "IsOpen", 
#nullable restore
                                  IsExpanded

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(4, "IsOpenChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, 
#nullable restore
                                                                 HandleOpenChanged

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(5, "class", "toolbox " + 
#nullable restore
                                                               AdditionalClasses

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(6, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "toolbox-header");
                __builder2.AddContent(9, 
#nullable restore
         Caption

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
            }
            ));
            __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(11, "div");
                __builder2.AddAttribute(12, "class", "toolbox-content dd-dense");
                __builder2.AddContent(13, 
#nullable restore
                                                      ChildContent

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
