namespace Lordatec.Framework.Presentation
{
  /// <summary>
  /// View callback passing approach via <see cref="DataModel"/>.
  /// </summary>
  public sealed class ViewAction : ViewAction.IRegisterReceiver
  {
    /// <summary>
    /// Implementation interface.
    /// </summary>
    public interface IRegisterReceiver
    {
      /// <summary>
      /// Used internally, don't call this method. 
      /// </summary>
      /// <returns>Number of pending invocations.</returns>
      int SetReceiver(Func<Task> callback);

      /// <summary>
      /// Used internally, don't call this method. 
      /// </summary>
      void RemoveReceiver();

      /// <summary>
      /// Used internally, don't call this method. 
      /// </summary>
      void SetReceiverAndInvokeOnce(Func<Task> callback);
    }

    /// <summary>
    /// Invocations counted while no view callback is registered.
    /// </summary>
    private int _invocations;

    private Func<Task>? _callback;

    /// <summary>
    /// Invokes the receiver asynchronously.
    /// </summary>
    public void Invoke()
    {
      if (_callback is null)
      {
        // View is not created yet. Store invocation.
        _invocations++;
      }
      else
      {
        // Fire and forget; the call returns before the callback runs.
        SafeInvokeReceiverAsync().IgnoreResult();
      }
    }

    int IRegisterReceiver.SetReceiver(Func<Task> callback)
    {
      Check.ArgumentNotNull(callback, nameof(callback));

      _callback = callback;

      // Pending invocations are returned and reset, so the caller decides how often to replay
      // them.
      var invocations = _invocations;
      _invocations = 0;
      return invocations;
    }

    void IRegisterReceiver.RemoveReceiver()
    {
      _callback = null;
    }

    /// <summary>
    /// Any number of pending invocations is collapsed into one callback.
    /// </summary>
    void IRegisterReceiver.SetReceiverAndInvokeOnce(Func<Task> callback)
    {
      // Execute collected invocations.
      if (((IRegisterReceiver)this).SetReceiver(callback) > 0) SafeInvokeReceiverAsync().IgnoreResult();
    }

    private async Task SafeInvokeReceiverAsync()
    {
      // This enables the screen to render before notifying the receiver.
      await Task.Yield();

      // The receiver may have been removed during the yield, so the invocation is counted again
      // instead of being lost.
      if (_callback is null)
      {
        // View callback is not set after rendering. Store invocation.
        _invocations++;
        return;
      }

      await _callback();
    }
  }
}
