/*
 * Checks that a value does not exceed Maximum, whose runtime type, set by the chosen constructor,
 * selects a long, DateTime or double comparison. Null and blank strings are decided by Required
 * alone. Other values are converted with Convert, and a FormatException from parsing text becomes
 * the same "at most" error. OperandType is recorded by the constructors but not read during
 * validation.
 */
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
    ///     Validates that a numeric value does not exceed a number
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public sealed class MaxValueAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public MaxValueAttribute()
        {
            // This constructor leaves Maximum null and Required false. Unless Maximum is set
            // later, no comparison branch runs and every value passes.
            OperandType = typeof(object);
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public MaxValueAttribute(double maximum, bool required = true)
        {
            Maximum = maximum;
            Required = required;
            OperandType = typeof(double);
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public MaxValueAttribute(DateTime maximum, bool required = true)
        {
            Maximum = maximum;
            Required = required;
            OperandType = typeof(DateTime);
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public MaxValueAttribute(long maximum, bool required = true)
        {
            Maximum = maximum;
            Required = required;
            OperandType = typeof(long);
        }


        /// <summary>
        ///     Type to compare
        /// </summary>
        [DoNotSerialize]
        public Type? OperandType { get; }

        /// <summary>
        ///     Maximum allowed value
        /// </summary>
        public object? Maximum { get; set; }

        /// <summary>
        ///     Input is required
        /// </summary>
        public bool Required { get; }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            var format = MarkForNls.Nls["Value must be at most {0}"];

            if (value == null)
            {
                if (!Required)
                {
                    return ValidationResult.Success!;
                }

                return new ValidationResult(validationContext.TranslateValidationMessage(format, Maximum), validationContext.MemberName.AsIEnumerable());
            }

            // Blank strings count as empty; other strings are converted below and fail validation if
            // they cannot be parsed.
            if (value is string s)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    if (!Required)
                    {
                        return ValidationResult.Success!;
                    }

                    return new ValidationResult(validationContext.TranslateValidationMessage(format, Maximum),
                        validationContext.MemberName.AsIEnumerable());
                }
            }

            // Only FormatException, raised when text cannot be parsed, is mapped to a validation
            // error here.
            try
            {
            if (Maximum is long l)
            {
                // Convert.ToInt64 rounds fractional values to the nearest integer, with ties to
                // even, so 10.4 against a maximum of 10 becomes 10 and passes.
                var longValue = Convert.ToInt64(value);

                if (longValue > l)
                {
                    return new ValidationResult(validationContext.TranslateValidationMessage(format, l), validationContext.MemberName.AsIEnumerable());
                }
            }
            else if (Maximum is DateTime dateTime)
            {
                // Strings are parsed as dates in the current culture.
                var dateTimeValue = Convert.ToDateTime(value);

                if (dateTimeValue > dateTime)
                {
                    return new ValidationResult(validationContext.TranslateValidationMessage(format, dateTime), validationContext.MemberName.AsIEnumerable());
                }
            }
            else if (Maximum is double d)
            {
                var doubleValue = Convert.ToDouble(value);

                // NaN compares false with every number, so it needs its own check or it would pass
                // the comparison below.
                if (double.IsNaN(doubleValue))
                {
                    return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Value must be a number."]),
                        validationContext.MemberName.AsIEnumerable());
                }

                // The infinity check also rejects negative infinity, which the comparison alone
                // would let through; with a maximum of 5, negative infinity fails.
                if (doubleValue > d || double.IsInfinity(doubleValue))
                {
                    return new ValidationResult(validationContext.TranslateValidationMessage(format, d), validationContext.MemberName.AsIEnumerable());
                }
            }
            }
            catch (FormatException)
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(format, Maximum), validationContext.MemberName.AsIEnumerable());
            }


            // Reached when the value is within the maximum, or when Maximum is null or of another
            // type.
            return ValidationResult.Success!;
        }
    }
}
