#region Using Directives

using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a collection has not to many elements
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public sealed class MaxCountAttribute : ValidationAttribute
    {
        /// <param name="maxCount">Maximal collection length</param>
        public MaxCountAttribute(int maxCount)
        {
            MaxCount = maxCount;
        }

        /// <summary>
        ///     Returns the maximum number of allowed collection elements
        /// </summary>
        public int MaxCount { get; }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            var collection = value as ICollection;

            // Null and non-collection values, strings included, fail, and that error names no
            // member.
            if (collection == null)
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Is not a collection"]));
            }

            // The limit is inclusive: with MaxCount 3, a collection of 3 elements passes.
            if (collection.Count <= MaxCount)
            {
                return ValidationResult.Success!;
            }

            var nlsMessage = MarkForNls.Nls["Collection has to contain at most {0} elements"];
            return new ValidationResult(validationContext.TranslateValidationMessage(nlsMessage, MaxCount),
                validationContext.MemberName.AsIEnumerable());
        }
    }
}
