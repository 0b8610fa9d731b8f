namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Observes a click before it reaches the target: it calls next to let the click go on, or leaves
/// it out to stop the click.
/// </summary>
public delegate Task ClickInterceptor(Func<Task> next);

/// <summary>
/// A component whose clicks run through a <see cref="Razor.ClickHandler"/>.
/// </summary>
public interface IClickTarget
{
  ClickHandler ClickHandler { get; }
}
