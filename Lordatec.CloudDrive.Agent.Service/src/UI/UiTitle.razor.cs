using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.UI;

/// <summary>
///    Die Anzeige eines Titel durch eine Partial View
/// </summary>
public class UiTitle: ComponentBase
{
   /// <summary>
   /// Implemented by the component that displays the title, and received as a cascading value.
   /// </summary>
   public interface IDisplay
   {
      void SetTitle(string? title);
   }

   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
   }

   /// <summary>
   ///    Der anzuzeigende Titel
   /// </summary>
   [Parameter]
   [EditorRequired]
   public string Value { get; set; } = default!;

   [CascadingParameter]
   public IDisplay TitleHost { get; set; } = default!;

   /// <summary>
   /// Pushes the title on every parameter update. This needs an IDisplay cascaded from an ancestor,
   /// because TitleHost is used without a null check.
   /// </summary>
   protected override void OnParametersSet() => TitleHost.SetTitle(Value);
}
