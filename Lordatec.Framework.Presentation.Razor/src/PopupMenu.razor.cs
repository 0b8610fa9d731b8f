/*
 * Renders a button that opens a modal flyout holding a menu built from the child content. A click
 * on the button goes through HandleClick to OnOpenChanged(true), and the flyout reports its own
 * open changes, including its auto closes, through the same OnOpenChanged. That method keeps the
 * local IsOpen and the parent's IsOpenChanged in step. When a Prefix is given, the icon moves from
 * the button's own Icon parameter into the button content, after the prefix.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

public class PopupMenu : RazorComponent {
  [Parameter]
  public string Icon { get; set; } = "down";
  [Parameter]
  public bool IsEnabled { get; set; } = true;
  [Parameter]
  public EventCallback<bool> IsOpenChanged { get; set; }
  [Parameter]
  public RenderFragment? Tooltip { get; set; }
  [Parameter]
  public bool IsOpen { get; set; }
  /// <summary>
  /// Passed unchanged to the Menu inside the flyout.
  /// </summary>
  [Parameter]
  public ushort? Columns { get; set; }
  /// <summary>
  /// Rendered as the flyout's header through the Header fragment.
  /// </summary>
  [Parameter]
  public RenderFragment Header { get; set; }
  [Parameter]
  public RenderFragment? Prefix { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenComponent<IconButton>(0);
    builder.AddMultipleAttributes(1, AdditionalAttributes);
    builder.AddComponentParameter(2, "Id", Id);
    builder.AddComponentParameter(3, "IsEnabled", IsEnabled);
    builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create(this, HandleClick));
    // Icon is passed as null when a Prefix exists, so the icon is drawn once, as the small Icon
    // component after the prefix slot, not twice.
    builder.AddComponentParameter(5, "Icon", Prefix == null ? Icon : null);
    // If AdditionalClasses is null, the concatenation yields "dd-popup-menu " and the class
    // attribute still carries the base class.
    builder.AddComponentParameter(6, "class", "dd-popup-menu " + AdditionalClasses);
    builder.AddAttribute(7, "ChildContent", (RenderFragment)(buttonBuilder => {
      if (Prefix != null) {
        buttonBuilder.OpenElement(8, "div");
        buttonBuilder.AddAttribute(9, "slot", "prefix");
        buttonBuilder.AddAttribute(10, "style", "padding: var(--dd-popup-menu-button-prefix-padding)");
        buttonBuilder.AddContent(11, Prefix);
        buttonBuilder.CloseElement();
        buttonBuilder.AddMarkupContent(12, "\r\n      ");
        buttonBuilder.OpenComponent<Icon>(13);
        buttonBuilder.AddComponentParameter(14, "Name", Icon);
        buttonBuilder.AddComponentParameter(15, "class", "dd-small");
        buttonBuilder.CloseComponent();
      }
      if (Tooltip != null) {
        buttonBuilder.OpenComponent<Tooltip>(16);
        buttonBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(tooltipBuilder => {
          tooltipBuilder.AddContent(18, Tooltip);
        }));
        buttonBuilder.CloseComponent();
      }
      // The flyout sits inside the button's content; it is opened from this component's IsOpen,
      // and any change it reports comes back through OnOpenChanged.
      buttonBuilder.OpenComponent<Flyout>(19);
      buttonBuilder.AddComponentParameter(20, "IsOpen", IsOpen);
      // Created with this component as receiver, so after the flyout reports a change this
      // component re-renders and passes the new IsOpen back down.
      buttonBuilder.AddComponentParameter(21, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, OnOpenChanged));
      buttonBuilder.AddComponentParameter(22, "Placement", Placement.Bottom);
      buttonBuilder.AddComponentParameter(23, "AutoFlip", true);
      buttonBuilder.AddComponentParameter(24, "IsModal", true);
      buttonBuilder.AddComponentParameter(25, "AutoClose", true);
      buttonBuilder.AddComponentParameter(26, "CloseOnButtonClick", true);
      buttonBuilder.AddComponentParameter(27, "CloseOnOutsideClick", true);
      buttonBuilder.AddComponentParameter(28, "class", "dd-popup-menu-flyout");
      buttonBuilder.AddAttribute(29, "Header", (RenderFragment)(headerBuilder => {
        headerBuilder.AddContent(30, Header);
      }));
      buttonBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(flyoutBuilder => {
        flyoutBuilder.OpenComponent<Menu>(32);
        flyoutBuilder.AddComponentParameter(33, "Columns", Columns);
        flyoutBuilder.AddComponentParameter(34, "class", "dd-popup-menu-content dd-striped");
        flyoutBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(menuBuilder => {
          menuBuilder.AddContent(36, ChildContent);
        }));
        flyoutBuilder.CloseComponent();
      }));
      buttonBuilder.CloseComponent();
    }));
    builder.CloseComponent();
  }

  /// <summary>
  /// Only opens here; closing comes from the flyout. The parent is told about opening as well as
  /// about the changes the flyout reports.
  /// </summary>
  private Task HandleClick() => OnOpenChanged(true);

  /// <summary>
  /// IsOpen is set before the parent is notified, so the re-render that follows the callback
  /// already hands the flyout the new state.
  /// </summary>
  private Task OnOpenChanged(bool isOpen) {
    IsOpen = isOpen;
    return IsOpenChanged.InvokeAsync(isOpen);
  }
}
