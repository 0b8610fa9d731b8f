/*
 * Renders a dd-auto-focus element around the child content, passing through the additional
 * attributes, id and extra classes from RazorComponent, with no attributes of its own.
 */
namespace Lordatec.Framework.Presentation.Razor; 
public class AutoFocus : Lordatec.Framework.Presentation.Razor.RazorComponent
{
    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-auto-focus");
        // Because the splat is added first, the explicit id and class below override same-named
        // entries given there.
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
        __builder.AddAttribute(2, "id", Id);
        __builder.AddAttribute(3, "class", AdditionalClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }
    #pragma warning restore 1998
}
