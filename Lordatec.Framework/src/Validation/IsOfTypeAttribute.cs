/*
 * Accepts a value only when its exact runtime type appears in ValidTypes, which the constructor
 * requires to be non-empty; null always passes.
 */
#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a property has a value  of a given type
    /// </summary>
    [PublicAPI]
    [Immutable]
    public sealed class IsOfTypeAttribute : ValidationAttribute
    {
        public Type[] ValidTypes;

        public IsOfTypeAttribute(params Type[] validTypes)
        {
            Check.ArgumentNotNullOrEmpty(validTypes);

            ValidTypes = validTypes;
        }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            if (value == null)
            {
                return ValidationResult.Success!;
            }

            // Contains compares Type objects for equality, so a value of a derived class does not
            // match its base class and an int does not match typeof(long).
            if (!ValidTypes.Contains(value.GetType()))
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Invalid type"]));
            }

            return ValidationResult.Success!;
        }
    }
}
