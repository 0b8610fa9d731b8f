/*
 * Renders nothing. After every render it navigates to To with the ForceLoad and Replace flags, so
 * placing it in markup redirects the user.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public class Navigate : ComponentBase
{
   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
   }

   [Parameter]
   public required string To { get; set; }

   [Parameter]
   public bool ForceLoad { get; set; }

   [Parameter]
   public bool Replace { get; set; }

   [Inject]
   private NavigationManager NavigationManager { get; set; }

   protected override void OnAfterRender(bool firstRender)
   {
      NavigationManager.NavigateTo(To, ForceLoad, Replace);
   }
}
