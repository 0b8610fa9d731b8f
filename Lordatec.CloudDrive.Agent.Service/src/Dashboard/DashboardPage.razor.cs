/*
 * Serves the /dashboard route inside MainLayout, rendering only a ScreenHost that wraps
 * DashboardScreen.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Razor;


namespace Lordatec.CloudDrive.Agent.Service.Dashboard;


[Layout(typeof(MainLayout))]
[Route("/dashboard")]
public class DashboardPage : View {
    #region Methods

    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        // Sequence number 0 is the tree's only frame; each OpenComponent must be closed by
        // CloseComponent before rendering finishes.
        __builder.OpenComponent<ScreenHost<DashboardScreen>>(0);
        __builder.CloseComponent();
    }

    #endregion
}
