/*
 * Renders a read-only progress panel for a FileTransferModel. It shows four labelled fields:
 * remaining file count, remaining data size, estimated remaining time and transfer speed. Below
 * them a dense table lists the current transfer, with a progress bar, the file name and the file
 * size in each row. Labels come from the view's Nls translations, and the panel re-renders from
 * whatever the model holds at render time. The integer sequence numbers passed to the builder are
 * the positions Blazor's diffing matches between renders, so each must stay a fixed literal tied
 * to its position in the tree.
 */
using Lordatec.Framework;
using Lordatec.Framework.Common.NativeLanguageSupport;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.FileTransfer;

public class FileTransferView : View<FileTransferModel>
{
    /// <summary>
    /// DataTable needs a sequence of rows, so CurrentTransfer is adapted with AsIEnumerable and the
    /// table shows whatever rows that yields.
    /// </summary>
    private IEnumerable<FileTransferDetails> Details => Model.CurrentTransfer.AsIEnumerable();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<IntegerField>(0);
        __builder.AddComponentParameter(1, "Label", Nls["Total number of files remaining:"]);
        __builder.AddComponentParameter(2, "Value", Model.RemainingFileCount);
        __builder.AddComponentParameter(3, "IsReadOnly", true);
        __builder.CloseComponent();
        // These markup calls only emit whitespace text between components and carry no data.
        __builder.AddMarkupContent(4, "\r\n");
        __builder.OpenComponent<TextField>(5);
        __builder.AddComponentParameter(6, "Label", Nls["Total data size remaining:"]);
        // When RemainingDataSize.Value is zero or negative, a fresh ByteSizeDisplay(0) is shown
        // instead. For example, a value of -5 displays as a zero size. The explicit string cast
        // turns the chosen size into the field's text.
        __builder.AddComponentParameter(7, "Value", (string)(Model.RemainingDataSize.Value > 0 ? Model.RemainingDataSize : new ByteSizeDisplay(0)));
        __builder.AddComponentParameter(8, "IsReadOnly", true);
        __builder.CloseComponent();
        __builder.AddMarkupContent(9, "\r\n");
        __builder.OpenComponent<TextField>(10);
        __builder.AddComponentParameter(11, "Label", Nls["Estimated remaining time:"]);
        // With no data left, the field shows "<1" followed by the word for minute instead of
        // Model.RemainingTime. That word is looked up in FileTransferModel's translations, not in
        // this view's Nls.
        __builder.AddComponentParameter(12, "Value", Model.RemainingDataSize.Value > 0 ? Model.RemainingTime : $"<1 {Tr<FileTransferModel>.Nls["minute"]}");
        __builder.AddComponentParameter(13, "IsReadOnly", true);
        __builder.CloseComponent();
        __builder.AddMarkupContent(14, "\r\n");
        __builder.OpenComponent<TextField>(15);
        __builder.AddComponentParameter(16, "Label", Nls["Transfer speed:"]);
        __builder.AddComponentParameter(17, "Value", Model.TransferSpeed);
        __builder.AddComponentParameter(18, "IsReadOnly", true);
        __builder.CloseComponent();
        __builder.AddMarkupContent(19, "\r\n");
        // The table is fixed in layout: its height follows the row count, it has no column
        // reordering and no row selection, it spans the full width, and it uses the dense CSS
        // class.
        __builder.OpenComponent<DataTable<FileTransferDetails>>(20);
        __builder.AddComponentParameter(21, "HeightByRows", true);
        __builder.AddComponentParameter(22, "Items", Details);
        __builder.AddComponentParameter(23, "ColumnReorder", false);
        __builder.AddComponentParameter(24, "IsSelectionEnabled", false);
        __builder.AddComponentParameter(25, "FullWidth", true);
        __builder.AddComponentParameter(26, "class", "dd-dense");
        __builder.AddAttribute(27, "Columns", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DataColumn<FileTransferDetails>>(28);
            __builder2.AddComponentParameter(29, "Title", Nls["Progress"]);
            __builder2.AddComponentParameter(30, "AutoWidth", true);
            __builder2.AddComponentParameter(31, "IsResizable", false);
            // Each row's FileTransferDetails arrives as context, and its Progress value drives the
            // progress bar.
            __builder2.AddAttribute(32, "Template", (RenderFragment<FileTransferDetails>)(context => __builder3 =>
            {
                __builder3.OpenComponent<LinearProgress>(33);
                __builder3.AddComponentParameter(34, "Progress", context.Progress);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(35, "\r\n      ");
            __builder2.OpenComponent<DataColumn<FileTransferDetails>>(36);
            __builder2.AddComponentParameter(37, "Title", Nls["Current file"]);
            __builder2.AddComponentParameter(38, "IsResizable", false);
            __builder2.AddAttribute(39, "Template", (RenderFragment<FileTransferDetails>)(context => __builder3 =>
            {
                __builder3.AddContent(40, context.Filename);
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(41, "\r\n      ");
            __builder2.OpenComponent<DataColumn<FileTransferDetails>>(42);
            __builder2.AddComponentParameter(43, "Title", Nls["Current file size"]);
            __builder2.AddComponentParameter(44, "AutoWidth", true);
            __builder2.AddComponentParameter(45, "Align", DataColumnAlignment.End);
            __builder2.AddComponentParameter(46, "IsResizable", false);
            __builder2.AddAttribute(47, "Template", (RenderFragment<FileTransferDetails>)(context => __builder3 =>
            {
                // FileSize is cast to string in the same way as the remaining data size field.
                __builder3.AddContent(48, (string)context.FileSize);
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
