/*
 * Renders an icon button that toggles a flyout holding the child content, with an optional tooltip
 * on the button. The open state is kept in IsOpen and supports two-way binding through
 * IsOpenChanged. Both the button click and the flyout's own IsOpenChanged go through
 * OnOpenChanged. OnOpenChanged updates the local flag first and then notifies the parent, so the
 * button and the flyout stay in sync even when the parent does not bind IsOpen.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class PopupDetails : RazorComponent {

   #region Icon

   /// <summary>
   /// Icon key. If left empty, it defaults to "details".
   /// Can be a theme icon or an icon from https://react.fluentui.dev/?path=/docs/icons-catalog--docs
   /// </summary>
   [Parameter]
   public string Icon { get; set; } = "details";

   #endregion

   #region IsEnabled

   /// <summary>
   /// Whether the details button is interactable or not
   /// </summary>
   [Parameter]
   public bool IsEnabled { get; set; } = true;

   #endregion

   #region IsOpen

   /// <summary>
   /// Whether the flyout details are visible or not
   /// </summary>
   [Parameter]
   public bool IsOpen { get; set; }

   #endregion

   #region IsOpenChanged

   /// <summary>
   /// EventCallback for changing the details visibility
   /// </summary>
   [Parameter]
   public EventCallback<bool> IsOpenChanged { get; set; }

   #endregion

   #region Tooltip

   /// <summary>
   /// The tooltip for the popup details button
   /// </summary>
   [Parameter]
   public RenderFragment Tooltip { get; set; }

   #endregion

   //--------------------------------------------------------------------------------------------------------------

   #region Event Handlers

   private Task HandleClick() => OnOpenChanged(!IsOpen);

   /// <summary>
   /// For example, with IsOpen false a click calls this with true, IsOpen becomes true and the
   /// parent receives true. The local write lets the next render show the flyout even when no
   /// callback is bound.
   /// </summary>
   private Task OnOpenChanged(bool isOpen) {
      IsOpen = isOpen;
      return IsOpenChanged.InvokeAsync(isOpen);
   }

   #endregion

   protected override void BuildRenderTree(RenderTreeBuilder builder) {
      builder.OpenComponent<IconButton>(0);
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddComponentParameter(2, "Icon", Icon);
      builder.AddComponentParameter(3, "IsEnabled", IsEnabled);
      builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create(this, HandleClick));
      // AdditionalClasses is appended after the fixed classes. When it is null, the class string
      // simply ends with a trailing space.
      builder.AddComponentParameter(5, "class", "dd-details-popup-button dd-smaller " + AdditionalClasses);
      builder.AddAttribute(6, "ChildContent", (RenderFragment)(buttonBuilder => {
         // The tooltip is rendered only when a Tooltip fragment is given. The flyout is always
         // rendered and is shown according to IsOpen.
         if (Tooltip != null) {
            buttonBuilder.OpenComponent<Tooltip>(7);
            buttonBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(tooltipBuilder => {
               tooltipBuilder.AddContent(9, Tooltip);
            }));
            buttonBuilder.CloseComponent();
         }
         buttonBuilder.OpenComponent<Flyout>(10);
         buttonBuilder.AddComponentParameter(11, "IsOpen", IsOpen);
         // Changes the flyout reports, such as closing on an outside click, go through
         // OnOpenChanged, so the local flag and the parent stay in agreement.
         buttonBuilder.AddComponentParameter(12, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, OnOpenChanged));
         buttonBuilder.AddComponentParameter(13, "AutoClose", true);
         buttonBuilder.AddComponentParameter(14, "AutoFlip", true);
         buttonBuilder.AddComponentParameter(15, "CloseOnButtonClick", false);
         buttonBuilder.AddComponentParameter(16, "CloseOnOutsideClick", true);
         buttonBuilder.AddComponentParameter(17, "Placement", Placement.Top);
         buttonBuilder.AddComponentParameter(18, "class", "dd-details-popup-flyout");
         buttonBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(flyoutBuilder => {
            flyoutBuilder.OpenElement(20, "div");
            flyoutBuilder.AddAttribute(21, "class", "dd-details-popup-content");
            flyoutBuilder.AddContent(22, ChildContent);
            flyoutBuilder.CloseElement();
         }));
         buttonBuilder.CloseComponent();
      }));
      builder.CloseComponent();
   }
}
