/*
 * Immutable rectangle made of a Position and a Size, both Vector2D. Its edges and center are
 * derived from these, transformations return new instances, and equality is exact unless a
 * tolerance-based comparer is used.
 */
using System;
using System.Collections.Generic;
using Lordatec.Framework;
using Lordatec.Framework.Attributes;

namespace Lordatec.Framework;

/// <summary>
///     Immutable origin and size of a rectangle
/// </summary>
public readonly struct Rectangle2D : IEquatable<Rectangle2D>
{
    public static Rectangle2D Empty = new Rectangle2D(0, 0, 0, 0);

    public Rectangle2D(Vector2D position, Vector2D size)
    {
        Position = position;
        Size = size;
    }

    public Rectangle2D(double x, double y, double width, double height)
    {
        Position = new Vector2D(x, y);
        Size = new Vector2D(width, height);
    }

    /// <summary>
    ///     Position of the rectangle
    /// </summary>
    [DoNotSerialize]
    public Vector2D Position { get; }

    /// <summary>
    ///     Size of the rectangle
    /// </summary>
    [DoNotSerialize]
    public Vector2D Size { get; }

    public double X => Position.X;
    public double Y => Position.Y;
    public double Width => Size.X;
    public double Height => Size.Y;

    [DoNotSerialize]
    public double Right => X + Width;

    [DoNotSerialize]
    public double Bottom => Y + Height;

    [DoNotSerialize]
    public Vector2D Center => new Vector2D(X + Width / 2, Y + Height / 2);

    public Rectangle2D Translate(double x, double y)
    {
        return new Rectangle2D(X + x, Y + y, Width, Height);
    }

    public Rectangle2D WithSize(double width, double height)
    {
        return new Rectangle2D(X, Y, width, height);
    }

    /// <summary>
    /// Moves the origin so that the size becomes positive, e.g. (10, 10, -4, 6) becomes (6, 10, 4,
    /// 6).
    /// </summary>
    public Rectangle2D Normalize()
    {
        return new Rectangle2D(Width < 0 ? X + Width : X, Height < 0 ? Y + Height : Y, Math.Abs(Width), Math.Abs(Height));
    }

    public bool ContainsPoint(Vector2D point)
    {
        // The left and top edges are inclusive and the right and bottom edges exclusive, e.g. (0,
        // 0, 10, 10) contains (0, 0) but not (10, 5). With a negative width or height no point
        // passes, so call Normalize first.
        return point.X >= X && point.X < Right && point.Y >= Y && point.Y < Bottom;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;

        if (obj is Rectangle2D r)
            return Equals(r);

        return false;
    }

    public bool Equals(Rectangle2D other)
    {
        return Position.Equals(other.Position) && Size.Equals(other.Size);
    }

    public override int GetHashCode()
    {
        // ReSharper disable once NonReadonlyMemberInGetHashCode
        unchecked
        {
            // Multiplication binds tighter than XOR, so this is (Position hash * 397) ^ Size hash,
            // and unchecked lets the product wrap instead of throwing.
            return Position.GetHashCode() * 397 ^ Size.GetHashCode();
        }
    }

    public static bool operator ==(Rectangle2D left, Rectangle2D right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(Rectangle2D left, Rectangle2D right)
    {
        return !left.Equals(right);
    }

    public override string ToString()
    {
        return $"({Position}, {Size})";
    }

    /// <summary>
    /// Scales the origin as well as the size, i.e. about (0, 0): (2, 3, 4, 5) scaled by 2 and 2
    /// gives (4, 6, 8, 10).
    /// </summary>
    public Rectangle2D ScaleFromZero(double xFactor, double yFactor)
    {
        return new Rectangle2D(X * xFactor, Y * yFactor, Width * xFactor, Height * yFactor);
    }

    public sealed class EqualityComparer : IEqualityComparer<Rectangle2D>
    {
        /// <summary>
        /// Holds one tolerance per component, X, Y, Width and Height, stored as a rectangle.
        /// </summary>
        private readonly Rectangle2D _epsilons;

        public EqualityComparer(Rectangle2D epsilons)
        {
            _epsilons = epsilons;
        }

        public EqualityComparer(double epsilon)
            : this(new Rectangle2D(epsilon, epsilon, epsilon, epsilon))
        {
        }

        /// <summary>
        /// Each difference must be strictly below its tolerance, so a tolerance of zero makes no
        /// two rectangles equal.
        /// </summary>
        public bool Equals(Rectangle2D x, Rectangle2D y)
        {
            return Math.Abs(x.X - y.X) < _epsilons.X &&
                   Math.Abs(x.Y - y.Y) < _epsilons.Y &&
                   Math.Abs(x.Width - y.Width) < _epsilons.Width &&
                   Math.Abs(x.Height - y.Height) < _epsilons.Height;
        }

        int IEqualityComparer<Rectangle2D>.GetHashCode(Rectangle2D obj)
        {
            return obj.GetHashCode();
        }
    }
}
