/*
 * Checks that a property holds an email address. IsRequired decides what happens to an empty
 * value; after that come the total length, the length before the '@' and finally the shape against
 * a fixed regular expression, each failure with its own message. The regex check is also exposed
 * as a static method for use without a validation context.
 */
#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

#endregion

namespace Lordatec.Framework.Validation
{
    // ReSharper disable once InheritdocConsiderUsage
    /// <summary>
    ///     Validates if a property has a valid email address
    /// </summary>
    [PublicAPI]
    [AttributeUsage(AttributeTargets.Property)]
    [Immutable]
    public sealed class IsEmailAddressAttribute : ValidationAttribute
    {
        /// <summary>
        /// The total length is checked before anything else. The local-part limit applies to the
        /// text before the first '@'.
        /// </summary>
        private const int MaxEmailLength = 254;
        private const int MaxEmailLocalPartLength = 64;

        private static readonly Regex EmailRegEx =
            new(@"^[a-zA-Z]([-\._][a-zA-Z0-9]|[a-zA-Z0-9])*@[a-zA-Z0-9]([-\._][a-zA-Z0-9]|[a-zA-Z0-9])*(\.[a-zA-Z]+)$");

        /// <summary>
        /// Flag if the property may be empty
        /// </summary>
        public bool IsRequired { get; set; } = true;

        /// <summary>
        ///     Overrides base method to check email address.
        /// </summary>
        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // Any non-string value becomes null here and is handled like an empty string.
            var email = value as string;
            if (string.IsNullOrEmpty(email))
            {
                if (!IsRequired)
                {
                    return ValidationResult.Success!;
                }

                return new ValidationResult(validationContext.TranslateValidationMessage(MarkForNls.Nls["Please enter a valid email address."]),
                    validationContext.MemberName.AsIEnumerable());
            }

            if (email.Length > MaxEmailLength)
            {
                return new ValidationResult(
                    validationContext.TranslateValidationMessage(MarkForNls.Nls["Value must be a string with a maximum length of {0}."],
                        MaxEmailLength), validationContext.MemberName.AsIEnumerable());
            }

            // Without an '@' the whole text is measured, so a 70-character string lacking '@' gets
            // the local-part message rather than the format message.
            if ((email.Contains('@') ? email.Split('@')[0].Length : email.Length) > MaxEmailLocalPartLength)
            {
                return new ValidationResult(
                    validationContext.TranslateValidationMessage(MarkForNls.Nls["The local part of the email is too long, only a maximum of {0} characters are allowed. Example localpart@domain.com"],
                        MaxEmailLocalPartLength), validationContext.MemberName.AsIEnumerable());
            }


            if (!IsValidEmailAddress(email))
            {
                return new ValidationResult(
                    validationContext.TranslateValidationMessage(MarkForNls.Nls["The value is not an email address."]), validationContext.MemberName.AsIEnumerable());
            }

            return ValidationResult.Success!;
        }

        /// <summary>
        ///     Returns true if given string is a valid email address
        /// </summary>
        public static bool IsValidEmailAddress(string? email)
        {
            return email != null && EmailRegEx.IsMatch(email);
        }
    }
}
