#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using System;
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class SliderView : RazorComponent, IDisposable
    {
        private void RenderIcon(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            if (HasIcon)
            {
                __builder2.OpenComponent<Icon>(18);
                __builder2.AddComponentParameter(19, "Id", 
#nullable restore
IconId

#line default
#line hidden
#nullable disable
                );
                __builder2.AddComponentParameter(20, "Name", 
#nullable restore
Model.Icon

#line default
#line hidden
#nullable disable
                );
                __builder2.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    if (HasIconTooltip)
                    {
                        __builder3.OpenComponent<Tooltip>(22);
                        __builder3.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.AddContent(24, 
#nullable restore
Model.IconTooltip

#line default
#line hidden
#nullable disable
                            );
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
        }

        private void RenderValue(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            if (!HideValue)
            {
                if (Model?.ValueAsString != null)
                {
                    __builder2.OpenElement(26, "span");
                    __builder2.AddAttribute(27, "class", "dd-nowrap");
                    __builder2.AddContent(28, 
#nullable restore
Model.ValueAsString

#line default
#line hidden
#nullable disable
                    );
                    __builder2.AddContent(29, " ");
                    __builder2.AddContent(30, 
#nullable restore
MeasuringUnit

#line default
#line hidden
#nullable disable
                    );
                    __builder2.CloseElement();
                }
            }
        }

        private void RenderChildContent(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddContent(32, 
#nullable restore
                                ChildContent

#line default
#line hidden
#nullable disable
            );
        }
    }
}
#pragma warning restore 1591
