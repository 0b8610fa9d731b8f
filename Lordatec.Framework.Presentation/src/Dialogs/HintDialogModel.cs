namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// A hint dialog with a single button.
  /// </summary>
  public class HintDialogModel : OkDialogModelBase
  {
    /// <summary>
    /// Creates a new instance of a hint dialog with a single button.
    /// </summary>
    public HintDialogModel()
    {
      // A default; an object initializer can set another severity.
      Severity = DialogSeverity.Information;
    }

    /// <summary>
    /// Caption for Button.
    /// </summary>
    public required string ButtonCaption { get; set; }
  }
}
