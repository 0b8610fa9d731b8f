namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Dialog with a single button that closes with no result value.
  /// </summary>
  public class CustomDialogModel : OkDialogModelBase
  {
    /// <summary>
    /// Caption for button with <see cref="AnswerOption.Yes"/>.
    /// "OK" will be used if not set.
    /// </summary>
    public string? ButtonCaption { get; set; }
  }

  /// <summary>
  /// Subclasses decide which result the button returns.
  /// </summary>
  public abstract class CustomDialogModel<TResult> : DialogModelBase<TResult>
  {
    /// <inheritdoc />
    public string? Recommendation { get; init; }

    /// <summary>
    /// Caption for button which will return the result.
    /// "OK" will be used if not set.
    /// </summary>
    public string? ButtonCaption { get; set; }
  }
}
