/*
 * A validation rule that passes only when the value is an ICollection with at least MinCount
 * elements. For example, with MinCount 2 a two-item list passes and a one-item list fails.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections;

namespace Lordatec.Framework.Validation;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
[Immutable]
public sealed class MinCountAttribute(int minCount) : ValidationAttribute
{
	public int MinCount { get; } = minCount;

	protected override ValidationResult? IsValid(object value, ValidationContext validationContext)
	{
		ICollection? collection = value as ICollection;
		// Null also fails here because the as-cast yields null. Unlike the count failure below,
		// this result carries no member name.
		if (collection == null)
		{
			var errorMessageTranslated = validationContext.TranslateValidationMessage(MarkForNls.Nls["Is not a collection"]);
			return new ValidationResult(errorMessageTranslated);
		}
		else if (collection.Count >= MinCount)
		{
			return ValidationResult.Success;
		}
		else
		{
			var message = MarkForNls.Nls["Collection has to contain at least {0} elements"];

			var errorMessageTranslated = validationContext.TranslateValidationMessage(message, MinCount);
			return new ValidationResult(errorMessageTranslated, validationContext.MemberName.AsIEnumerable());
		}
	}
}
