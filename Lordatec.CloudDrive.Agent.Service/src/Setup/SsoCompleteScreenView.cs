/*
 * Blazor view for the SSO completion screen. Before base initialization it gives its model the
 * injected dialog service and a navigation callback that falls back to "setup" when the target is
 * null.
 */
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;

using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public partial class SsoCompleteScreenView : View<SsoCompleteScreen>
{
    protected override void OnInitialized()
    {
        Model.ShowDialogs = ShowDialogs;
        Model.NavigateTo = (navUrl) => Nav.NavigateTo(navUrl ?? "setup");

        base.OnInitialized();
    }


    [Inject]
    IShowDialogs ShowDialogs { get; set; } = default!;

    [Inject]
    NavigationManager Nav { get; set; } = default!;
}
