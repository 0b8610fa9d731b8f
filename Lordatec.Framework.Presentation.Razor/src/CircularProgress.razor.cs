/*
 * Holds the parameters of a progress circle, which is indeterminate by default.
 */
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

public partial class CircularProgress : RazorComponent
{
   [Parameter] 
   public double Progress { get; set; }

   [Parameter] 
   public bool IsIndeterminate { get; set; } = true;
}
