using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Renders a dd-page element. Footer content is placed in a slot named "footer" so it sits beside
/// the scrolled page body, and the root element is captured so focus can be moved into it later.
/// </summary>
public class Page : RazorComponent {
   private ElementReference _rootElement;

   #region IsAutoFocusEnabled Property

   /// <summary>
   /// Whether to enable autofocus by a key action on a keyboard.
   /// If enabled, the first element with autofocus attribute will receive focus by pressing Insert or Menu keyboard key.
   /// Input-fields and buttons don't need to have an autofocus attribute.
   /// </summary>
   [Parameter]
   public bool IsAutoFocusEnabled { get; set; } = true;

   #endregion

   #region Footer

   /// <summary>
   /// References an invisible area that is beside the page. So the page can be scrolled independently.
   /// Typically contains some toolbar component with some buttons in it.
   /// </summary>
   [Parameter]
   public RenderFragment Footer { get; set; }

   #endregion

   [Inject] private IJSRuntime JsRuntime { get; set; }

   /// <summary>
   /// Only works after the first render, because the element reference is captured during rendering
   /// and stays default until then.
   /// </summary>
   public Task AutoFocusAsync() {
      return _rootElement.AutoFocusAsync(JsRuntime);
   }

   protected override void BuildRenderTree(RenderTreeBuilder builder) {
      builder.OpenElement(0, "dd-page");
      builder.AddMultipleAttributes(1, AdditionalAttributes);
      builder.AddAttribute(2, "id", Id);
      builder.AddAttribute(3, "class", AdditionalClasses);
      // Inverted on purpose: the element takes a "disabled" flag, so the default true for
      // IsAutoFocusEnabled leaves the attribute off.
      builder.AddAttribute(4, "auto-focus-disabled", !IsAutoFocusEnabled);
      builder.AddElementReferenceCapture(5, value => _rootElement = value);
      if (Footer != null) {
         // The span uses display: contents so the wrapper adds no box of its own and the footer
         // keeps its own layout inside the slot.
         builder.OpenElement(6, "span");
         builder.AddAttribute(7, "slot", "footer");
         builder.AddAttribute(8, "style", "display: contents");
         builder.AddContent(9, Footer);
         builder.CloseElement();
      }
      builder.AddContent(10, ChildContent);
      builder.CloseElement();
   }
}
