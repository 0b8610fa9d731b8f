/*
 * Partial code-behind for a view over HintDialogModel that adds only whether it is shown modally,
 * defaulting to true.
 */
using Lordatec.Framework.Presentation.Dialogs;
using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

public partial class HintDialog : View<HintDialogModel>
{

   #region Properties

   [Parameter]
   public bool IsModal { get; set; } = true;

   #endregion

}
