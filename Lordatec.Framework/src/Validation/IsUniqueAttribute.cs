#region Using Directives

using System;
using System.Collections;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a collection contains a unique value
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public sealed class IsUniqueAttribute : ValidationAttribute
    {
        /// <summary>
        ///     Validation method: no two elements of the collection may be equal
        /// </summary>
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (value is not IEnumerable enumerable || value is string)
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Is not a collection"]));
            }

            var elements = enumerable.Cast<object?>().ToList();
            if (elements.Distinct().Count() == elements.Count)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Collection has to contain unique elements"]),
                validationContext.MemberName.AsIEnumerable());
        }
    }
}
