/*
 * Menu item labelled "Unlink account". It runs UnlinkModel.Unlink with the app base URI, then
 * force-loads the address it returns and replaces the current history entry.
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
  public class UnlinkView : View<UnlinkModel>
  {
    [Inject]
    private IShowDialogs ShowDialogs { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<MenuItem>(0);
      // The EventCallback is bound to this component, so Blazor re-renders it after the returned
      // task completes.
      __builder.AddComponentParameter(1, "Click", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, (Func<Task>) (() => this.Model.Unlink(this.Nav.BaseUri, (Action<string>) (redirectUri =>
      {
        this.Nav.NavigateTo(redirectUri, true, true);
      }))))));
      __builder.AddAttribute(2, "ChildContent", (RenderFragment) (__builder2 =>
      {
        __builder2.AddContent(3, (object) this.Nls["Unlink account"]);
      }));
      __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
      // The model has no dialog service of its own; it gets the injected one here, before any
      // click.
      this.Model.ShowDialogs = this.ShowDialogs;
      base.OnInitialized();
    }
  }
}
