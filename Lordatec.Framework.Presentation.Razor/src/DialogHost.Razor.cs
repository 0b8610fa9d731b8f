/*
 * Shows the DialogQueue's current dialog, if there is one, by rendering a RenderView whose Model
 * is that dialog object. The view sits inside the BusyIndicator cascading-value helper, which is
 * also given a shared attribute set that carries an aria-label.
 */
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class DialogHost : View<DialogQueue>
{
    private static readonly Dialog.DialogAdditionalAttributes DialogAttributes = new()
    {
        { "aria-label", "message-dialog" },
    };

    private object? Dialog => Model.CurrentDialog;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing renders while the queue has no current dialog.
        if (Dialog != null)
        {
            __Blazor.Lordatec.Framework.Presentation.Razor.BusyIndicator.TypeInference.CreateCascadingValue_0(__builder, 0, 1, true, 2, DialogAttributes, 3, delegate(RenderTreeBuilder __builder2)
            {
                __builder2.OpenComponent<RenderView>(4);
                __builder2.AddComponentParameter(5, "Model", Dialog);
                __builder2.CloseComponent();
            });
        }
    }
}
