using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace __Blazor.Lordatec.CloudDrive.Agent.Service.Dashboard.DashboardScreenView
{
    /// <summary>
    /// The generic component calls of <see cref="global::Lordatec.CloudDrive.Agent.Service.Dashboard.DashboardScreenView"/>,
    /// whose item type is inferred from the items (as the Razor compiler writes them).
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// The item type is inferred from the items argument, so callers never name TItem. Every
        /// sequence number comes from the caller and must belong to the caller's own numbering.
        /// </summary>
        public static void CreateMessageList_0<TItem>(RenderTreeBuilder __builder, int seq, int __seq0, IEnumerable<TItem> __arg0,
            int __seq1, string __arg1, int __seq2, RenderFragment<TItem> __arg2)
        {
            __builder.OpenComponent<MessageList<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Items", __arg0);
            __builder.AddComponentParameter(__seq1, "Icon", __arg1);
            __builder.AddComponentParameter(__seq2, "ChildContent", __arg2);
            __builder.CloseComponent();
        }

        /// <summary>
        /// This variant leaves MessageList's Icon parameter unset.
        /// </summary>
        public static void CreateMessageList_1<TItem>(RenderTreeBuilder __builder, int seq, int __seq0, IEnumerable<TItem> __arg0,
            int __seq1, RenderFragment<TItem> __arg1)
        {
            __builder.OpenComponent<MessageList<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Items", __arg0);
            __builder.AddComponentParameter(__seq1, "ChildContent", __arg1);
            __builder.CloseComponent();
        }
    }
}
