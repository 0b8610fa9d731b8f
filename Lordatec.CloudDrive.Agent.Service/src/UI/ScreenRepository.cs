/*
 * Keeps the screens currently shown, each with the DI scope it was created in and the view that
 * renders it. A screen is added by RegisterScreen and later passed to ReleaseScreen, which removes
 * it and disposes its scope. InvokeForEach runs a per-screen delegate through each screen's view.
 * Every access to the set locks on the set itself.
 */
using Lordatec.Framework;
using Lordatec.Framework.Common.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public sealed class ScreenRepository
{
  /// <summary>
  /// The entry is matched by reference and by generic type, so TScreen must be the same type
  /// argument used at registration; releasing a screen typed as a base or interface finds no entry.
  /// Two registrations of the same instance make SingleOrDefault throw.
  /// </summary>
  public void ReleaseScreen<TScreen>(TScreen screen, ILogger logger)
    where TScreen : IScreen
  {
    logger.DebugFormat("Releasing screen '{0}'", screen);

    lock (_activeScreens)
    {
      var activeScreen = _activeScreens.OfType<ActiveScreen<TScreen>>()
                                       .SingleOrDefault(a => ReferenceEquals(a.Screen, screen));
      Check.State(activeScreen != null,
                  $"Could not find entry for screen '{screen}' to release");

      _activeScreens.Remove(activeScreen);
      // Disposing the entry disposes only the screen's scope, which also disposes the scoped
      // services resolved from it.
      activeScreen.Dispose();
    }
  }

  public void RegisterScreen<TScreen>(IServiceScope scope, TScreen screen,
                                      IScreenView<TScreen> view, ILogger logger)
    where TScreen : IScreen
  {
    logger.DebugFormat("Registering screen '{0}'", screen);

    lock (_activeScreens)
    { _activeScreens.Add(new ActiveScreen<TScreen>(scope, screen, view)); }
  }

  public Task InvokeForEach(Func<IScreen, Func<Task>> select)
  { return InvokeForEach(select, (activeScreen, func) => activeScreen.InvokeAsync(func)); }

  public Task InvokeForEach(Func<IScreen, Action> select)
  { return InvokeForEach(select, (activeScreen, action) => activeScreen.InvokeAsync(action)); }

  /// <summary>
  /// Under the lock, select picks a delegate for each screen, or null to skip it. The matches are
  /// copied to a list so the delegates run after the lock is released. With no matches,
  /// Task.WhenAll returns an already completed task.
  /// </summary>
  private Task InvokeForEach<TDelegate>(Func<IScreen, TDelegate> select,
                                        Func<IActiveScreen, TDelegate, Task> invokeFunc)
    where TDelegate : Delegate
  {
    List<(IActiveScreen ActiveScreen, TDelegate Function)> filterResult;

    lock (_activeScreens)
    {
      filterResult = _activeScreens.Select(activeScreen => (activeScreen, select(activeScreen.Screen)))
                                   .Where(filterResult => filterResult.Item2 != null!)
                                   .Select(x => (x.activeScreen, x.Item2))
                                   .ToList();
    }

    return Task.WhenAll(filterResult.Select(x => invokeFunc(x.ActiveScreen, x.Item2)));
  }

  #region class members

  /// <summary>
  /// Hash set of active screens
  /// </summary>
  private readonly HashSet<IActiveScreen> _activeScreens = new();

  #endregion

  /// <summary>
  /// Class to store required information about a given screen
  /// </summary>
  private sealed class ActiveScreen<TScreen> : IActiveScreen where TScreen : IScreen
  {
    private readonly IScreenView<TScreen> _view;

    public ActiveScreen(IServiceScope scope, TScreen screen, IScreenView<TScreen> view)
    {
      _view  = view;
      Scope  = scope;
      Screen = screen;
    }

    #region IActiveScreen

    private IServiceScope Scope { get; }

    IScreen IActiveScreen.Screen { get => Screen; }

    public TScreen Screen { get; }

    public Task InvokeAsync(Func<Task> toInvoke)
    { return _view.InvokeAsync(toInvoke); }

    public Task InvokeAsync(Action toInvoke)
    { return _view.InvokeAsync(toInvoke); }

    public void Dispose()
    { Scope.Dispose(); }

    #endregion
  }

  private interface IActiveScreen : IDisposable
  {
    IScreen Screen { get; }

    Task InvokeAsync(Func<Task> toInvoke);

    Task InvokeAsync(Action toInvoke);
  }
}
