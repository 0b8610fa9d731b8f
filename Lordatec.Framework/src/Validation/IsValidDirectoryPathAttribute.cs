/*
 * Delegates directory path checks to PathHelper.ValidateDirectoryPath with the two option flags
 * and turns a returned error into a ValidationResult for the member. By default the path must be
 * absolute but need not exist.
 */
#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a directory path is valid
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public sealed class IsValidDirectoryPathAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // Values that are not strings are handed to the helper as null.
            var validationError = PathHelper.ValidateDirectoryPath(value as string, validationContext.MemberName, PathMustBeAbsolute,
                PathMustExist);

            if (validationError != null)
            {
                // A non-empty ErrorMessage replaces the helper's message entirely, and the
                // helper's parameters are then not used in the translation.
                return new ValidationResult(
                    string.IsNullOrEmpty(ErrorMessage)
                        ? validationContext.TranslateValidationMessage(validationError.NlsMessage, validationError.NlsParameters)
                        : validationContext.TranslateValidationMessage(ErrorMessage!), validationContext.MemberName.AsIEnumerable());
            }

            return ValidationResult.Success!;
        }

        /// <summary>
        ///     Path must be absolute
        /// </summary>
        public bool PathMustBeAbsolute { get; set; } = true;

        /// <summary>
        ///     Path must exist
        /// </summary>
        public bool PathMustExist { get; set; }
    }
}
