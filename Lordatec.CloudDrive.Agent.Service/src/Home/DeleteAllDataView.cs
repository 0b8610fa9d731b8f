/*
 * Menu item that starts cloud data deletion through DeleteAllDataModel. When the model calls back,
 * it force-loads the URI handed over and replaces the current history entry.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;
using System.Threading.Tasks;

#nullable disable
namespace Lordatec.CloudDrive.Agent.Service.Home
{
  public class DeleteAllDataView : View<DeleteAllDataModel>
  {
    [Inject]
    private IShowDialogs ShowDialogs { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<MenuItem>(0);
      // The return address is the app base plus "deletion-confirmed", the route
      // DeletionConfirmedPage serves.
      __builder.AddComponentParameter(1, "Click", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, (Func<Task>) (() => this.Model.DeleteAllData(this.Nav.BaseUri + "deletion-confirmed", (Action<string>) (redirectUri =>
      {
        this.Nav.NavigateTo(redirectUri, true, true);
      }))))));
      __builder.AddAttribute(2, "ChildContent", (RenderFragment) (__builder2 =>
      {
        __builder2.AddContent(3, (object) this.Nls["Delete all data in the cloud"]);
      }));
      __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
      // The model shows its dialogs through the injected service, so it is handed over here,
      // before any click can reach the model.
      this.Model.ShowDialogs = this.ShowDialogs;
      base.OnInitialized();
    }
  }
}
