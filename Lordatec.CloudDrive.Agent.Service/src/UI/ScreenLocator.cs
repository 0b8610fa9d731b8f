/*
 * Builds screens from their own service scope, initializes them with the given parameters,
 * registers scope, screen and view with the shared screen repository and then binds the view to
 * the screen. Releasing a screen is passed on to the repository.
 */
using Lordatec.CloudDrive.Agent.Common.Logging;
using Lordatec.Framework;
using Lordatec.Framework.Presentation;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public sealed class ScreenLocator
{
    private readonly ScreenRepository _activeScreens;

    private readonly ILogger _logger;

    private readonly IServiceScopeFactory _serviceScopeFactory;

    public ScreenLocator(
        IServiceScopeFactory serviceScopeFactory,
        ScreenRepository activeScreens,
        ILogger<ScreenLocator> logger)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _activeScreens = activeScreens;
        _logger = logger;
    }

    public async Task AttachScreenTo<TScreen>(IScreenView<TScreen> view,
        IReadOnlyDictionary<string, object>? additionalParameters) where TScreen : IScreen
    {
        // On success the scope stays open because the repository receives it with the screen; it
        // is disposed here only when attaching fails.
        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            var screen = scope.ServiceProvider.GetService<TScreen>();
            Check.State(screen != null, "could not create screen");

            // Initialization runs before registration, so a screen whose initialization throws is
            // never registered.
            await screen.InitializeAsync(additionalParameters);

            _activeScreens.RegisterScreen(scope, screen, view, _logger);

            view.AttachModel(screen);
        }
        catch (Exception e)
        {
            // The scope is disposed and the failure logged, and the rethrow then passes the
            // original exception to the caller.
            scope.Dispose();
            _logger.Error($"Failed to attach screen of type '{typeof(TScreen).FullName}'", e);
            throw;
        }
    }

    public void ReleaseScreen<TScreen>(TScreen screen) where TScreen : IScreen
    {
        _activeScreens.ReleaseScreen(screen, _logger);
    }
}
