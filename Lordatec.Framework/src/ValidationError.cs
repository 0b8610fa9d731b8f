/*
 * Validation failure that carries an ErrorDescription through its TranslatableException base. It
 * also holds the failed rule if there is one, an already translated message, and the names of the
 * affected members. Every constructor passes on to the one that takes all four arguments.
 */
using System.Collections.Generic;
using Lordatec.Framework;
using Lordatec.Framework.Validation;

namespace Lordatec.Framework;

public sealed class ValidationError : TranslatableException
{
    public ValidationError(ErrorDescription errorDescription, IEnumerable<string> memberNames)
        : this(null, errorDescription, string.Empty, memberNames)
    {
    }

    public ValidationError(ErrorDescription errorDescription, string translatedErrorMessage, IEnumerable<string> memberNames)
        : this(null, errorDescription, translatedErrorMessage, memberNames)
    {
    }

    public ValidationError(IValidationRule? validationRule, ErrorDescription errorDescription)
        : this(validationRule, errorDescription, string.Empty, null)
    {
    }

    public ValidationError(IValidationRule? validationRule, ErrorDescription errorDescription, IEnumerable<string> memberNames)
        : this(validationRule, errorDescription, string.Empty, memberNames)
    {
    }

    /// <summary>
    /// A missing translated message becomes an empty string in the shorter constructors, and null
    /// memberNames leaves the list empty.
    /// </summary>
    public ValidationError(IValidationRule? validationRule, ErrorDescription errorDescription, string translatedErrorMessage, IEnumerable<string> memberNames)
        : base(errorDescription)
    {
        TranslatedErrorMessage = translatedErrorMessage;
        FailedValidationRule = validationRule;
        if (memberNames != null)
            _memberNames.AddRange(memberNames);
    }

    public IValidationRule? FailedValidationRule { get; }
    /// <summary>
    /// Returns the live list, so names added later by callers become part of this error.
    /// </summary>
    public IList<string> MemberNames => _memberNames;
    public string TranslatedErrorMessage { get; }
    /// <summary>
    /// Field initializers run before the constructor body, so the list exists when the constructor
    /// adds names, even though it is declared last.
    /// </summary>
    private readonly List<string> _memberNames = new List<string>();
}
