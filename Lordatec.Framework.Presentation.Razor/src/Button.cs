/*
 * Renders a dd-button element whose click goes to the HandleClick inherited from ClickTarget, and
 * maps IsEnabled, AutoFocus and IsPrimary onto the disabled, autofocus and primary attributes.
 */
using Microsoft.AspNetCore.Components.Web;

namespace Lordatec.Framework.Presentation.Razor; 
public class Button : Lordatec.Framework.Presentation.Razor.ClickTarget
{
    [Microsoft.AspNetCore.Components.Parameter]
    public bool IsPrimary { get; set; }

    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-button");
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
        __builder.AddAttribute(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, HandleClick));
        // The click is stopped from bubbling, so onclick handlers on enclosing elements do not
        // also fire.
        __builder.AddEventStopPropagationAttribute(3, "onclick", true);
        __builder.AddAttribute(4, "id", Id);
        __builder.AddAttribute(5, "class", AdditionalClasses);
        // Boolean attributes are present only when true, so an enabled button has no disabled
        // attribute.
        __builder.AddAttribute(6, "disabled", !IsEnabled);
        __builder.AddAttribute(7, "autofocus", this.AutoFocus);
        __builder.AddAttribute(8, "primary", IsPrimary);
        // Stores the rendered element in the inherited FocusElement on every render.
        __builder.AddElementReferenceCapture(9, (__value) => {
            FocusElement = __value;
        }
        );
        __builder.AddContent(10, ChildContent);
        __builder.CloseElement();
    }
    #pragma warning restore 1998
}
