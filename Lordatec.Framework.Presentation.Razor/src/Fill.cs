namespace Lordatec.Framework.Presentation.Razor; 
/// <summary>
/// Takes up the free space of the layout it is in, e.g. to push the following toolbar buttons to
/// the end.
/// </summary>
public class Fill : Lordatec.Framework.Presentation.Razor.RazorComponent
{
    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
        __builder.AddAttribute(2, "id", Id);
        __builder.AddAttribute(3, "class", "dd-fill " + AdditionalClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }
    #pragma warning restore 1998
}
