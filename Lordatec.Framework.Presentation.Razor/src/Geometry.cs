namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Position and size of an element in CSS pixels, as the browser reports it (read from JSON).
/// </summary>
public sealed record Rectangle(double X, double Y, double Width, double Height);

/// <summary>
/// A position in CSS pixels.
/// </summary>
public readonly record struct Point(double X, double Y);
