/*
 * Immutable pair of doubles compared component by component with double.Equals, so NaN matches
 * NaN; ToString uses the invariant culture, giving (1.5, -2) for x 1.5 and y -2.
 */
namespace Lordatec.Framework;

/// <summary>
///     Immutable two-dimensional vector (a point or an extent)
/// </summary>
public readonly struct Vector2D : IEquatable<Vector2D>
{
    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }
    public double Y { get; }

    public bool Equals(Vector2D other) => X.Equals(other.X) && Y.Equals(other.Y);

    public override bool Equals(object? obj) => obj is Vector2D other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(X, Y);

    public override string ToString() => FormattableString.Invariant($"({X}, {Y})");
}
