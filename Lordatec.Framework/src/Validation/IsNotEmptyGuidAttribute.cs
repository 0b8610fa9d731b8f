/*
 * Rejects a value that is not a boxed Guid or that equals Guid.Empty; any other Guid passes.
 */
#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a <see cref="Guid"/> is not empty
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public sealed class IsNotEmptyGuidAttribute : ValidationAttribute
    {
        public IsNotEmptyGuidAttribute()
        {
        }

        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            Guid guid;

            // Null and other types, including a Guid written as a string, fail here. This result
            // names no member, unlike the empty-Guid result.
            if (value is Guid)
            {
                guid = (Guid) value;
            }
            else
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Value is not a Guid"]));
            }

            // The comparison with Guid.Empty is the only check on the value itself.
            if (!(Guid.Empty == guid))
            {
                return ValidationResult.Success!;
            }

            return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Guid is empty"]),
                validationContext.MemberName.AsIEnumerable());
        }
    }
}
