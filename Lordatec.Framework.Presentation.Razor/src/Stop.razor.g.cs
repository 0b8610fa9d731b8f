#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class Stop : ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "dd-stop");
            __builder.AddAttribute(1, "at", 
#nullable restore
                At

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(2, "color", 
#nullable restore
                             Color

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
