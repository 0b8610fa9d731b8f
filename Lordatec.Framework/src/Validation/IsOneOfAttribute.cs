/*
 * Checks that a value is one of a set of allowed values. The values come either from a fixed
 * collection given to the constructor or, when CollectionMember is set, from an entry in the
 * validation context's Items dictionary at validation time. Every other constructor chains to one
 * of the two that also set AllowEmptyValue. A null value can be let through by AllowEmptyValue
 * before either lookup.
 */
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
    ///     Validates if a property value is member of a list
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Immutable]
    public sealed class IsOneOfAttribute : ValidationAttribute
    {
        public IEnumerable<object> AllowedValues { get; set; } = Array.Empty<object>();

        public IsOneOfAttribute()
        {
        }

        /// <summary>
        /// With a single string argument, as in [IsOneOf("x")], this overload is chosen over the
        /// params one, so the string is a member name, not an allowed value.
        /// </summary>
        public IsOneOfAttribute(string collectionMember)
            : this(collectionMember, false)
        {
        }


        /// <param name="collectionMember">Member of validation context to get allowed values from</param>
        /// <param name="allowEmptyValue">True is value is null</param>
        public IsOneOfAttribute(string collectionMember, bool allowEmptyValue)
        {
            Check.ArgumentNotNullOrEmpty(collectionMember);

            CollectionMember = collectionMember;
            AllowEmptyValue = allowEmptyValue;
        }

        public IsOneOfAttribute(params object[] allowedValues)
            : this(allowedValues, false)
        {
        }

        public IsOneOfAttribute(IEnumerable<object> allowedValues)
            : this(allowedValues, false)
        {
        }

        public IsOneOfAttribute(IEnumerable<object> allowedValues, bool allowEmptyValue)
        {
            Check.ArgumentNotNull(allowedValues);

            AllowedValues = allowedValues;
            AllowEmptyValue = allowEmptyValue;
        }

        /// <summary>
        ///     Name of a member in the <see cref="ValidationContext" /> which contains a list of allowed values
        /// </summary>
        public string? CollectionMember { get; set; }

        /// <summary>
        ///     Value can be empty
        /// </summary>
        public bool AllowEmptyValue { get; set; }


        /// <summary>
        ///     Validation method
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // When AllowEmptyValue is false, null is not rejected here but checked like any other
            // value, so it passes only if the collection contains null.
            if (value == null && AllowEmptyValue)
            {
                return ValidationResult.Success!;
            }

            // A non-empty CollectionMember takes precedence, and AllowedValues is then ignored.
            if (!string.IsNullOrEmpty(CollectionMember))
            {
                ICollection? allowedValuesMember = null;
                if (validationContext.Items.TryGetValue(CollectionMember, out var a))
                {
                    // The entry must implement ICollection. A missing key and an entry that only
                    // implements IEnumerable both lead to the "Could not find member" result,
                    // which names no member.
                    allowedValuesMember = a as ICollection;
                }

                if (allowedValuesMember == null)
                {
                    return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Could not find member"]));
                }

                // Static object.Equals also compares the boxed types, so an int 1 does not match a
                // long 1L.
                if (allowedValuesMember.Cast<object>().Any(o => Equals(o, value)))
                {
                    return ValidationResult.Success!;
                }

                var format = MarkForNls.Nls["Value must be one of the values of member {0}"];
                return new ValidationResult(validationContext.TranslateValidationMessage(format, CollectionMember),
                    validationContext.MemberName.AsIEnumerable());
            }

            if (!AllowedValues.Contains(value))
            {
                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Value is not one of the allowed values"]),
                    validationContext.MemberName.AsIEnumerable());
            }

            return ValidationResult.Success!;
        }
    }
}
