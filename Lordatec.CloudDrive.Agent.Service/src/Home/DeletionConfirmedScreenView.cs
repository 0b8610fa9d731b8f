/*
 * Shows a title and a full-height busy indicator while DeletionConfirmedScreen deletes data, and
 * gives the screen its dialog service and UI restart callback.
 */
using System;
using Lordatec.CloudDrive.Agent.Service.Home;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;

#nullable disable
namespace Lordatec.CloudDrive.Agent.Service.Home
{
  public class DeletionConfirmedScreenView : View<DeletionConfirmedScreen>
  {
    [Inject]
    private NavigationManager Nav { get; set; }

    [Inject]
    private IShowDialogs ShowDialogs { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<UiTitle>(0);
      __builder.AddComponentParameter(1, "Value", RuntimeHelpers.TypeCheck<string>(this.Nls["Deleting data"]));
      __builder.CloseComponent();
      __builder.AddMarkupContent(2, "\r\n\r\n");
      __builder.OpenComponent<BusyIndicator>(3);
      // Bound to IsDeleting, so the indicator closes on the first render after the screen clears
      // the flag.
      __builder.AddComponentParameter(4, "IsOpen", RuntimeHelpers.TypeCheck<bool>(this.Model.IsDeleting));
      __builder.AddComponentParameter(5, "Description", RuntimeHelpers.TypeCheck<string>(this.Nls["Deleting data..."]));
      __builder.AddComponentParameter(6, "FullHeight", true);
      __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
      this.Model.ShowDialogs = this.ShowDialogs;
      // An empty URI resolves to the app base, where IndexPage serves "/". Force load with replace
      // reloads the app and drops this page from history, so IndexScreen picks the next page
      // afresh.
      this.Model.RestartUi = (Action) (() => this.Nav.NavigateTo("", true, true));
      base.OnInitialized();
    }
  }
}
