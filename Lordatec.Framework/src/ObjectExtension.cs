using System.Collections.Generic;

namespace Lordatec.Framework;

/// <summary>
/// Extensions for <see cref="object"/>.
/// </summary>
public static class ObjectExtension
{

  /// <summary>
  /// Iterates over the specified obj.
  /// </summary>
  /// <typeparam name="T">The type of the object.</typeparam>
  /// <param name="obj">The object.</param>
  /// <returns>A <see cref="IEnumerable{T}"/> of type <typeparamref name="T"/>.</returns>
  public static IEnumerable<T> AsIEnumerable<T>(this T obj)
  {
    // Wraps a single value, including null, as a one-element sequence.
    yield return obj;
  }
}
