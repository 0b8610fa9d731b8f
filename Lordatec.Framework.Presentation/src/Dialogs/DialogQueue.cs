namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Facility to hold an application's dialog stack.
  /// </summary>
  public sealed class DialogQueue : DataModel, IShowDialogs
  {
    private readonly Queue<object> _queue = new();

    /// <summary>
    /// Current dialog model to be shown.
    /// </summary>
    public object? CurrentDialog => _queue.Count > 0 ? _queue.Peek() : null;

    /// <summary>
    /// Dialogs are shown one at a time in request order; the task completes only once the dialog is
    /// closed.
    /// </summary>
    Task<TResult> IShowDialogs.Show<TResult>(IDialogModel<TResult> dialogModel)
    {
      var tcs = new TaskCompletionSource<TResult>();

      _queue.Enqueue(dialogModel);

      // Only the dialog at the head of the queue may close; Close is cleared so it cannot complete
      // the task a second time.
      dialogModel.Close = result =>
      {
        Check.State(_queue.Peek() == dialogModel, "The dialog being closed is not the current dialog.");

        _queue.Dequeue();
        dialogModel.Close = null;
        tcs.SetResult(result);
        // Raised after the dequeue, so listeners already see the next dialog as CurrentDialog.
        NotifyChanges();
      };

      NotifyChanges();

      return tcs.Task;
    }
  }
}
