namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Base class for error, warning and hint dialogs which are simply closed using the OK button.
  /// </summary>
  public abstract class OkDialogModelBase : OkDialogModelBase<Unit>
  {
    /// <summary>
    /// Closes the dialog.
    /// </summary>
    public void Close()
    {
      // Close is only set while the dialog is the active one in a queue.
      Check.State(base.Close != null, "Cannot close dialog that is not active");

      // Calls the inherited Close delegate with Unit.Default, which completes the task that showed
      // the dialog.
      base.Close(Unit.Default);
    }
  }

  /// <summary>
  /// Base class for error, warning and hint dialogs.
  /// </summary>
  public abstract class OkDialogModelBase<TResult> : DialogModelBase<TResult>
  {
    /// <summary>
    /// Describes why the full message to the customer might not be very helpful.
    /// </summary>
    public string? CommonDescription { get; init; }

    /// <summary>
    /// The main message to the customer.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Text which recommends next steps that can be done.
    /// </summary>
    public string? Recommendation { get; init; }

    /// <summary>
    /// Technical details for advance users and administrators.
    /// </summary>
    public string? TechnicalDetails { get; init; }

    /// <summary>
    /// Distinguish severity of dialogs to match its visual presentation.
    /// </summary>
    public DialogSeverity Severity { get; init; }

    /// <summary>
    /// A name to distinguish the severity through a specific coloring.
    /// </summary>
    public string SeverityIcon => Severity switch
    {
      DialogSeverity.Information => "info",
      DialogSeverity.Warning => "warning",
      DialogSeverity.Error => "error",
      _ => "warning"
    };
  }
}
