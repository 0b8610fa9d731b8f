namespace Lordatec.Framework.Presentation.Razor;

public partial class ListBox<TItem> : SelectionComponent<TItem>
{
   /// <summary>
   /// Owns the item-to-id mapping and the selection state, so the markup and the selection
   /// overrides share one view of the items.
   /// </summary>
   private readonly ItemList<TItem> _itemList = new ItemList<TItem>();

   /// <summary>
   /// Gets or sets the template used to render an item
   /// </summary>
   [Parameter]
   public RenderFragment<TItem>? ItemTemplate { get; set; }

   /// <summary>
   /// Gets or sets, if a check mark is shown for the selected item
   /// </summary>
   [Parameter]
   public bool ShowCheck { get; set; }

   protected override void OnParametersSet()
   {
      // Items are reassigned before the base runs, so any base logic sees the current list.
      _itemList.Assign(Items);

      base.OnParametersSet();
   }

   protected override bool SetSelectedItem(TItem? item)
   {
      return _itemList.SetSelectedItem(item);
   }

   internal override bool TryGetItem(ulong itemId, out TItem? item)
   {
      return _itemList.TryGetItem(itemId, out item);
   }
}
