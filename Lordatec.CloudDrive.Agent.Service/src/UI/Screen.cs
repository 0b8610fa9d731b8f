/*
 * Base class for screen models that holds a sender for requests and an optional parameter
 * dictionary given at initialization. InitializeAsync stores the parameters before calling
 * OnInitialize, so subclasses can read them there, and StartAsync then runs the optional OnStart
 * hook.
 */
using System.Runtime.CompilerServices;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework.Presentation;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public abstract class Screen : DataModel, IScreen
{
    protected Screen(ISendRequest sender)
    {
        Sender = sender;
    }

    protected ISender Sender { get; }

    protected IReadOnlyDictionary<string, object>? AdditionalParameters { get; private set; }

    protected T? GetOptionalParameter<T>(string name)
    {
        if (!(AdditionalParameters?.TryGetValue(name, out var value) ?? false))
        {
            return default;
        }

        // Convert.ChangeType converts the stored object to T, e.g. a stored string "5" read as int
        // gives 5; a value that cannot be converted throws.
        return (T?)Convert.ChangeType(value, typeof(T));
    }

    protected T GetParameter<T>(string name)
    {
        // Only a null result throws, so for a value type a missing name gives default (e.g. 0 for
        // int) instead of an exception.
        return GetOptionalParameter<T>(name) ?? throw new InvalidOperationException($"Missing screen parameter '{name}'");
    }

    public Task InitializeAsync(IReadOnlyDictionary<string, object>? additionalParameters = null)
    {
        AdditionalParameters = additionalParameters;
        return OnInitialize();
    }

    public Task StartAsync()
    {
        return OnStart();
    }

    protected virtual Task OnStart()
    {
        return Task.CompletedTask;
    }

    protected abstract Task OnInitialize();
}
