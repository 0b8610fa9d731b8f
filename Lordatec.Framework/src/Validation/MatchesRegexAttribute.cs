/*
 * Matches a string property against a pattern compiled once in the constructor. Non-string values
 * fail outright. A failed match returns either a default message or the supplied ErrorMessage,
 * with the pattern as its format argument.
 */
#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates a string against a regular expression
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public class MatchesRegexAttribute : ValidationAttribute
    {
        private readonly Regex _regex;

        /// <summary>
        ///     Constructor
        /// </summary>
        public MatchesRegexAttribute(string pattern, string? errorMessage = null)
        {
            Pattern = pattern;
            // Constructing the Regex here means an invalid pattern throws ArgumentException when
            // the attribute is created, not during validation.
            _regex = new Regex(pattern);
            ErrorMessage = errorMessage;
        }

        /// <summary>
        ///     Validations regular expression
        /// </summary>
        public string Pattern { get; }

        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            var text = value as string;

            if (value != null && text == null)
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Value shall only consist of characters."]),
                    validationContext.MemberName.AsIEnumerable());
            }

            // Null is tested as an empty string. IsMatch succeeds on a match anywhere unless the
            // pattern is anchored, so "\d" accepts "a1b".
            if (_regex.IsMatch(text ?? ""))
            {
                return ValidationResult.Success!;
            }

            if (string.IsNullOrEmpty(ErrorMessage))
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Value is not correct."]),
                    validationContext.MemberName.AsIEnumerable());
            }

            // The pattern fills {0} in a custom message.
            return new ValidationResult(validationContext.TranslateValidationMessage(ErrorMessage!, Pattern), validationContext.MemberName.AsIEnumerable());
        }
    }
}
