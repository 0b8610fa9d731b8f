/*
 * Root route "/", which hosts IndexScreen; that screen decides whether the user lands on the
 * dashboard, setup or restore.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lordatec.CloudDrive.Agent.Service.UI;

#nullable disable
namespace Lordatec.CloudDrive.Agent.Service.Home
{
  [Route("/")]
  public class IndexPage : ComponentBase
  {
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<ScreenHost<IndexScreen>>(0);
      __builder.CloseComponent();
    }
  }
}
