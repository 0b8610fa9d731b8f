#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a string is not too long
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public class MaxLengthAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public MaxLengthAttribute(int maximumLength)
        {
            MaximumLength = maximumLength;
        }

        /// <summary>
        ///     Returns the maximum allowed string length
        /// </summary>
        public int MaximumLength { get; }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            var text = value as string;

            // Null, empty and non-string values always pass; this rule only limits length.
            if (string.IsNullOrEmpty(text))
            {
                return ValidationResult.Success!;
            }

            // The limit is inclusive and counts UTF-16 chars, not user-visible characters.
            if (text!.Length <= MaximumLength)
            {
                return ValidationResult.Success!;
            }

            return new ValidationResult(
                validationContext.TranslateValidationMessage(MarkForNls.Nls["Value must be a string with a maximum length of {0}."], MaximumLength),
                validationContext.MemberName.AsIEnumerable());
        }
    }
}
