/*
 * Renders a dd-attention element that carries the shared RazorComponent attributes, id and extra
 * classes, adds the Icon parameter as an icon attribute and wraps the child content.
 */
namespace Lordatec.Framework.Presentation.Razor; 
public class Attention : Lordatec.Framework.Presentation.Razor.RazorComponent
{
    [Microsoft.AspNetCore.Components.Parameter]
    public string Icon { get; set; }

    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-attention");
        // Splatted attributes come first, so the explicit id, class and icon that follow win over
        // same-named entries in AdditionalAttributes.
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
        __builder.AddAttribute(2, "id", Id);
        __builder.AddAttribute(3, "class", AdditionalClasses);
        __builder.AddAttribute(4, "icon", this.Icon);
        __builder.AddContent(5, ChildContent);
        __builder.CloseElement();
    }
    #pragma warning restore 1998
}
