namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Base class for defining a dialog's outcome.
  /// </summary>
  public class DialogResultBase
  {
  }
}
