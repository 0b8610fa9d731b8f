/*
 * Builds the root UI of the agent service: a router over this assembly's routable components,
 * followed by a folder-browser host and a dialog host that renders the scoped DialogQueue. Unknown
 * routes are sent back to the application root. On initialization the component library is
 * configured with the JS runtime, the current culture and translated texts for its built-in
 * controls.
 */
using Lordatec.CloudDrive.Agent.Service.UI.FileBrowsing;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using System.Reflection;
using System.Globalization;
using Lordatec.Framework.Common.NativeLanguageSupport;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public class App : ComponentBase
{
  [Inject]
  private DialogQueue DialogQueue { get; set; } = null!;

  [Inject]
  private IJSRuntime JsRuntime { get; set; } = null!;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<Router>(0);
    builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(App).Assembly);
    // Matched routes render inside MainLayout unless the page declares its own layout, and
    // FocusOnNavigate then moves focus to the first h1 of the new page.
    builder.AddAttribute(2, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
    {
      found.OpenComponent<RouteView>(3);
      found.AddComponentParameter(4, nameof(RouteView.RouteData), routeData);
      found.AddComponentParameter(5, nameof(RouteView.DefaultLayout), typeof(MainLayout));
      found.CloseComponent();
      found.OpenComponent<FocusOnNavigate>(7);
      found.AddComponentParameter(8, nameof(FocusOnNavigate.RouteData), routeData);
      found.AddComponentParameter(9, nameof(FocusOnNavigate.Selector), "h1");
      found.CloseComponent();
    }));
    // An unmatched URL navigates to the empty relative address, which is the base URI. It does so
    // as a full page load that replaces the current history entry, so the unknown URL is not left
    // behind for the back button.
    builder.AddAttribute(10, nameof(Router.NotFound), (RenderFragment)(notFound =>
    {
      notFound.OpenComponent<Navigate>(11);
      notFound.AddComponentParameter(12, "To", "");
      notFound.AddComponentParameter(13, "ForceLoad", true);
      notFound.AddComponentParameter(14, "Replace", true);
      notFound.CloseComponent();
    }));
    builder.CloseComponent();

    // Both hosts are siblings of the Router rather than part of a page, so they stay rendered
    // across navigation.
    builder.OpenComponent<FolderBrowserHost>(16);
    builder.CloseComponent();

    builder.OpenComponent<DialogHost>(18);
    builder.AddComponentParameter(19, "Model", DialogQueue);
    builder.CloseComponent();
  }

  protected override async Task OnInitializedAsync()
  { await ComponentInitializer.Configure(JsRuntime, CultureInfo.CurrentCulture, GetComponentTranslations()); }

  /// <summary>
  /// Each text is looked up by its English key through Tr&lt;App&gt;.Nls. For example, the
  /// close-button tooltip uses the "Close" key.
  /// </summary>
  private static ComponentTranslations GetComponentTranslations()
  {
    return new()
           {
             Week = Tr<App>.Nls["Week"],
             Calendar = Tr<App>.Nls["Calendar"],
             Clear = Tr<App>.Nls["Clear"],
             Today = Tr<App>.Nls["Today"],
             Cancel = Tr<App>.Nls["Cancel"],
             CloseButtonTooltip = Tr<App>.Nls["Close"],
             OverflowButtonTooltip = Tr<App>.Nls["Show more"],
             BusyFallbackText = Tr<App>.Nls["Loading..."]
           };
  }
}
