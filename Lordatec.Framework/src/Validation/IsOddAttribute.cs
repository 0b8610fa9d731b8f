#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using Lordatec.Framework.Attributes;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a property has an odd value
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public class IsOddAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public IsOddAttribute()
        {
            // With this constructor Required stays false, so null, empty and non-integer values
            // all pass.
            OperandType = typeof(object);
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public IsOddAttribute(bool required = true)
        {
            Required = required;
            OperandType = typeof(double);
        }

        /// <summary>
        ///     Type to compare
        /// </summary>
        [DoNotSerialize]
        public Type? OperandType { get; }

        /// <summary>
        ///     Input is required
        /// </summary>
        public bool Required { get; set; }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            var oddError = MarkForNls.Nls["Only odd numbers are allowed"];

            if (value == null)
            {
                if (!Required)
                {
                    return ValidationResult.Success!;
                }

                return new ValidationResult(validationContext.TranslateValidationMessage(oddError),
                    validationContext.MemberName.AsIEnumerable());
            }

            if (value is string s)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    if (!Required)
                    {
                        return ValidationResult.Success!;
                    }

                    return new ValidationResult(validationContext.TranslateValidationMessage(oddError),
                        validationContext.MemberName.AsIEnumerable());
                }
            }

            // Only numbers and strings are checked. Other types pass or fail on Required alone, not
            // on their value.
            if (value is not (sbyte or byte or char or short or ushort or int or uint or long or ulong or float or double or decimal or string))

            {
                if (!Required)
                {
                    return ValidationResult.Success!;
                }

                return new ValidationResult(validationContext.TranslateValidationMessage(oddError),
                    validationContext.MemberName.AsIEnumerable());
            }

            // A float, double or decimal is odd only as a whole number: 3.0 passes, 3.5 and 4.0 fail.
            if (value is float or double or decimal)
            {
                var number = Convert.ToDouble(value);
                if (number % 1 == 0 && number % 2 != 0)
                {
                    return ValidationResult.Success!;
                }

                return new ValidationResult(validationContext.TranslateValidationMessage(oddError),
                    validationContext.MemberName.AsIEnumerable());
            }

            // Strings are parsed here; text that is not a whole number in the long range is rejected,
            // and ulong values are reduced to their parity so they fit in a long.
            if (value is ulong ulongValue)
            {
                value = (long)(ulongValue % 2);
            }

            if (value is string text && !long.TryParse(text, out _))
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(oddError),
                    validationContext.MemberName.AsIEnumerable());
            }

            var longValue = Convert.ToInt64(value);

            // After conversion to long this remainder is always zero, so this branch never
            // returns.
            if (longValue % 1 != 0)
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(oddError),
                    validationContext.MemberName.AsIEnumerable());
            }

            // Negative odd numbers give -1 here, so they pass too: -3 % 2 is -1.
            if (longValue % 2 != 0)
            {
                return ValidationResult.Success!;
            }

            return new ValidationResult(validationContext.TranslateValidationMessage(oddError), validationContext.MemberName.AsIEnumerable());
        }
    }
}
