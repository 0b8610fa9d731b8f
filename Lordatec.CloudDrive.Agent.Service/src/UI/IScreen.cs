namespace Lordatec.CloudDrive.Agent.Service.UI;

/// <summary>
/// A screen model, resolved per view in its own scope by <see cref="ScreenLocator"/>.
/// </summary>
public interface IScreen
{
    Task InitializeAsync(IReadOnlyDictionary<string, object>? additionalParameters = null);

    Task StartAsync();
}
