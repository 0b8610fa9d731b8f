namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Represents an item in a <see cref="ListBox{TItem}"/>
/// </summary>
public partial class ListItem : RazorComponent
{
   /// <summary>
   /// Gets or sets, if this item is selected 
   /// </summary>
   [Parameter]
   public bool IsSelected { get; set; }

   /// <summary>
   /// Gets or sets the css-class, used to display an icon in the start area of the list-item
   /// </summary>
   [Parameter]
   public string? Icon { get; set; }

   /// <summary>
   /// Gets or sets, if this item can be selected
   /// </summary>
   [Parameter]
   public bool IsEnabled { get; set; } = true;
}
