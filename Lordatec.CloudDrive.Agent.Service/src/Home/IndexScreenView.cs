/*
 * Renders the outcome of IndexScreen. A setup error is shown through RenderView; otherwise a
 * "Welcome" title appears with a Navigate component that replaces the current history entry with
 * the chosen page.
 */
using Lordatec.CloudDrive.Agent.Service.Home;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor;

#nullable disable
namespace Lordatec.CloudDrive.Agent.Service.Home
{
  public class IndexScreenView : View<IndexScreen>
  {
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      if (this.Model.InitializationError != null)
      {
        __builder.OpenComponent<RenderView>(0);
        __builder.AddComponentParameter(1, "Model", RuntimeHelpers.TypeCheck<object>(this.Model.InitializationError));
        __builder.CloseComponent();
      }
      else
      {
        __builder.OpenComponent<UiTitle>(2);
        __builder.AddComponentParameter(3, "Value", RuntimeHelpers.TypeCheck<string>(this.Nls["Welcome"]));
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\r\n\r\n");
        __builder.OpenComponent<Navigate>(5);
        // Target is read only when no error is set, since IndexScreen leaves it unchanged on
        // error.
        __builder.AddComponentParameter(6, "To", RuntimeHelpers.TypeCheck<string>(IndexScreenView.GetRedirectPage(this.Model.Target)));
        __builder.AddComponentParameter(7, "Replace", true);
        __builder.CloseComponent();
      }
    }

    /// <summary>
    /// Maps the target to a relative route name; "setup" matches the redirect address
    /// DeletionConfirmedPage builds. Any value outside the three members throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static string GetRedirectPage(IndexScreen.RedirectTarget target)
    {
      string redirectPage;
      switch (target)
      {
        case IndexScreen.RedirectTarget.Dashboard:
          redirectPage = "dashboard";
          break;
        case IndexScreen.RedirectTarget.Setup:
          redirectPage = "setup";
          break;
        case IndexScreen.RedirectTarget.Restore:
          redirectPage = "restore";
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof (target), target, null);
      }
      return redirectPage;
    }
  }
}
