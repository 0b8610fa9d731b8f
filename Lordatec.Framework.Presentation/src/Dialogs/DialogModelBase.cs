namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Base class for dialog models.
  /// </summary>
  public abstract class DialogModelBase<TResult> : DataModel, IDialogModel<TResult>
  {
    /// <inheritdoc />
    public int ShadowOffset { get; set; }

    /// <inheritdoc />
    public virtual bool HideCloseButton => false;

    /// <inheritdoc />
    public virtual bool IsDraggable => true;

    /// <summary>
    /// Dialog styling and layout.
    /// </summary>
    public CustomDialogSize DialogSize { get; init; }

    /// <inheritdoc />
    public Action<TResult>? Close { get; set; }

    /// <inheritdoc />
    public string StyleName { get; set; } = string.Empty;

    /// <inheritdoc />
    public double ScaleFactor { get; set; } = 1;

    /// <inheritdoc />
    public string Title { get; set; } = string.Empty;
  }
}
