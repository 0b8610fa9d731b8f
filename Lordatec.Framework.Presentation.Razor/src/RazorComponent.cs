using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Base of the components: Id, child content, the attributes the caller passes on, and the classes
/// taken from the "class" attribute and the FullWidth/FullHeight flags. The child content gets this
/// component as cascading <see cref="ParentInfo"/>, so a child such as Focus can reach it.
/// </summary>
public abstract class RazorComponent : ComponentBase
{
  private readonly RenderFragment _childContentWithParentInfo;
  private RenderFragment? _childContent;
  private Dictionary<string, object>? _additionalAttributes;
  private string? _classAttribute;

  protected RazorComponent()
  {
    var parentInfo = new ParentInfo(this);
    _childContentWithParentInfo = builder =>
    {
      builder.OpenComponent<CascadingValue<ParentInfo>>(0);
      builder.AddComponentParameter(1, "Value", parentInfo);
      builder.AddComponentParameter(2, "IsFixed", true);
      builder.AddComponentParameter(3, "ChildContent", _childContent);
      builder.CloseComponent();
    };
  }

  [Parameter]
  public string? Id { get; set; }

  [Parameter]
  public RenderFragment? ChildContent
  {
    get => _childContent is null ? null : _childContentWithParentInfo;
    set => _childContent = value;
  }

  /// <summary>
  /// The attributes that match no parameter, without "class": that one is part of
  /// <see cref="AdditionalClasses"/>, which the components render after these attributes.
  /// </summary>
  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes
  {
    get => _additionalAttributes;
    set
    {
      _classAttribute = null;
      if (value is not null && value.TryGetValue("class", out var classAttribute))
      {
        _classAttribute = classAttribute as string;
        value = value.Where(a => a.Key != "class").ToDictionary();
      }

      _additionalAttributes = value;
    }
  }

  [Parameter]
  public bool FullWidth { get; set; }

  [Parameter]
  public bool FullHeight { get; set; }

  /// <summary>
  /// The classes of the "class" attribute, plus dd-full-width and dd-full-height when set; null
  /// when there are none.
  /// </summary>
  protected string? AdditionalClasses => ClassBuilder.Create()
    .SetMany(_classAttribute)
    .SetIf("dd-full-width", FullWidth)
    .SetIf("dd-full-height", FullHeight)
    .ToString();

  /// <summary>
  /// The "style" attribute.
  /// </summary>
  protected string? AdditionalStyles =>
    _additionalAttributes is not null && _additionalAttributes.TryGetValue("style", out var style) ? style as string : null;
}
