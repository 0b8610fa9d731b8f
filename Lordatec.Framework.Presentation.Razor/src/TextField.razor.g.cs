#pragma warning disable 1591

namespace Lordatec.Framework.Presentation.Razor
{
    #line hidden
    using Microsoft.AspNetCore.Components;
#nullable restore
    public partial class TextField : InputField<string>
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (  IsReadOnly)
            {
                __builder.OpenComponent<Lordatec.Framework.Presentation.Razor.ReadOnlyField>(0);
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
                __builder.AddComponentParameter(3, "Label", 
#nullable restore
                                             Label

#line default
#line hidden
#nullable disable
                );
                __builder.AddComponentParameter(4, "InputWidth", 
#nullable restore
                                                      "var(--dd-text-field-input-width)"

#line default
#line hidden
#nullable disable
                );
                __builder.AddComponentParameter(5, "WithBorder", 
#nullable restore
                                                                     ReadOnlyWithBorder

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(7, "span");
                    __builder2.AddContent(8, 
#nullable restore
                    CurrentValueAsString

#line default
#line hidden
#nullable disable
                    );
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(9, "\r\n      ");
                    __builder2.AddContent(10, 
#nullable restore
                      ChildContent

#line default
#line hidden
#nullable disable
                    );
                }
                ));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(11, "dd-text-field");
                __builder.AddMultipleAttributes(12, 
#nullable restore
    AdditionalAttributes

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(13, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
#nullable restore
                                HandleInput

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(14, "id", 
#nullable restore
                   Id

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(15, "class", 
#nullable restore
                              "dd-form-item " + AdditionalClasses

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(16, "value", 
#nullable restore
                                                                    CurrentValueAsString

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(17, "placeholder", 
#nullable restore
                                                                               Placeholder

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(18, "label", 
#nullable restore
                                                                                                  Label

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(19, "disabled", 
#nullable restore
                                                                                                                   !IsEnabled

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(20, "readonly", 
#nullable restore
                                                                                                                                       IsReadOnly

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(21, "autofocus", 
#nullable restore
                                                                                                                                                         this.AutoFocus

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(22, "autoselect", 
#nullable restore
                                                                                                                                                                                AutoSelect

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(23, "input-type", 
#nullable restore
                                                                                                                                                                                               InputType

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(24, "input-mode", 
#nullable restore
                                                                                                                                                                                                            InputMode

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(25, "modified", 
#nullable restore
                                                                    IsModified

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(26, "invalid", 
#nullable restore
                                                                                       IsInvalid

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(27, "error", 
#nullable restore
                                                                                                           ErrorMessage

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(28, "spellcheck", "false");
                __builder.AddElementReferenceCapture(29, (__value) => {
#nullable restore
#line 5 "/data/Projects/Hub/Lordatec.Framework/src/Presentation.Razor/Components/TextField.razor"
                FocusElement = __value

#line default
#line hidden
#nullable disable
                ;
                }
                );
                __builder.AddContent(30, 
#nullable restore
                        ChildContent

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
            }
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
