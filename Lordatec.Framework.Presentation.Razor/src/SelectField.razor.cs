/*
 * Option field whose value is set from change events, which can split its entries into groups and
 * open or close its list through a JavaScript call. OpenListAsync sets the "opened" attribute on
 * the focus element through lordatecSetAttribute. HandleInput passes the current value to
 * Reselect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

public partial class SelectField<TItem> : OptionsField<TItem>, ISelectField
{
    [Parameter] public RenderFragment<TItem> ValueTemplate { get; set; }
    [Parameter] public EventCallback<TItem> Reselect { get; set; }
    [Parameter] public Func<TItem, object> GroupFunc { get; set; }

    public async Task OpenListAsync(IJSRuntime jsRuntime, bool open = true)
    {
        await jsRuntime.InvokeVoidAsync("lordatecSetAttribute", await GetFocusElementAsync(), "opened", open);
    }

    protected virtual void HandleChange(ChangeEventArgs args)
    {
        CurrentValueAsString = args.Value as string ?? string.Empty;
    }

    protected void HandleInput()
    {
        Reselect.InvokeAsync(CurrentValue);
    }

    private List<List<ItemList<TItem>.Entry>> GetItemGroups()
    {
        if (GroupFunc is null)
        {
            // Without GroupFunc all entries form a single group, so the result always holds at
            // least one list, which may be empty.
            return [ItemList.Entries];
        }

        // GroupBy keeps the order in which keys first appear, and each group keeps the entries'
        // original order; keys A, B, A give groups [first, third] and [second].
        return ItemList.Entries
            .GroupBy(e => GroupFunc(e.Item))
            .Select(g => g.ToList())
            .ToList();
    }
}
