#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a property value is not member of a list
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public sealed class IsNotOneOfAttribute : ValidationAttribute
    {
        public IEnumerable<object> BannedValues { get; set; } = Array.Empty<object>();

        public IsNotOneOfAttribute()
        {
        }

        /// <summary>
        /// Banned values are read at validation time from ValidationContext.Items under this key,
        /// not from BannedValues.
        /// </summary>
        public IsNotOneOfAttribute(string collectionMember, bool allowEmptyValue = false)
        {
            Check.ArgumentNotNullOrEmpty(collectionMember, nameof(collectionMember));

            CollectionMember = collectionMember;
            AllowEmptyValue = allowEmptyValue;
        }

        public IsNotOneOfAttribute(IEnumerable<object> bannedValues, bool allowEmptyValue = false)
        {
            Check.ArgumentNotNull(bannedValues, nameof(bannedValues));

            BannedValues = bannedValues;
            AllowEmptyValue = allowEmptyValue;
        }

        /// <summary>
        ///     Name of a member in the <see cref="ValidationContext" /> which contains a list of banned values
        /// </summary>
        public string? CollectionMember { get; set; }

        /// <summary>
        ///     Value can be empe
        /// </summary>
        public bool AllowEmptyValue { get; set; }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // Null is accepted only when AllowEmptyValue is set; otherwise null is checked against
            // the banned values like any other value.
            if (value == null && AllowEmptyValue)
            {
                return ValidationResult.Success!;
            }

            if (!string.IsNullOrEmpty(CollectionMember))
            {
                // If the key is missing or its value is not IEnumerable, bannedValuesMember is
                // null and no values are treated as banned.
                var bannedValuesMember = validationContext.Items.TryGetValue(CollectionMember, out var r) ? r as IEnumerable : null;

                if (bannedValuesMember == null || !bannedValuesMember.Cast<object>().Any(o => Equals(o, value)))
                {
                    return ValidationResult.Success!;
                }

                var format = MarkForNls.Nls["Value must not be one of the values of member {0}"];
                return new ValidationResult(validationContext.TranslateValidationMessage(format, CollectionMember),
                    validationContext.MemberName.AsIEnumerable());
            }

            // Contains uses default equality, so a boxed int 1 does not match a banned long 1.
            if (!BannedValues.Contains(value))
            {
                return ValidationResult.Success!;
            }

            return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Value is one of the banned values"]),
                validationContext.MemberName.AsIEnumerable());
        }
    }
}
