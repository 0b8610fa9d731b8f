/*
 * Renders a page laid out as a card: an outer div with class card-page holds a Card, whose header
 * slot shows Header and whose body holds a Page with ChildContent and Footer. The close-button
 * settings and CloseRequest are forwarded to the Card. So are Id, the extra attributes, classes
 * and styles, which are not declared here and come from RazorComponent.
 */
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public class CardPage : RazorComponent
{
  #region Component Parameter

  [Parameter]
  public RenderFragment? Header { get; set; }

  [Parameter]
  public RenderFragment? Footer { get; set; }

  [Parameter]
  public EventCallback CloseRequest { get; set; }

  /// <summary>
  /// Determines if the close button should be shown in the header by default the close button is hidden
  /// </summary>
  [Parameter]
  public bool HideCloseButton { get; set; } = true;

  /// <summary>
  /// Determines if the close button in the header should be enabled i.e. a click is possible.
  /// </summary>
  [Parameter]
  public bool IsCloseButtonEnabled { get; set; } = true;

  [Parameter]
  public string? CloseButtonTooltip { get; set; }

  #endregion

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "card-page");

    builder.OpenComponent<Card>(2);
    builder.AddComponentParameter(3, "Id", Id);
    builder.AddComponentParameter(4, "CloseRequest", EventCallback.Factory.Create(this, CloseRequest));
    builder.AddComponentParameter(5, "HideCloseButton", HideCloseButton);
    builder.AddComponentParameter(6, "IsCloseButtonEnabled", IsCloseButtonEnabled);
    builder.AddComponentParameter(7, "CloseButtonTooltip", CloseButtonTooltip);
    // Unmatched attributes are splatted onto the Card first, then class and style are passed as
    // separate parameters carrying AdditionalClasses and AdditionalStyles.
    builder.AddMultipleAttributes(8, AdditionalAttributes);
    builder.AddComponentParameter(9, "class", AdditionalClasses);
    builder.AddComponentParameter(10, "style", AdditionalStyles);
    // Header and Footer are wrapped in fragments that add the parameter's content. AddContent does
    // nothing for a null fragment, so an unset header or footer renders empty.
    builder.AddAttribute(11, "Header", (RenderFragment)(header => header.AddContent(12, Header)));
    builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
    {
      content.OpenComponent<Page>(14);
      content.AddAttribute(15, "ChildContent", (RenderFragment)(page => page.AddContent(16, ChildContent)));
      content.AddAttribute(17, "Footer", (RenderFragment)(footer => footer.AddContent(18, Footer)));
      content.CloseComponent();
    }));
    builder.CloseComponent();

    builder.CloseElement();
  }
}
