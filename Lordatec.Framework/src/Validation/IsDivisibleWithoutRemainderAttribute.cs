/*
 * Validates that a property value divides evenly by a long denominator, which the constructor sets
 * once and IsValid reads. Strings are parsed to a number first. Integral types use the integer
 * remainder, while float and double compare the floating remainder with zero. Every path that does
 * not return success early falls through to one error result that names the denominator.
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
    ///     Validates if a value is dividable without remainder
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public sealed class IsDivisibleWithoutRemainderAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Constructor taking the denominator for validation checks
        /// </summary>
        public IsDivisibleWithoutRemainderAttribute(long denominator)
        {
            Denominator = denominator;
        }

        /// <summary>
        ///     Returns the denominator for divisibity check in <see cref="IsValid" />
        /// </summary>
        public long Denominator { get; }

        /// <summary>
        ///     Checks if the property value is dividable with Deniminator property without remainder
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // A string is parsed as a long first and only then as a double in the current culture.
            // So "9.0" with denominator 3 fails the long parse, parses as 9.0 and passes. A string
            // that parses but leaves a remainder, such as "10" with 3, skips the type checks below
            // and ends in the final error.
            if (value is string text)
            {
                if (!long.TryParse(text, out var longval))
                {
                    if (!double.TryParse(text, out var doubleval))
                    {
                        // Only text that cannot be parsed gets this message, and it quotes the
                        // text instead of the denominator.
                        return new ValidationResult(
                            validationContext.TranslateValidationMessage(MarkForNls.Nls["{0} is not a valid number"], text),
                            validationContext.MemberName.AsIEnumerable());
                    }

                    if ((doubleval % Denominator).Equals(0.0))
                    {
                        return ValidationResult.Success!;
                    }
                }
                else
                {
                    if (longval % Denominator == 0)
                    {
                        return ValidationResult.Success!;
                    }
                }
            }

            // Each supported numeric type is tested on its own. Any other type, and null, matches
            // none of them and reaches the final error.
            if (value is long longValue)
            {
                if (longValue % Denominator == 0)
                {
                    return ValidationResult.Success!;
                }
            }

            if (value is int intValue)
            {
                if (intValue % Denominator == 0)
                {
                    return ValidationResult.Success!;
                }
            }

            // The floating remainder must be exactly zero, so 7.5 with denominator 3 leaves 1.5
            // and fails.
            if (value is double doubleValue)
            {
                if ((doubleValue % Denominator).Equals(0.0))
                {
                    return ValidationResult.Success!;
                }
            }

            if (value is float floatValue)
            {
                if ((floatValue % Denominator).Equals(0f))
                {
                    return ValidationResult.Success!;
                }
            }

            if (value is short shortValue)
            {
                if (shortValue % Denominator == 0)
                {
                    return ValidationResult.Success!;
                }
            }

            if (value is byte byteValue)
            {
                if (byteValue % Denominator == 0)
                {
                    return ValidationResult.Success!;
                }
            }


            return new ValidationResult(
                validationContext.TranslateValidationMessage(MarkForNls.Nls["Value must me dividable by {0} without remainder."],
                    Denominator), validationContext.MemberName.AsIEnumerable());
        }
    }
}
