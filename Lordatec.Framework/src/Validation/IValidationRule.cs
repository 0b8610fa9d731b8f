namespace Lordatec.Framework.Validation;

/// <summary>
/// Marks a validation rule (usually an attribute on a property or a rule in a data schema); a
/// validator registered for the rule's type checks values against it.
/// </summary>
public interface IValidationRule
{
}
