/*
 * Wraps a callback as an IDisposable; For builds the state-carrying variant and None does nothing.
 */
using System;
using System.Threading;

namespace Lordatec.Framework.Common
{
    public sealed class AnonymousDisposable : IDisposable
    {
        private Action? _dispose;

        public AnonymousDisposable(Action dispose)
        {
            Check.ArgumentNotNull(dispose, nameof(dispose));
            _dispose = dispose;
        }

        void IDisposable.Dispose()
        {
            // Atomically nulling the field lets only the first Dispose, even among racing threads,
            // run the callback.
            Interlocked.Exchange(ref this._dispose, null)?.Invoke();
        }
        
        public static AnonymousDisposable<TState> For<TState>(Action<TState> disposeAction, TState state) => new AnonymousDisposable<TState>(disposeAction, state);
        public static readonly IDisposable None = new AnonymousDisposable(() => { });
    }
}
