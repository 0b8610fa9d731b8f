#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class ValidationState : RazorComponent
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "dd-validation-state");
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
            __builder.AddAttribute(4, "visible", 
#nullable restore
                                                                    IsVisible

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(5, "error", 
#nullable restore
                                                                                   ErrorMessage

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(6, "error-visible", 
#nullable restore
                                                                                                         ShowErrorMessage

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
