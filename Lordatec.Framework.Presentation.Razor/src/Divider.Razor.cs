/*
 * Renders a plain div with the dd-divider class followed by any extra classes, plus the
 * component's id, pass-through attributes and child content.
 */
using Lordatec.Framework.Presentation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class Divider : RazorComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddAttribute(2, "id", Id);
        __builder.AddAttribute(3, "class", "dd-divider " + AdditionalClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }
}
