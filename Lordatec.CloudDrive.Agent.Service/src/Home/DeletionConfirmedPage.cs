/*
 * Page at "/deletion-confirmed". It reads the state and deletion_uid query values and hosts
 * DeletionConfirmedScreen with them, together with the full current URL and the setup page as
 * redirect target.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Razor;

#nullable disable
namespace Lordatec.CloudDrive.Agent.Service.Home
{
  [Layout(typeof (MainLayout))]
  [Route("/deletion-confirmed")]
  public class DeletionConfirmedPage : View
  {
    [SupplyParameterFromQuery(Name = "state")]
    public string State { get; set; }

    [SupplyParameterFromQuery(Name = "deletion_uid")]
    public System.Guid? DeletionUid { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<ScreenHost<DeletionConfirmedScreen>>(0);
      // The full URL brings the whole query string to the screen, which passes it on in its
      // deletion request.
      __builder.AddComponentParameter(1, "FullUrl", this.Nav.Uri);
      __builder.AddComponentParameter(2, "State", this.State);
      __builder.AddComponentParameter(3, "RedirectUri", this.Nav.BaseUri + "setup");
      __builder.AddComponentParameter(4, "DeletionUid", this.DeletionUid);
      __builder.CloseComponent();
    }
  }
}
