/*
 * Blazor view for the setup screen. On initialization it first gives its model the injected dialog
 * service, then runs the model's setup with a callback that navigates with forced reload and turns
 * a null target into an empty string.
 */
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;

using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.Setup
{
    public partial class SetupScreenView : View<SetupScreen>
    {
        [Inject]
        IShowDialogs ShowDialogs { get; set; } = default!;
        
        [Inject]
        NavigationManager Nav { get; set; } = default!;


        protected override async Task OnInitializedAsync()
        {
            Model.ShowDialogs = ShowDialogs;

            await Model.InitializeSetup((navUri) => Nav.NavigateTo(navUri ?? string.Empty, true));
        }
    }
}
