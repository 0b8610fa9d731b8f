/*
 * Renders a relatively positioned div that wraps the child content and raises the Click callback
 * when the div is clicked.
 */
namespace Lordatec.Framework.Presentation.Razor; 
public class Canvas : Lordatec.Framework.Presentation.Razor.RazorComponent
{
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs> Click { get; set; }

    /// <summary>
    /// Virtual, so a subclass can act on the click before forwarding it to Click, or instead of
    /// forwarding it.
    /// </summary>
    protected virtual System.Threading.Tasks.Task HandleClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
    {
        return Click.InvokeAsync(args);
    }

    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
        __builder.AddAttribute(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, HandleClick));
        __builder.AddAttribute(3, "id", Id);
        // dd-canvas is always applied, and extra classes are appended after it.
        __builder.AddAttribute(4, "class", "dd-canvas " + AdditionalClasses);
        // position: relative comes first, so absolutely positioned children are placed against
        // this div; AdditionalStyles, appended after it, can override it.
        __builder.AddAttribute(5, "style", "position: relative; " + AdditionalStyles);
        __builder.AddContent(6, ChildContent);
        __builder.CloseElement();
    }
    #pragma warning restore 1998
}
