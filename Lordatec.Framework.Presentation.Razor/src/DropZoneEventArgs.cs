/*
 * Immutable event data holding a nullable item and the X and Y coordinates given at construction.
 */
namespace Lordatec.Framework.Presentation.Razor;

public sealed class DropZoneEventArgs
{
  public DropZoneEventArgs(object? item, double x, double y)
  {
    Item = item;
    X = x;
    Y = y;
  }

  public object? Item { get; }
  public double X { get; }
  public double Y { get; }
}
