/*
 * Serializes asynchronous sections in the order EnterAsync is called: each call chains behind the
 * previous caller's task, and disposing the returned handle completes its own task to release the
 * next waiter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lordatec.Framework.Common
{
    public sealed class AsyncLock
	{
		private Task _lastSection;

		public AsyncLock()
		{
			var firstSection = new TaskCompletionSource<Unit>();
			firstSection.SetResult(Unit.Default);

			_lastSection = firstSection.Task;
		}

		public Task<IDisposable> EnterAsync()
		{
			var @lock = new TaskCompletionSource<Unit>();

			// The exchange returns the predecessor's task, so racing callers form a strict chain.
			var currentSection = Interlocked.Exchange(ref this._lastSection, @lock.Task);
			if (currentSection.IsCompleted)
			{
				return Task.FromResult(CreateReleaseDisposable(@lock));
			}

			return currentSection.ContinueWith(
				(_, continuationState) => CreateReleaseDisposable((TaskCompletionSource<Unit>)continuationState!),
				@lock,
				TaskContinuationOptions.ExecuteSynchronously);
		}

		private static IDisposable CreateReleaseDisposable(TaskCompletionSource<Unit> continuationState)
			=> AnonymousDisposable.For(state => state.SetResult(Unit.Default), continuationState);
	}
}
