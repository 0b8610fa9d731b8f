/*
 * Eight compass directions, clockwise from North: four sides and four corners.
 */
namespace Lordatec.Framework.Presentation.Razor;

public enum ResizeDirection
{
  North,
  NorthEast,
  East,
  SouthEast,
  South,
  SouthWest,
  West,
  NorthWest
}
