using Microsoft.AspNetCore.Components;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Central click handler to allow components to observe all click events in the component hierarchy.
/// </summary>
public sealed class ClickHandler
{
    /// <summary>
    /// Created on the first Add, and null until then.
    /// </summary>
    private List<ClickInterceptor>? _interceptors;

    /// <summary>
    /// Adds a click interceptor (observer).
    /// </summary>
    /// <param name="interceptor">The interceptor to add.</param>
    /// <remarks>
    /// Must call await on the provided delegate to invoke the next interceptor in the chain.
    /// </remarks>
    public void Add(ClickInterceptor interceptor)
    {
        (_interceptors ??= []).Add(interceptor);
    }

    /// <summary>
    /// Removes a click interceptor (observer).
    /// </summary>
    /// <param name="interceptor">The interceptor to remove.</param>
    public void Remove(ClickInterceptor interceptor)
    {
        _interceptors?.Remove(interceptor);
    }

    internal Task InvokeAsync(EventCallback callback)
    {
        // With no interceptors the callback runs directly. Otherwise each interceptor gets a
        // continuation to the next one. An interceptor that never calls it stops both the chain
        // and the click callback.
        return _interceptors is not { Count: > 0 }
            ? callback.InvokeAsync(true)
            : InterceptNext(_interceptors.GetEnumerator(), () => callback.InvokeAsync(true));
    }

    /// <summary>
    /// Adding or removing interceptors while a chain runs makes the next MoveNext throw, because
    /// List enumerators check the list version.
    /// </summary>
    private static Task InterceptNext(List<ClickInterceptor>.Enumerator enumerator, Func<Task> handler)
    {
        return enumerator.MoveNext()
            ? enumerator.Current.Invoke(() => InterceptNext(enumerator, handler))
            : handler();
    }
}
