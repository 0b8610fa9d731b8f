/*
 * Fails on null and, unless AllowEmptyStrings is set, on strings that are empty or only
 * whitespace; every other value passes without inspection. Both failures share one error builder
 * that prefers a configured ErrorMessage.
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
    ///     Validates if a property has not an empty value
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public sealed class IsRequiredAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public IsRequiredAttribute()
        {
            AllowEmptyStrings = false;
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public IsRequiredAttribute(bool allowEmptyStrings)
        {
            AllowEmptyStrings = allowEmptyStrings;
        }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            if (value == null)
            {
                return CreateErrorResult(validationContext);
            }

            // Non-string values such as 0 or an empty collection pass, since only their presence
            // is checked.
            if (value is not string)
            {
                return ValidationResult.Success!;
            }

            if (AllowEmptyStrings)
            {
                return ValidationResult.Success!;
            }

            // Trimming makes "   " count as empty, so it fails like "".
            if (((string) value).Trim().Length == 0)
            {
                return CreateErrorResult(validationContext);
            }

            return ValidationResult.Success!;
        }


        public bool AllowEmptyStrings { get; set; }

        private ValidationResult CreateErrorResult(ValidationContext validationContext)
        {
            // A non-empty ErrorMessage replaces the default text, and either one is passed through
            // translation.
            var nlsMessage = MarkForNls.Nls["Value is required."];
            return new ValidationResult(
                validationContext.TranslateValidationMessage(!string.IsNullOrEmpty(ErrorMessage) ? ErrorMessage! : nlsMessage),
                validationContext.MemberName.AsIEnumerable());
        }
    }
}
