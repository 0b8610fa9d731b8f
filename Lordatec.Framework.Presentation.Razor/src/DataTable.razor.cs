/*
 * Renders a custom data-table element and feeds its rows to client script page by page instead of
 * rendering rows in .NET. After the first render, or after new parameters change the item source,
 * it hands a .NET object reference to the script through lordatecSetDataProvider, and the script
 * calls FetchItems with a page, a parent id and sort orders. A DataItemCache holds the items,
 * their numeric ids, their children and their expanded state. Columns register through the
 * cascading value, and a column with a children function turns the table into a tree. Scrolling
 * and path lookups count flat row indexes from the same cache, using the last sort order the
 * script sent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Lordatec.Framework.Presentation.Razor
{
#pragma warning disable CA1823 // Avoid unused private fields
    public class DataTable<TItem> : SelectionComponent<TItem>, IAsyncDisposable
    {
        /// <summary>
        /// The same key names the element's id attribute, the item-id-path the element reads, and
        /// the id entry of every row dictionary, so row ids are found under one name on both sides.
        /// </summary>
        private const string IdProperty = "id";

        /// <summary>
        /// Every fetch, id lookup, selection check and row count goes through this cache.
        /// </summary>
        private readonly DataItemCache<TItem> _cache = new();
        /// <summary>
        /// Created once in the constructor, passed to the script at each provider registration, and
        /// disposed in DisposeAsyncCore.
        /// </summary>
        private readonly DotNetObjectReference<DataTable<TItem>> _jsRef;
        /// <summary>
        /// Registration order fixes each column's index: the string RegisterColumn returns, the
        /// index passed to AddColumnProperties, and the prefix GetSortOrder parses back from sort
        /// paths.
        /// </summary>
        private readonly List<DataColumn<TItem>> _columns = [];
        /// <summary>
        /// Keeps the latest Items so that a column registering later can rebuild the cache with
        /// tree functions.
        /// </summary>
        private IReadOnlyCollection<TItem> _itemsCollection = EnumerableHelper<TItem>.EmptyCollection;
        /// <summary>
        /// Set in OnParametersSet and cleared in OnAfterRenderAsync, where it triggers a new
        /// provider registration.
        /// </summary>
        private bool _dataChanged;
        /// <summary>
        /// Both stay null, leaving the table flat, until a column with a ChildrenFunc registers;
        /// the last such column wins.
        /// </summary>
        private Func<TItem, IEnumerable<TItem>>? _childrenFunc;
        private Func<TItem, bool>? _expandedFunc;
        /// <summary>
        /// Last sort order received in FetchItems, null before the first fetch; scroll lookups
        /// reuse it so their row indexes match the client's order.
        /// </summary>
        private DataItemSort<TItem>[]? _sortOrder;

        public DataTable()
        {
            _jsRef = DotNetObjectReference.Create(this);
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();

            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            // Passes only the element, without _jsRef, to the registration function, and does this
            // before the reference is disposed.
            await JsRuntime.InvokeVoidAsync("lordatecSetDataProvider", FocusElement);
            _jsRef.Dispose();
        }

        /// <summary>
        /// Repeated registration of the same column returns its existing index with no side
        /// effects; a new third column, for example, is appended and gets "2".
        /// </summary>
        internal string RegisterColumn(DataColumn<TItem> column)
        {
            var columnIndex = _columns.IndexOf(column);

            if (columnIndex >= 0)
            {
                return columnIndex.ToString(CultureInfo.InvariantCulture);
            }

            _columns.Add(column);
            columnIndex = _columns.Count - 1;

            if (column.ChildrenFunc != null)
            {
                _childrenFunc = column.ChildrenFunc;
                // With no IsExpandedFunc every node starts expanded; the cache is rebuilt from the
                // stored items with updateExpanded true so expansion is applied to them.
                _expandedFunc = column.IsExpandedFunc ?? (_ => true);
                _cache.UpdateSource(_itemsCollection, GetUpdateContext(updateExpanded: true));
            }

            return columnIndex.ToString(CultureInfo.InvariantCulture);
        }

        internal IEnumerable<DataItem<TItem>> EnumerateFetchedItems()
        {
            return _cache.EnumerateFetched();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Read once and reused below; it is null when nothing is selected.
            var selectedId = SelectedId;

            __builder.OpenElement(0, "dd-data-table");
            __builder.AddMultipleAttributes(1, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Object>>>((System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<global::System.String, object>>)(AdditionalAttributes)));
            __builder.AddAttribute<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(2, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new global::System.Func<global::Microsoft.AspNetCore.Components.ChangeEventArgs, global::System.Threading.Tasks.Task>(HandleChange)));
            __builder.AddAttribute(3, IdProperty, Id);
            __builder.AddAttribute(4, "class", AdditionalClasses);
            __builder.AddAttribute(5, "item-id-path", IdProperty);
            __builder.AddAttribute(6, "selection-disabled", !IsSelectionEnabled);
            __builder.AddAttribute(7, "deselection-enabled", IsDeselectionEnabled);
            __builder.AddAttribute(8, "multi-sort", MultiSort);
            __builder.AddAttribute(9, "column-reordering-allowed", ColumnReorder);
            __builder.AddAttribute(10, "rows-draggable", RowReorder);
            __builder.AddAttribute(11, "selected-item-id", selectedId);
            __builder.AddAttribute(12, "size", _cache.Size);
            __builder.AddAttribute(13, "height-by-rows", HeightByRows);
            __builder.AddAttribute(14, "expand-by-selection", ExpandBySelection);
            __builder.AddElementReferenceCapture(15, (global::System.Action<global::Microsoft.AspNetCore.Components.ElementReference>)(__value => FocusElement = __value));
            // Columns receive this table through the cascading value to register themselves;
            // IsFixed means the value is never re-sent to them.
            __builder.OpenComponent<CascadingValue<DataTable<TItem>>>(16);
            __builder.AddComponentParameter(17, "Value", this);
            __builder.AddComponentParameter(18, "Name", "DataTable");
            __builder.AddComponentParameter(19, "IsFixed", true);
            __builder.AddComponentParameter(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(21, 
                Columns);
            }
            ));
            __builder.CloseComponent();
            // Details render only for a selected item that has a cache id; keying the element on
            // that id replaces it when the selection moves.
            if (RowDetailsTemplate != null && !HideRowDetails && selectedId is not null)
            {
                if (!Equals(SelectedItem, default(TItem)))
                {
                    __builder.OpenElement(22, "dd-template");
                    __builder.AddAttribute(23, IdProperty, DetailsTemplateId(selectedId.Value));
                    __builder.SetKey(selectedId.Value);
                    __builder.OpenElement(24, "div");
                    __builder.AddAttribute(25, "class", "dd-row-details-template-container");
                    __builder.AddContent(26, RowDetailsTemplate(SelectedItem));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.AddContent(27, ChildContent);
            __builder.CloseElement();
        }

        /// <summary>
        /// Default match for SameItemsFunc, which is handed to the cache through the update
        /// context.
        /// </summary>
        private static bool DefaultSameItemsFunc(TItem x, TItem y) => ReferenceEquals(x, y);

        [Parameter]
        [EditorRequired]
        public RenderFragment? Columns { get; set; }

        [Parameter]
        public RenderFragment<TItem>? RowDetailsTemplate { get; set; }

        [Parameter]
        public bool HideRowDetails { get; set; }

        [Parameter]
        public Func<TItem, TItem, bool> SameItemsFunc { get; set; } = DefaultSameItemsFunc;

        [Parameter]
        public bool MultiSort { get; set; }

        [Parameter]
        public bool RowReorder { get; set; }

        [Parameter]
        public bool ColumnReorder { get; set; } = true;

        [Parameter]
        public bool HeightByRows { get; set; }

        [Parameter]
        public bool IsSelectionEnabled { get; set; } = true;

        [Parameter]
        public bool IsDeselectionEnabled { get; set; }

        [Parameter]
        public EventCallback<TItem> DoubleClick { get; set; }

        [Parameter]
        public Func<TItem, bool>? IsSelectableFunc { get; set; }

        [Parameter]
        public Func<TItem, string>? RowAttributeFunc { get; set; }

        [Parameter]
        public bool ExpandBySelection { get; set; }

        [Parameter]
        public EventCallback<OverflowState> OverflowChanged { get; set; }

        public OverflowState Overflow { get; set; }

        /// <summary>
        /// Returns false without scrolling if the element reference is not captured yet or the item
        /// is not found; finding it may expand its ancestors.
        /// </summary>
        public async Task<bool> ScrollToItemAsync(TItem item)
            => FocusElement.IsValid()
                && TryLocateItem(item, out var rowIndex, out var ancestorIndexes)
                && await ScrollToIndex(rowIndex, ancestorIndexes);

        public async Task<bool> ScrollToItemAsync(IList<TItem> itemPath)
            => FocusElement.IsValid()
                && TryLocateItemByPath(itemPath, out var rowIndex, out var ancestorIndexes)
                && await ScrollToIndex(rowIndex, ancestorIndexes);

        /// <summary>
        /// Yields first so pending work runs before the script call; a JSException yields false,
        /// and the finally block re-renders in both outcomes because locating may have expanded
        /// rows.
        /// </summary>
        private async Task<bool> ScrollToIndex(int rowIndex, int[] ancestorIndexes)
        {
            await Task.Yield();

            try
            {
                await JsRuntime.InvokeVoidAsync("lordatecScrollToDataItem", FocusElement, rowIndex, ancestorIndexes);
            }
            catch (JSException)
            {
                return false;
            }
            finally
            {
                StateHasChanged();
            }

            return true;
        }

        /// <summary>
        /// Runs the path lookup only for its side effects: each ancestor on the path is expanded
        /// and its children are refreshed. The result is discarded.
        /// </summary>
        public void UpdateItem(IList<TItem> itemPath)
            => TryLocateItemByPath(itemPath, out var _, out _);

        /// <summary>
        /// Selects the item in the table (an item the table doesn't show clears the selection)
        /// without raising SelectedItemChanged.
        /// </summary>
        public void SelectItem(TItem item)
        {
            // Re-renders only when SetSelectedItem reports a change.
            if (SetSelectedItem(item))
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Clears fetched rows, registers the provider again, and waits 300 ms before re-rendering.
        /// </summary>
        public async Task RefreshAsync()
        {
            _cache.ResetFetched();
            await JsRuntime.InvokeVoidAsync("lordatecSetDataProvider", FocusElement, _jsRef);
            await Task.Delay(300);
            StateHasChanged();
        }

        private ulong? SelectedId => SelectedItem is { } item ? _cache.IdFor(item) : null;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // The flag is cleared before the await, so a parameter change during the call is kept
            // for the next render.
            if (firstRender || _dataChanged)
            {
                _dataChanged = false;
                _cache.ResetFetched();

                await JsRuntime.InvokeVoidAsync("lordatecSetDataProvider", FocusElement, _jsRef);
            }
        }

        protected override void OnParametersSet()
        {
            _itemsCollection = EnumerableHelper.ReadOnlyCollectionFrom(Items);
            // The OR keeps a change that has not yet been picked up by a render.
            _dataChanged = _cache.UpdateSource(_itemsCollection, GetUpdateContext(updateExpanded: false)) || _dataChanged;
            base.OnParametersSet();
        }

        /// <summary>
        /// rowIndex starts at -1 so the first visited row becomes 0 after the pre-increment; a
        /// Stack enumerates from the top, so reversing gives ancestors in root-first order.
        /// </summary>
        private bool TryLocateItem(TItem item, out int rowIndex, out int[] ancestorIndexes)
        {
            rowIndex = -1;
            ancestorIndexes = [];
            var stack = new Stack<int>();

            if (TryLocateItem(item, _sortOrder ?? [], _cache.EnumerateRootItems(), GetUpdateContext(updateExpanded: false), stack,
                ref rowIndex))
            {
                ancestorIndexes = stack.Reverse().ToArray();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts rows in pre-order, matching with Equals. A parent's children are refreshed and
        /// searched, and a hit marks the parent expanded; a miss under a collapsed parent rewinds
        /// the count to the parent's own row. Example: root A is collapsed with two children,
        /// followed by B; A is 0, its children count 1 and 2, the count rewinds to 0, and B is 1.
        /// </summary>
        private static bool TryLocateItem(
            TItem item,
            DataItemSort<TItem>[] sortOrder,
            IEnumerable<DataItem<TItem>> sourceItems,
            DataItemUpdateContext<TItem> context,
            Stack<int> ancestorIndexes,
            ref int currentIndex)
        {
            foreach (var dataItem in sortOrder.Length == 0
                ? sourceItems
                : sourceItems.OrderBy(i => i.Item, DataItemCache<TItem>.BuildItemComparer(sortOrder)))
            {
                var itemIndex = ++currentIndex;

                if (Equals(dataItem.Item, item))
                {
                    return true;
                }

                if (dataItem.HasChildren)
                {
                    ancestorIndexes.Push(currentIndex);
                    dataItem.UpdateChildrenFromSource(context.GetChildren(dataItem.Item).ReadOnlyCollectionFrom(), context);

                    if (TryLocateItem(item, sortOrder, dataItem.GetChildren(context), context, ancestorIndexes, ref currentIndex))
                    {
                        dataItem.Expanded = true;
                        return true;
                    }

                    if (!dataItem.Expanded)
                    {
                        currentIndex = itemIndex;
                    }

                    ancestorIndexes.Pop();
                }
            }

            return false;
        }

        /// <summary>
        /// Each path element is searched only among the children of the previous match, and
        /// rowIndex keeps counting across levels. Example: roots A (expanded, three visible
        /// descendants) and B, path [B, C]: A is 0, plus 3 is 3, B is 4, and C as B's first child
        /// is 5, giving ancestors [4].
        /// </summary>
        private bool TryLocateItemByPath(IList<TItem> itemPath, out int rowIndex, out int[] ancestorIndexes)
        {
            rowIndex = -1;
            ancestorIndexes = [];

            // An empty path finds nothing.
            if (itemPath.Count == 0)
            {
                return false;
            }

            var context = GetUpdateContext(updateExpanded: false);
            var sortOrder = _sortOrder ?? [];
            var indices = new List<int>();
            var sourceItems = _cache.EnumerateRootItems();

            for (var i = 0; i < itemPath.Count; i++)
            {
                var item = itemPath[i];
                DataItem<TItem>? found = null;

                foreach (var dataItem in sortOrder.Length == 0
                    ? sourceItems
                    : sourceItems.OrderBy(i => i.Item, DataItemCache<TItem>.BuildItemComparer(sortOrder)))
                {
                    rowIndex += 1;

                    if (Equals(dataItem.Item, item))
                    {
                        found = dataItem;
                        indices.Add(rowIndex);
                        break;
                    }

                    // An expanded sibling that is passed over still occupies rows for its visible
                    // descendants.
                    if (dataItem.Expanded)
                    {
                        rowIndex += dataItem.CountExpandedDescendants(context);
                    }
                }

                if (found == null)
                {
                    return false;
                }

                // The target itself is neither expanded nor refreshed.
                if (i == itemPath.Count - 1)
                {
                    break;
                }

                // Intermediate items are expanded and their children refreshed before the search
                // descends into them.
                found.Expanded = true;
                found.UpdateChildrenFromSource(context.GetChildren(found.Item).ReadOnlyCollectionFrom(), context);
                sourceItems = found.GetChildren(context);
            }

            // Every index except the target's own becomes an ancestor index.
            ancestorIndexes = indices.Slice(0, indices.Count - 1).ToArray();

            return true;
        }

        /// <summary>
        /// updateExpanded is true only when RegisterColumn rebuilds the cache.
        /// </summary>
        private DataItemUpdateContext<TItem> GetUpdateContext(bool updateExpanded)
            => _cache.GetUpdateContext(_childrenFunc, _expandedFunc, SameItemsFunc, updateExpanded);

        private static string DetailsTemplateId(ulong itemId)
            => $"DD-ROW-DETAILS-TEMPLATE-{itemId.ToString(CultureInfo.InvariantCulture)}";

        /// <summary>
        /// Both prefixes are nine characters, so [9..] is the payload. A parsed id that is not
        /// cached still raises DoubleClick, with a default item; an unparseable id is ignored.
        /// </summary>
        protected override async Task HandleCustomValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return;

            if (value.StartsWith("dblclick="))
            {
                if (ulong.TryParse(value[9..], out var itemId))
                {
                    var item = _cache.TryGetDataItem(itemId, out var dataItem) ? dataItem.Item : default;
                    await DoubleClick.InvokeAsync(item);
                }
            }
            else if (value.StartsWith("overflow="))
            {
                var overflow = ParseOverflow(value[9..]);

                // OverflowChanged fires only on an actual change.
                if (overflow != Overflow)
                {
                    Overflow = overflow;
                    await OverflowChanged.InvokeAsync(overflow);
                }
            }
        }

        /// <summary>
        /// Space-separated tokens are ORed together, and unknown tokens are ignored. "top left"
        /// gives Top | Left; an empty string gives None.
        /// </summary>
        private static OverflowState ParseOverflow(string value)
        {
            var directions = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var overflow = OverflowState.None;

            foreach (var direction in directions)
            {
                switch (direction)
                {
                    case "top":
                        overflow |= OverflowState.Top;
                        break;
                    case "right":
                        overflow |= OverflowState.Right;
                        break;
                    case "bottom":
                        overflow |= OverflowState.Bottom;
                        break;
                    case "left":
                        overflow |= OverflowState.Left;
                        break;
                }
            }

            return overflow;
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public sealed class JsSortOrder
        {
            public string Path { get; set; } = null!;

            public string Direction { get; set; } = null!;
        }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public sealed class JsDataProviderParameters
        {
            public int Page { get; set; }

            public int PageSize { get; set; }

            public ulong ParentId { get; set; }

            public JsSortOrder[]? SortOrders { get; set; }
        }

        /// <summary>
        /// The sort order is stored for later scroll lookups, and the offset is Page * PageSize:
        /// page 2 of size 50 starts at 100. The component re-renders when the cache reports a state
        /// change.
        /// </summary>
        [JSInvokable]
        public List<Dictionary<string, object>> FetchItems(JsDataProviderParameters parameters)
        {
            _sortOrder = GetSortOrder(parameters.SortOrders);

            var items = _cache.Fetch(
                    parameters.ParentId,
                    parameters.Page * parameters.PageSize,
                    parameters.PageSize,
                    _sortOrder,
                    GetUpdateContext(false),
                    out var stateHasChanged)
                .Select(ToJsItem)
                .ToList();

            if (stateHasChanged)
            {
                StateHasChanged();
            }

            return items;
        }

        private DataItemSort<TItem>[] GetSortOrder(JsSortOrder[]? jsSortOrder)
        {
            // A null or empty array means unsorted.
            if (jsSortOrder is null or { Length: 0 }) return [];

            var sortOrder = new DataItemSort<TItem>[jsSortOrder.Length];

            for (var i = 0; i < jsSortOrder.Length; i++)
            {
                var item = jsSortOrder[i];
                // A path of "3.x" selects _columns[3]; any direction other than "asc" sorts
                // descending.
                var columnIndex = int.Parse(item.Path[..item.Path.IndexOf('.')]);
                var column = _columns[columnIndex];

                sortOrder[i] = new(column, item.Direction == "asc");
            }

            return sortOrder;
        }

        /// <summary>
        /// Row dictionary: the id, then selectable if a function is set, then rowAttribute only
        /// when non-empty, then properties each column adds under its index.
        /// </summary>
        private Dictionary<string, object> ToJsItem(DataItem<TItem> dataItem)
        {
            var item = new Dictionary<string, object>
            {
                { IdProperty, dataItem.Id }
            };

            if (IsSelectableFunc != null)
            {
                item.Add("selectable", IsSelectableFunc(dataItem.Item));
            }

            if (RowAttributeFunc != null)
            {
                var value = RowAttributeFunc(dataItem.Item);

                if (!string.IsNullOrEmpty(value))
                {
                    item.Add("rowAttribute", value);
                }
            }

            for (var i = 0; i < _columns.Count; i++)
            {
                _columns[i].AddColumnProperties(dataItem, item, i);
            }

            return item;
        }

        [Inject]
        private IJSRuntime JsRuntime { get; set; } = null!;

        /// <summary>
        /// Returns false only when the item equals the current selection; an item not in the cache
        /// is stored as default but still counts as a change.
        /// </summary>
        protected override bool SetSelectedItem(TItem item)
        {
            if (Equals(item, SelectedItem))
            {
                return false;
            }

            SelectedItem = _cache.ContainsItem(item) ? item : default;

            return true;
        }

        internal override bool TryGetItem(ulong itemId, out TItem item)
        {
            if (_cache.TryGetDataItem(itemId, out var dataItem))
            {
                item = dataItem.Item;
                return true;
            }

            // A miss returns the default item with false.
            item = default!;
            return false;
        }

        internal bool TryGetDataItem(ulong itemId, out DataItem<TItem> dataItem)
            => _cache.TryGetDataItem(itemId, out dataItem);
    }
#pragma warning restore CA1823 // Avoid unused private fields
}
