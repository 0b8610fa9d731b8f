/*
 * Describes one chart axis as a dd-axis element whose attributes mirror the parameters; it derives
 * directly from ComponentBase, so it has no id, extra classes, splatted attributes or child
 * content.
 */
namespace Lordatec.Framework.Presentation.Razor; 
public class Axis : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Kind is the only required parameter and is passed through unchanged as the kind attribute.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    [Microsoft.AspNetCore.Components.EditorRequired]
    public string Kind { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public double? Zero { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public double? Lower { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public double? Upper { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public double? Major { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public double? Middle { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public double? Minor { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public bool ShowLabels { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public string Format { get; set; }

    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "dd-axis");
        __builder.AddAttribute(1, "kind", Kind);
        // Numbers are written with the invariant culture, so the element gets a dot decimal
        // separator: 2.5 stays "2.5" even under a culture that writes "2,5". A null value gives a
        // null attribute, which the renderer leaves out.
        __builder.AddAttribute(2, "zero", Zero?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddAttribute(3, "lower", Lower?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddAttribute(4, "upper", Upper?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddAttribute(5, "major", Major?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddAttribute(6, "middle", Middle?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddAttribute(7, "minor", Minor?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // A bool attribute is rendered as present when true and omitted when false.
        __builder.AddAttribute(8, "labels", ShowLabels);
        __builder.AddAttribute(9, "format", Format);
        __builder.CloseElement();
    }
    #pragma warning restore 1998
}
