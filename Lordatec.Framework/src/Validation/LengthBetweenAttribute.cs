/*
 * Checks that a string's length lies within inclusive bounds fixed in the constructor. isRequired
 * decides whether null or empty text may skip the check.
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
    ///     Validates if a string is not too long and not too short
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public sealed class LengthBetweenAttribute : ValidationAttribute
    {
        /// <summary>
        /// These are set only in the constructor, and the two lengths also fill the error message.
        /// </summary>
        private readonly bool _isRequired;
        private readonly int _maximumLength;
        private readonly int _minimumLength;

        /// <summary>
        ///     Constructor
        /// </summary>
        public LengthBetweenAttribute(int minimumLength, int maximumLength, bool isRequired = true)
        {
            _isRequired = isRequired;
            _minimumLength = minimumLength;
            _maximumLength = maximumLength;
        }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            var text = value as string;

            // When required, an empty string still passes if the minimum is 0. Null and non-string
            // values fail below because text is null.
            if (string.IsNullOrEmpty(text) && !_isRequired)
            {
                return ValidationResult.Success!;
            }

            // Both bounds are inclusive: with 2 and 5, "ab" and "abcde" pass, while "a" and
            // "abcdef" fail.
            if (text != null && text.Length >= _minimumLength && text.Length <= _maximumLength)
            {
                return ValidationResult.Success!;
            }

            return new ValidationResult(
                validationContext.TranslateValidationMessage(MarkForNls.Nls["Value must be a string with a length between {0} and {1}."],
                    _minimumLength, _maximumLength), validationContext.MemberName.AsIEnumerable());
        }
    }
}
