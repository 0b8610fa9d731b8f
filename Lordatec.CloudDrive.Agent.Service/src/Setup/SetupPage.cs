/*
 * Serves /setup inside MainLayout by hosting the setup screen. It passes two absolute addresses
 * built from the app's base URI.
 */
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

// ReSharper disable once RedundantExtendsListEntry
[Route("/setup")]
[Layout(typeof(MainLayout))]
public class SetupPage : View
{
   [Inject]
   private NavigationManager Nav { get; set; } = default!;

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<ScreenHost<SetupScreen>>(0);
      // BaseUri ends with a slash, so "sso-complete" appends directly after it.
      builder.AddComponentParameter(1, "SsoCompleteUri", Nav.BaseUri + "sso-complete");
      builder.AddComponentParameter(2, "IndexUri", Nav.BaseUri);
      builder.CloseComponent();
   }
}
