/*
 * Renders a div styled as a badge around the child content, passing through splatted attributes
 * and the id.
 */
namespace Lordatec.Framework.Presentation.Razor; 
public class Badge : Lordatec.Framework.Presentation.Razor.RazorComponent
{
    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
        __builder.AddAttribute(2, "id", Id);
        // The dd-badge class is always kept and extra classes are appended after a space, so with
        // none the value is "dd-badge ".
        __builder.AddAttribute(3, "class", "dd-badge " + AdditionalClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }
    #pragma warning restore 1998
}
