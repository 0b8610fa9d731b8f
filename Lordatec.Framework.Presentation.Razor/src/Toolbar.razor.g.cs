#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class Toolbar : RazorComponent
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "dd-toolbar");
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
            __builder.AddAttribute(4, "overflow-menu-enabled", 
#nullable restore
                                                                               IsOverflowMenuEnabled

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(5, "overflow-button-tooltip", 
#nullable restore
                                                                     ComponentInitializer.Translations.OverflowButtonTooltip

#line default
#line hidden
#nullable disable
            );
            __builder.SetKey(
#nullable restore
              _key

#line default
#line hidden
#nullable disable
            );
            __builder.AddContent(6, 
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
