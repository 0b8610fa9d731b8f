/*
 * Range validation attribute for numbers and dates. The bounds are set through typed constructors
 * or the properties, and Required decides whether a null or blank value passes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lordatec.Framework;
using Lordatec.Framework.Attributes;

namespace Lordatec.Framework.Validation;

[AttributeUsage(AttributeTargets.Property)]
[Immutable]
public sealed class IsBetweenAttribute : ValidationAttribute
{
    public IsBetweenAttribute()
    {
        // This constructor leaves Minimum null, and the branch in IsValid is chosen by the runtime
        // type of Minimum. So unless Minimum is set to a long, DateTime or double, any non-null
        // and non-blank value passes.
        OperandType = typeof(object);
    }

    public IsBetweenAttribute(double minimum, double maximum, bool required = true)
    {
        Minimum = minimum;
        Maximum = maximum;
        Required = required;

        OperandType = typeof(double);
    }
    public IsBetweenAttribute(DateTime minimum, DateTime maximum, bool required = true)
    {
        Minimum = minimum;
        Maximum = maximum;
        Required = required;

        OperandType = typeof(DateTime);
    }

    public IsBetweenAttribute(long minimum, long maximum, bool required = true)
    {
        Minimum = minimum;
        Maximum = maximum;
        Required = required;

        OperandType = typeof(long);
    }

    [DoNotSerialize]
    public Type OperandType { get; }

    public object? Minimum { get; set; }

    public object? Maximum { get; set; }

    public bool Required { get; set; }

    protected override System.ComponentModel.DataAnnotations.ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        // The template's {0} and {1} are filled with the minimum and maximum in every range error
        // below.
        string baseErrorMessage = MarkForNls.Nls["Value must be between {0} and {1}"];

        if (value is null)
        {
            if (!Required)
                return System.ComponentModel.DataAnnotations.ValidationResult.Success;

            return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(baseErrorMessage, Minimum, Maximum), validationContext.MemberName.AsIEnumerable());
        }

        // Blank text is handled like null, so "  " passes only when Required is false.
        if (value is string stringValue && string.IsNullOrWhiteSpace(stringValue))
        {
            if (!Required)
                return System.ComponentModel.DataAnnotations.ValidationResult.Success;

            return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(baseErrorMessage, Minimum, Maximum), validationContext.MemberName.AsIEnumerable());
        }

        try
        {
        // Each branch unboxes Maximum to the same type as Minimum, and the typed constructors keep
        // both types the same. A Minimum of any other type, such as int, matches no branch and the
        // value passes.
        switch (Minimum)
        {
            case long minimumLong:
            {
                // Values that cannot convert, such as non-numeric text, fail validation. Both
                // bounds are inclusive.
                long valueAsLong = Convert.ToInt64(value);
                if (valueAsLong < minimumLong || valueAsLong > (long)Maximum!)
                    return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(baseErrorMessage, minimumLong, Maximum), validationContext.MemberName.AsIEnumerable());
                break;
            }

            case DateTime minimumDateTime:
            {
                // A string value is parsed as a date; text that cannot be parsed raises
                // FormatException, which leads to the range error.
                DateTime valueAsDateTime = Convert.ToDateTime(value);
                if (valueAsDateTime < minimumDateTime || valueAsDateTime > (DateTime)Maximum!)
                    return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(baseErrorMessage, minimumDateTime, Maximum), validationContext.MemberName.AsIEnumerable());
                break;
            }

            // With bounds 0 to 100, "abc" fails through the FormatException handler and 150.5
            // fails the range check.
            case double minimumDouble:
            {
                double valueAsDouble = Convert.ToDouble(value);

                // NaN fails every comparison, so without this check it would pass the range test;
                // it gets its own message instead.
                if (double.IsNaN(valueAsDouble))
                    return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Value must be a number."]), validationContext.MemberName.AsIEnumerable());

                // Infinity is rejected even if it lies within the bounds, for example when the
                // bounds themselves are infinite.
                if (valueAsDouble < minimumDouble || valueAsDouble > (double)Maximum! || double.IsInfinity(valueAsDouble))
                    return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(baseErrorMessage, minimumDouble, Maximum), validationContext.MemberName.AsIEnumerable());
                break;
            }
        }
        }
        catch (FormatException)
        {
            return new System.ComponentModel.DataAnnotations.ValidationResult(validationContext.TranslateValidationMessage(baseErrorMessage, Minimum, Maximum), validationContext.MemberName.AsIEnumerable());
        }

        return System.ComponentModel.DataAnnotations.ValidationResult.Success;
    }
}
