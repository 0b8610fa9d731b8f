/*
 * Side bar component whose only parameter, IsEnabled, defaults to true.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

public partial class SideBar : RazorComponent
{
   [Parameter] public bool IsEnabled { get; set; } = true;
}
