/*
 * Renders the account menu for AccountMenuScreen. Nothing appears while logged out; otherwise it
 * shows a popup menu whose tooltip names the account email. The menu holds a link that opens
 * AccountDetailsUri in a new tab, the unlink item, and the delete-all-data item, which appears
 * only when HasCloudData is set. Both child views receive their models from the screen.
 */
using Lordatec.CloudDrive.Agent.Service.Home;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;

#nullable disable
namespace Lordatec.CloudDrive.Agent.Service.Home
{
  public class AccountMenuScreenView : View<AccountMenuScreen>
  {
    [Inject]
    private IShowDialogs ShowDialogs { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      // Returning early leaves the render tree empty, so no menu is shown.
      if (!this.Model.IsLoggedIn)
        return;
      __builder.OpenComponent<PopupMenu>(0);
      __builder.AddComponentParameter(1, "Icon", "user");
      __builder.AddAttribute(2, "Tooltip", (RenderFragment) (__builder2 =>
      {
        __builder2.AddContent(3, (object) this.Nls["Account manager for {0}", this.Model.Email]);
      }));
      __builder.AddAttribute(4, "ChildContent", (RenderFragment) (__builder2 =>
      {
        __builder2.OpenElement(5, "a");
        __builder2.AddAttribute(6, "class", (object) "dd-menu-item");
        __builder2.AddAttribute(7, "href", (object) this.Model.AccountDetailsUri);
        __builder2.AddAttribute(8, "target", (object) "_blank");
        __builder2.AddContent(9, (object) this.Nls["View account details"]);
        __builder2.CloseElement();
        __builder2.AddMarkupContent(10, "\r\n\r\n      ");
        __builder2.OpenComponent<UnlinkView>(11);
        __builder2.AddComponentParameter(12, "Model", RuntimeHelpers.TypeCheck<UnlinkModel>(this.Model.UnlinkModel));
        __builder2.CloseComponent();
        if (this.Model.HasCloudData)
        {
          // Sequence numbers 13 and 14 stay fixed whether or not this block runs, which lets
          // Blazor's diff match items across renders.
          __builder2.OpenComponent<DeleteAllDataView>(13);
          __builder2.AddComponentParameter(14, "Model", RuntimeHelpers.TypeCheck<DeleteAllDataModel>(this.Model.DeleteAllDataModel));
          __builder2.CloseComponent();
        }
      }));
      __builder.CloseComponent();
    }
  }
}
