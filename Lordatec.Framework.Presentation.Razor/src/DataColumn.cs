/*
 * Defines a column component that registers itself with the enclosing DataTable whenever its
 * parameters are set. It then renders one of three custom elements: a tree column, a sortable
 * column or a plain column. Each element carries the column's header, sizing, order and alignment
 * as attributes, plus hidden template elements for the header and for each fetched item's cell.
 * Cell text reaches the client separately: AddColumnProperties writes it into each item's
 * dictionary under the column index, and the element's path attribute names where that value sits.
 * The element reports user actions as "kind:value" strings in its onchange event, which
 * HandleChange parses into width, order, sort or expanded callbacks. The _last* fields hold the
 * last value seen so that a repeated event does not fire a callback again.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using SortDirection = Lordatec.Framework.Presentation.Razor.SortDirection;

namespace Lordatec.Framework.Presentation.Razor
{
    /**
     * Column of a {DataTable}
     */
    public class DataColumn<TItem> : ComponentBase
    {
        /// <summary>
        /// The item name returned by the table joined with ".value", e.g. "row.value" if
        /// RegisterColumn returned "row". It is null when there is no parent table, and it is sent
        /// as the path attribute.
        /// </summary>
        private string _valuePath;
        /// <summary>
        /// Seeded once from InitialWidth while still 0, then updated by width events. HandleChange
        /// compares against it so that an unchanged width fires no callback.
        /// </summary>
        private int _lastWidth;
        /// <summary>
        /// Null until the first OnParametersSet, which sets it to DisplayOrder or -1. After that
        /// only order events change it, because later parameter sets leave a non-null value alone.
        /// </summary>
        private int? _lastOrder;
        /// <summary>
        /// Baseline for sort events. It is reset from the SortDirection parameter on every
        /// parameter set, so a direction the parent passes back becomes the new comparison value.
        /// </summary>
        private SortDirection _lastSortDirection;

        /**
         * Additional attributes which are applied to the data column
         */
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionalAttributes { get; set; }

        /**
         * Title of the column. Will be shown in header. Can also be shown in expanded childs
         */
        [Parameter]
        public string Title { get; set; }

        /**
         * The header component. Overwrites the title
         */
        [Parameter]
        public RenderFragment Header { get; set; }

        /**
         * Set to false to disable sorting by this column
         */
        [Parameter]
        public bool IsSortable { get; set; } = true;

        /**
         * The result of the function will be shown in the column cells and child elements. Must be fast.
         */
        [Parameter]
        public Func<TItem, string> ValueFunc { get; set; }

        /**
         * A template to show custom content in the column cells. Please use virtualization!
         */
        [Parameter]
        public RenderFragment<TItem> Template { get; set; }

        /**
         * To enable sorting by this column
         */
        [Parameter]
        public Comparison<TItem> SortFunc { get; set; }

        /**
         * Func to extract the child items for tree tables
         */
        [Parameter]
        public Func<TItem, IEnumerable<TItem>> ChildrenFunc { get; set; }

        /**
         * The current sort direction for this column
         */
        [Parameter]
        public SortDirection SortDirection { get; set; }

        /**
         * Called, after a column-header has been clicked
         */
        [Parameter]
        public EventCallback<SortDirection> SortDirectionChanged { get; set; }

        /**
         * Keep the column at the left all the time when scrolling horizontally
         */
        [Parameter]
        public bool IsFrozen { get; set; }

        /**
         * Use to influence the column order by user through drag-n-drop
         */
        [Parameter]
        public int? DisplayOrder { get; set; }

        /**
         * Called when the user changes the column order through drag-n-drop
         */
        [Parameter]
        public EventCallback<int> DisplayOrderChanged { get; set; }

        /**
         * Optional flex grow, useful instead of InitialWidth for columns with variable content width
         */
        [Parameter]
        public ushort? Grow { get; set; }

        /**
         * Optional initial starting width
         */
        [Parameter]
        public int? InitialWidth { get; set; }

        /**
         * Set to true to expand all available space for this column as a flex item
         */
        [Parameter]
        public bool AutoWidth { get; set; }

        /**
         * Set to false to prevent the user from resizing the column
         */
        [Parameter]
        public bool IsResizable { get; set; } = true;

        /**
         * Some specific alignment for this column. Headers and cells are aligned the same.
         */
        [Parameter]
        public DataColumnAlignment? Align { get; set; }

        /**
         * Cascading value, must use DataTable component as parent
         */
        [CascadingParameter(Name = "DataTable")]
        public DataTable<TItem> DataTable { get; set; }

        /**
         * Called when the user resizes the column width
         */
        [Parameter]
        public EventCallback<int> WidthChanged { private get; set; }

        /**
         * Func to determine whether an item is expanded
         */
        [Parameter]
        public Func<TItem, bool> IsExpandedFunc { get; set; }

        /**
         * see DataTable
         */
        [Parameter]
        public EventCallback<ExpandedChangedEventArgs<TItem>> IsExpandedChanged { get; set; }

        /**
         * Use IsHidden to show/hide the column.
         */
        [Parameter]
        public bool IsHidden { get; set; }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // Only applies while _lastWidth is 0. A width reported by the user therefore survives
            // later parameter sets, but a reported width of 0 lets InitialWidth take over again.
            if (InitialWidth != null && _lastWidth == 0)
            {
                _lastWidth = InitialWidth.Value;
            }

            _lastSortDirection = SortDirection;
            // For example, DisplayOrder 2 on the first set gives 2, and DisplayOrder 5 on a later
            // set leaves it at 2.
            _lastOrder ??= DisplayOrder ?? -1;

            if (DataTable != null)
            {
                // Registration happens on every parameter set, and the returned name becomes the
                // prefix of the value path the client element reads.
                string itemName = DataTable.RegisterColumn(this);
                _valuePath = itemName + "." + ValueProperty;
            }
            else
            {
                _valuePath = null;
            }

            // With neither ValueFunc nor SortFunc there is nothing to sort by, so the flag is
            // cleared. This also makes BuildRenderTree choose the plain element for this column.
            if (IsSortable && ValueFunc == null && SortFunc == null)
            {
                IsSortable = false;
            }
            // A sortable column never hides its header (see HideHeader), so the single space below
            // only ensures there is header text to send.
            if (IsSortable && Header == null && string.IsNullOrEmpty(Title))
            {
                Title = " "; // must be set to show a header
            }
        }

        /// <summary>
        /// The Title text is sent only when no Header fragment exists. Otherwise the header comes
        /// from the HeaderTemplateId template.
        /// </summary>
        private string HeaderString => Header == null ? Title : null;

        /// <summary>
        /// The header is hidden only for a non-sortable column with no Header fragment and a null,
        /// empty or whitespace title.
        /// </summary>
        private bool HideHeader => !IsSortable && Header == null && string.IsNullOrWhiteSpace(HeaderString);

        /// <summary>
        /// Produces the same "asc"/"desc" strings that HandleChange parses back. None yields null,
        /// which drops the attribute, and any value outside the enum throws.
        /// </summary>
        private string SortDirectionAttribute => SortDirection switch
        {
            SortDirection.None => null,
            SortDirection.Ascending => "asc",
            SortDirection.Descending => "desc",
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// For example, InitialWidth 120 gives "120px". Without an initial width the attribute is
        /// left out.
        /// </summary>
        private string Width => InitialWidth == null ? null : InitialWidth + "px";

        /// <summary>
        /// Grow counts only when the width is not fixed. Grow 2 with no width and no AutoWidth
        /// gives 2, while InitialWidth 100 or AutoWidth forces 0 whatever Grow is.
        /// </summary>
        private int? FlexGrow => AutoWidth || InitialWidth != null ? 0 : (int?)Grow;
        /// <summary>
        /// Key inside each per-column value dictionary and also the suffix of _valuePath. Both uses
        /// must agree for the client to find the text.
        /// </summary>
        private const string ValueProperty = "value";
        /// <summary>
        /// Written into item dictionaries by AddColumnProperties and passed to the tree element as
        /// a path name, so both sides use the same key.
        /// </summary>
        private const string HasChildrenProperty = "hasChildren";
        private const string ItemExpandedPath = "isExpanded";

        /// <summary>
        /// One template id per item, e.g. item id 42 gives "DD-CELL-TEMPLATE-42". Invariant culture
        /// keeps the digits stable whatever the current culture.
        /// </summary>
        private static string CellTemplateId(ulong itemId) => "DD-CELL-TEMPLATE-" + itemId.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Each column element holds at most one header template child, so a fixed id is enough
        /// within that element.
        /// </summary>
        private const string HeaderTemplateId = "DD-HEADER-TEMPLATE";

        /**
         * fills all items which are currently shown in the table with their templates and values
         */
        internal void AddColumnProperties(DataItem<TItem> dataItem, Dictionary<string, object> jsItem, in int col)
        {
            // The children and expanded flags are written only for tree columns and only for items
            // with children. Other items get neither key.
            if (ChildrenFunc != null && dataItem.HasChildren)
            {
                jsItem[HasChildrenProperty] = true;
                jsItem[ItemExpandedPath] = dataItem.Expanded;
            }
            // A null ValueFunc or a null result adds no value entry for this column.
            string s = ValueFunc?.Invoke(dataItem.Item);
            if (s != null)
            {
                // Only '\n' is replaced, so "a\nb" becomes "a b". A '\r' stays in the text.
                s = s.Replace('\n', ' ');
                // The entry is keyed by the column index as text: column 3 sets jsItem["3"] = {
                // "value": s }.
                jsItem[col.ToString(CultureInfo.InvariantCulture)] = new Dictionary<string, object> { { ValueProperty, s } };
            }
        }

        private async Task HandleChange(ChangeEventArgs args)
        {
            // The change value must be a string such as "width:150"; anything else throws.
            if (args.Value is not string arg)
            {
                throw new ArgumentException("Expected string as change value");
            }
            // A value containing more than one ':' splits into more than two parts and is rejected
            // below.
            var arr = arg.Split(':');
            if (arr.Length != 2)
            {
                throw new ArgumentException("Expected a ':' separated change value");
            }

            switch (arr[0])
            {
                case "width":
                    {
                        // An unparseable width becomes 0.
                        int width = int.TryParse(arr[1], out var w) ? w : 0;
                        // Sending "width:150" twice fires WidthChanged once.
                        if (width != _lastWidth)
                        {
                            _lastWidth = width;
                            await WidthChanged.InvokeAsync(_lastWidth);
                        }
                        break;
                    }
                case "order":
                    {
                        // An unparseable order becomes -1, the same as the default when
                        // DisplayOrder is null.
                        int order = int.TryParse(arr[1], out var w) ? w : -1;
                        if (order != _lastOrder)
                        {
                            _lastOrder = order;
                            await DisplayOrderChanged.InvokeAsync(_lastOrder.Value);
                        }
                        break;
                    }
                case "sort":
                    {
                        // Any text other than "asc" or "desc", including an empty string, means no
                        // sorting.
                        SortDirection direction = arr[1] switch
                        {
                            "asc" => SortDirection.Ascending,
                            "desc" => SortDirection.Descending,
                            _ => SortDirection.None
                        };
                        // Only the baseline changes here; the SortDirection parameter stays the
                        // same. The rendered direction attribute follows once the parent passes
                        // the new value back in.
                        if (direction != _lastSortDirection)
                        {
                            _lastSortDirection = direction;
                            await SortDirectionChanged.InvokeAsync(direction);
                        }
                        break;
                    }
                case "expanded":
                case "collapsed":
                    {
                        // Expand and collapse events carry the item id after the colon, and a
                        // non-numeric id throws.
                        if (!ulong.TryParse(arr[1], out var itemId))
                        {
                            throw new ArgumentException("'" + arr[1] + "' is not a valid item id for expanded/collapsed event");
                        }
                        // If there is no parent table, or the id is not found, the event is
                        // dropped without a callback. A null result counts as not found because
                        // null != true.
                        if (DataTable?.TryGetDataItem(itemId, out var item) != true)
                        {
                            return;
                        }
                        // The item's Expanded flag is set before the callback, so the next
                        // AddColumnProperties call reports the new state.
                        item.Expanded = arr[0] == "expanded";
                        await IsExpandedChanged.InvokeAsync(new ExpandedChangedEventArgs<TItem>(item.Expanded, item.Item));
                        break;
                    }
                default:
                    // Any other event kind throws.
                    throw new ArgumentException("Unknown change event: '" + arr[0]);
            }
        }

        /// <summary>
        /// ChildrenFunc takes precedence, so a tree column renders the tree element even when it is
        /// also sortable. The branches send the same attributes, except that the tree element also
        /// gets the children and expanded key names and the sortable element also gets the
        /// direction.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (ChildrenFunc != null)
            {
                __builder.OpenElement(0, "dd-data-tree-column");
                // Unmatched attributes are spread first, so an explicit attribute added after them
                // with the same name takes precedence.
                __builder.AddMultipleAttributes(1, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
                // Every change event from the element is routed to HandleChange, which decides by
                // the text before the colon.
                __builder.AddAttribute(2, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new global::System.Func<global::Microsoft.AspNetCore.Components.ChangeEventArgs, global::System.Threading.Tasks.Task>(HandleChange)));
                __builder.AddAttribute(3, "header", HeaderString);
                __builder.AddAttribute(4, "hide-header", HideHeader);
                __builder.AddAttribute(5, "has-header-template", Header != null);
                __builder.AddAttribute(6, "path", _valuePath);
                // Gives the tree element the key names AddColumnProperties uses for the children
                // and expanded flags in each item dictionary.
                __builder.AddAttribute(7, "item-has-children-path", HasChildrenProperty);
                __builder.AddAttribute(8, "item-expanded-path", ItemExpandedPath);
                __builder.AddAttribute(9, "has-cell-template", Template != null);
                __builder.AddAttribute(10, "resizable", IsResizable);
                __builder.AddAttribute(11, "auto-width", AutoWidth);
                __builder.AddAttribute(12, "width", Width);
                __builder.AddAttribute(13, "flex-grow", FlexGrow);
                __builder.AddAttribute(14, "frozen", IsFrozen);
                // The DisplayOrder parameter is sent here, not _lastOrder, so a user reorder shows
                // up after the parent passes the new order back.
                __builder.AddAttribute(15, "display-order", DisplayOrder);
                // A null Align leaves the attribute out; otherwise EnumEx.ToAttribute supplies its
                // text.
                __builder.AddAttribute(16, "align", Align == null ? null : EnumEx.ToAttribute(Align.Value));
                __builder.AddAttribute(17, "hidden", IsHidden);
                if (Header != null)
                {
                    __builder.OpenElement(18, "dd-template");
                    __builder.AddAttribute(19, "id", HeaderTemplateId);
                    __builder.AddContent(20, Header);
                    __builder.CloseElement();
                }
                // One template is rendered per item the table has fetched, and only when there is
                // a parent table. Items not yet fetched have no cell template.
                if (Template != null && DataTable != null)
                {
                    foreach (DataItem<TItem> dataItem in DataTable.EnumerateFetchedItems())
                    {
                        __builder.OpenElement(21, "dd-template");
                        __builder.AddAttribute(22, "id", CellTemplateId(dataItem.Id));
                        // Keying by item id lets the renderer match each template to its item when
                        // the fetched set grows, shrinks or reorders.
                        __builder.SetKey(dataItem.Id);
                        __builder.OpenElement(23, "div");
                        __builder.AddAttribute(24, "class", "dd-data-column-template-container dd-nowrap");
                        __builder.AddContent(25, Template(dataItem.Item));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                return;
            }
            // A non-tree sortable column; IsSortable may already have been cleared in
            // OnParametersSet.
            if (IsSortable)
            {
                __builder.OpenElement(26, "dd-data-sort-column");
                __builder.AddMultipleAttributes(27, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
                __builder.AddAttribute(28, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new global::System.Func<global::Microsoft.AspNetCore.Components.ChangeEventArgs, global::System.Threading.Tasks.Task>(HandleChange)));
                __builder.AddAttribute(29, "header", HeaderString);
                __builder.AddAttribute(30, "hide-header", HideHeader);
                __builder.AddAttribute(31, "has-header-template", Header != null);
                __builder.AddAttribute(32, "path", _valuePath);
                __builder.AddAttribute(33, "has-cell-template", Template != null);
                __builder.AddAttribute(34, "resizable", IsResizable);
                __builder.AddAttribute(35, "auto-width", AutoWidth);
                __builder.AddAttribute(36, "width", Width);
                __builder.AddAttribute(37, "flex-grow", FlexGrow);
                // Only this element receives the current sort direction.
                __builder.AddAttribute(38, "direction", SortDirectionAttribute);
                __builder.AddAttribute(39, "frozen", IsFrozen);
                __builder.AddAttribute(40, "display-order", DisplayOrder);
                __builder.AddAttribute(41, "align", Align == null ? null : EnumEx.ToAttribute(Align.Value));
                __builder.AddAttribute(42, "hidden", IsHidden);
                if (Header != null)
                {
                    __builder.OpenElement(43, "dd-template");
                    __builder.AddAttribute(44, "id", HeaderTemplateId);
                    __builder.AddContent(45, Header);
                    __builder.CloseElement();
                }
                // Same per-item cell templates as in the tree branch, keyed by item id.
                if (Template != null && DataTable != null)
                {
                    foreach (DataItem<TItem> dataItem in DataTable.EnumerateFetchedItems())
                    {
                        __builder.OpenElement(46, "dd-template");
                        __builder.AddAttribute(47, "id", CellTemplateId(dataItem.Id));
                        __builder.SetKey(dataItem.Id);
                        __builder.OpenElement(48, "div");
                        __builder.AddAttribute(49, "class", "dd-data-column-template-container dd-nowrap");
                        __builder.AddContent(50, Template(dataItem.Item));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                return;
            }
            // Neither tree nor sortable: the plain element, with no direction or children
            // attributes.
            __builder.OpenElement(51, "dd-data-column");
            __builder.AddMultipleAttributes(52, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
            __builder.AddAttribute(53, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new global::System.Func<global::Microsoft.AspNetCore.Components.ChangeEventArgs, global::System.Threading.Tasks.Task>(HandleChange)));
            __builder.AddAttribute(54, "header", HeaderString);
            __builder.AddAttribute(55, "hide-header", HideHeader);
            __builder.AddAttribute(56, "has-header-template", Header != null);
            __builder.AddAttribute(57, "path", _valuePath);
            __builder.AddAttribute(58, "has-cell-template", Template != null);
            __builder.AddAttribute(59, "resizable", IsResizable);
            __builder.AddAttribute(60, "auto-width", AutoWidth);
            __builder.AddAttribute(61, "width", Width);
            __builder.AddAttribute(62, "flex-grow", FlexGrow);
            __builder.AddAttribute(63, "frozen", IsFrozen);
            __builder.AddAttribute(64, "display-order", DisplayOrder);
            __builder.AddAttribute(65, "align", Align == null ? null : EnumEx.ToAttribute(Align.Value));
            __builder.AddAttribute(66, "hidden", IsHidden);
            if (Header != null)
            {
                __builder.OpenElement(67, "dd-template");
                __builder.AddAttribute(68, "id", HeaderTemplateId);
                __builder.AddContent(69, Header);
                __builder.CloseElement();
            }
            // Cell templates for every fetched item, keyed as in the other branches.
            if (Template != null && DataTable != null)
            {
                foreach (DataItem<TItem> dataItem in DataTable.EnumerateFetchedItems())
                {
                    __builder.OpenElement(70, "dd-template");
                    __builder.AddAttribute(71, "id", CellTemplateId(dataItem.Id));
                    __builder.SetKey(dataItem.Id);
                    __builder.OpenElement(72, "div");
                    __builder.AddAttribute(73, "class", "dd-data-column-template-container dd-nowrap");
                    __builder.AddContent(74, Template(dataItem.Item));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
    }
}
