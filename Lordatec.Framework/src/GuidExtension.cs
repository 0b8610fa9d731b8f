using System;

namespace Lordatec.Framework
{
  /// <summary>
  /// Extensions the <see cref="Guid"/> struct.
  /// </summary>
  public static class GuidExtension
  {
    /// <summary>
    /// Whatever the guid argument is null or <see cref="Guid.Empty"/>.
    /// </summary>
    public static bool IsNullOrEmpty(this Guid? guid)
    {
      // Both null and the all-zero value count as empty, so callers need not test the two cases
      // apart.
      return guid == null || guid == Guid.Empty;
    }

    /// <summary>
    /// Whatever the guid argument isn't null or <see cref="Guid.Empty"/>.
    /// </summary>
    public static bool IsNotNullOrEmpty(this Guid? guid)
    {
      return guid != null && guid != Guid.Empty;
    }
  }
}
