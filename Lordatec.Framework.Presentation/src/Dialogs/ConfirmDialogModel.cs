namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Model for a confirm dialog.
  /// </summary>
  public class ConfirmDialogModel : OkDialogModelBase<bool>
  {
    private bool _isOptionChecked;

    /// <summary>
    /// Value that indicates if confirmation is changed.
    /// </summary>
    public bool IsOptionChecked
    {
      get => _isOptionChecked;
      set
      {
        _isOptionChecked = value;
        // Raised on every assignment, even when the value is unchanged.
        NotifyChanges();
      }
    }

    /// <summary>
    /// Forces a checkbox to be check first.
    /// </summary>
    public required bool UseCheckOption { get; init; }

    /// <summary>
    /// Confirm step is completed.
    /// </summary>
    public bool CanConfirm => !UseCheckOption || _isOptionChecked;

    /// <summary>
    /// Confirm button shall be primary.
    /// </summary>
    public bool ConfirmIsPrimary => !UseCheckOption || (UseCheckOption && _isOptionChecked);

    /// <summary>
    /// Creates a new instance of <see cref="ConfirmDialogModel"/>.
    /// </summary>
    public ConfirmDialogModel()
    {
      // A default only; an object initializer that sets Severity overrides it.
      Severity = DialogSeverity.Warning;
      // Started after the defaults are set, so they are not counted as changes.
      StartChangeTracking();
    }

    /// <summary>
    /// Title for recommendation section.
    /// </summary>
    public string RecommendationTitle => Nls["Recommendation"];

    /// <summary>
    /// Describes secondary consequences.
    /// </summary>
    public string? SecondaryDescription { get; set; }

    /// <summary>
    /// Checkbox's description text.
    /// </summary>
    public string? OptionLabel { get; set; }

    /// <summary>
    /// Button caption.
    /// </summary>
    public required string CancelCaption { get; set; }

    /// <summary>
    /// Button caption.
    /// </summary>
    public required string ConfirmCaption { get; set; }

    /// <summary>
    /// Text shown while progress is going.
    /// </summary>
    public required string BusyDescription { get; set; }
  }
}
