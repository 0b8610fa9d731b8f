#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a file path is valid
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public sealed class IsValidFilePathAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // ErrorMessage goes to the helper, which decides whether it replaces the default text.
            // Non-strings arrive as null.
            var validationError = PathHelper.ValidateFilePath(value as string, validationContext.MemberName, PathMustBeAbsolute,
                DirectoryMustExist, FileExtension, ErrorMessage);

            if (validationError != null)
            {
                // The message and its parameters always come from the helper's result.
                return new ValidationResult(validationContext.TranslateValidationMessage(validationError.NlsMessage, validationError.NlsParameters),
                    validationContext.MemberName.AsIEnumerable());
            }

            return ValidationResult.Success!;
        }

        /// <summary>
        /// Indicates if the path must be absolute
        /// </summary>
        public bool PathMustBeAbsolute { get; set; }

        /// <summary>
        /// Indicates if the directory part of the file path must exist
        /// </summary>
        public bool DirectoryMustExist { get; set; }

        /// <summary>
        ///     Extension of the file the path shall reference
        /// </summary>
        public string? FileExtension { get; set; }
    }
}
