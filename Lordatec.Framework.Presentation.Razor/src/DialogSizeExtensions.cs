/*
 * Maps each CustomDialogSize member to its DialogSize. FitContent maps to Fit. Any value outside
 * the three named members throws ArgumentOutOfRangeException.
 */
using Lordatec.Framework.Presentation.Dialogs;

namespace Lordatec.Framework.Presentation.Razor;

public static class DialogSizeExtensions
{
  public static DialogSize ToDialogSize(this CustomDialogSize size)
  {
    return size switch
    {
      CustomDialogSize.Standard => DialogSize.Standard,
      CustomDialogSize.Large => DialogSize.Large,
      CustomDialogSize.FitContent => DialogSize.Fit,
      _ => throw new ArgumentOutOfRangeException(nameof(size), size, null),
    };
  }
}
