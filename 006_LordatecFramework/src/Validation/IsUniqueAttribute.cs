#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a collection contains a unique value
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public sealed class IsUniqueAttribute : ValidationAttribute
    {
    }
}
