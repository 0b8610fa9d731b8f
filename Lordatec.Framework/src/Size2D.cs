/*
 * Integer width and height that are stored as absolute values, with helpers to grow, scale, crop
 * and fit one size into another while keeping its aspect ratio. Equality can allow a tolerance on
 * each component.
 */
using System;
using System.Linq;
using Lordatec.Framework;
using Lordatec.Framework.Attributes;

namespace Lordatec.Framework;

/// <summary>
///     Immutable height and width of a rectangle
/// </summary>
public readonly struct Size2D : IEquatable<Size2D>
{
    public Size2D(int width, int height)
    {
        // Negative input is stored as its magnitude, e.g. (-3, 4) becomes [3,4].
        Width = Math.Abs(width);
        Height = Math.Abs(height);
    }

    public int Width { get; }
    public int Height { get; }

    /// <summary>
    /// Index 0 gives Width and index 1 gives Height; any other index throws.
    /// </summary>
    public int this[int component]
    {
        get
        {
            if (component == 0)
                return Width;
            if (component == 1)
                return Height;

            throw new IndexOutOfRangeException("Only x/y components are available on a Point2D");
        }
    }

    /// <summary>
    /// The sum is passed through the constructor again, so overshooting below zero flips the sign:
    /// [5,5].Add(-8, 0) gives [3,5].
    /// </summary>
    public Size2D Add(int width, int height)
    {
        return new Size2D(Width + width, Height + height);
    }

    public Size2D Scale(double factor)
    {
        // Math.Round rounds halves to the even neighbour by default, e.g. width 5 scaled by 0.5 is
        // 2.5, which becomes 2.
        return new Size2D((int)Math.Round(Width * factor), (int)Math.Round(Height * factor));
    }

    public Size2D Crop(Size2D toCrop)
    {
        return new Size2D(Math.Min(toCrop.Width, Width), Math.Min(toCrop.Height, Height));
    }

    /// <summary>
    /// If this size is no wider in proportion than the target, the target height is filled,
    /// otherwise the target width; the other side is truncated. Example: [200,100] (ratio 2) into
    /// [100,100] (ratio 1) gives [100,50].
    /// </summary>
    public Size2D FitInto(Size2D targetSize)
    {
        // aspect ratio ok
        if (!(AspectRatio > targetSize.AspectRatio))
            return new Size2D((int)(targetSize.Height * AspectRatio), targetSize.Height);

        return new Size2D(targetSize.Width, (int)(targetSize.Width / AspectRatio));
    }

    /// <summary>
    /// A height of zero gives infinity, or NaN when the width is also zero.
    /// </summary>
    public double AspectRatio => (double)Width / Height;

    public bool Equals(Size2D other)
    {
        return Equals(other, 0);
    }

    public bool Equals(Size2D other, int tolerance)
    {
        // Differences equal to the tolerance still count as equal; a tolerance of 0 means exact
        // equality.
        return Math.Abs(Width - other.Width) <= tolerance && Math.Abs(Height - other.Height) <= tolerance;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;

        if (obj is Size2D s)
            return Equals(s);

        return false;
    }

    public override int GetHashCode()
    {
        // ReSharper disable once NonReadonlyMemberInGetHashCode
        unchecked
        {
            return Width * 397 ^ Height;
        }
    }

    public static bool operator ==(Size2D left, Size2D right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(Size2D left, Size2D right)
    {
        return !left.Equals(right);
    }

    public override string ToString()
    {
        return $"[{Width},{Height}]";
    }
}
