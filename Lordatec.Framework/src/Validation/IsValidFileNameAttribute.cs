/*
 * Passes the value, as a string or null, to PathHelper.ValidateFileName and converts a returned
 * error into a translated ValidationResult naming the member. A null result from the helper means
 * success.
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
    ///     Validates if a file name is valid
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public sealed class IsValidFileNameAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            var validationError = PathHelper.ValidateFileName(value as string, validationContext.MemberName);

            if (validationError != null)
            {
                // The helper supplies both the message key and its format parameters, so this
                // attribute adds no wording of its own.
                return new ValidationResult(validationContext.TranslateValidationMessage(validationError.NlsMessage, validationError.NlsParameters),
                    validationContext.MemberName.AsIEnumerable());
            }

            return ValidationResult.Success!;
        }
    }
}
