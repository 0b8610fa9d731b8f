#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using System;
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class SliderView : RazorComponent, IDisposable
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // A Slider bound to the model: the model's range, the user's value goes to
            // Model.ChangeValue, the icon is shown before and the value after the slider.
            __builder.OpenComponent<Slider>(0);
            __builder.AddMultipleAttributes(1, AdditionalAttributes);
            __builder.AddComponentParameter(2, "Id", Id);
            __builder.AddComponentParameter(3, "class", "dd-slider-view " + AdditionalClasses);
            __builder.AddComponentParameter(4, "Minimum", Minimum);
            __builder.AddComponentParameter(5, "Maximum", Maximum);
            __builder.AddComponentParameter(6, "Step", Step);
            __builder.AddComponentParameter(7, "Page", Model?.Page);
            __builder.AddComponentParameter(8, "Tick", Model?.Tick);
            __builder.AddComponentParameter(9, "Discrete", Model?.Discrete);
            __builder.AddComponentParameter(10, "Value", Model?.Value ?? Minimum);
            __builder.AddComponentParameter(11, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double>(this, value => Model?.ChangeValue(value) ?? System.Threading.Tasks.Task.CompletedTask));
            __builder.AddComponentParameter(12, "IsEnabled", IsEnabled);
            __builder.AddComponentParameter(13, "InteractionDelay", InteractionDelay);
            __builder.AddComponentParameter(14, "HideButtons", HideButtons);
            __builder.AddComponentParameter(15, "InteractionStart", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => Model?.OnInteractionStarted()));
            __builder.AddComponentParameter(16, "InteractionEnd", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => Model?.OnInteractionCompleted()));
            __builder.AddAttribute(17, "Prefix", (Microsoft.AspNetCore.Components.RenderFragment)RenderIcon);
            __builder.AddAttribute(25, "Suffix", (Microsoft.AspNetCore.Components.RenderFragment)RenderValue);
            __builder.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)RenderChildContent);
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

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
