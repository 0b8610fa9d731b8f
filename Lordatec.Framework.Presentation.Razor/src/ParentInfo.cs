using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Cascaded by every <see cref="RazorComponent"/> to its child content, naming the component that
/// holds it.
/// </summary>
public sealed class ParentInfo
{
  public ParentInfo(IComponent parent)
  {
    Parent = parent;
  }

  public IComponent Parent { get; }
}
