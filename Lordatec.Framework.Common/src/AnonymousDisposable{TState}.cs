/*
 * Same run-once disposable as the non-generic one, but it hands the stored state to the callback.
 */
using System;
using System.Threading;

namespace Lordatec.Framework.Common
{
    public sealed class AnonymousDisposable<TState> : IDisposable
    {
        private readonly TState _state;
        private Action<TState>? _dispose;

        public AnonymousDisposable(Action<TState> dispose, TState state)
        {
            Check.ArgumentNotNull(dispose, nameof(dispose));
            _dispose = dispose;
            _state = state;
        }

        void IDisposable.Dispose()
        {
            // Only the first caller receives the delegate; _state is kept after disposal.
            Interlocked.Exchange(ref this._dispose, null)?.Invoke(_state);
        }
    }
}
