namespace Lordatec.Framework.Validation
{
    /// <summary>
    ///     Interface for validation messages translation. Used to extract string data from validation as part of NLS
    ///     extraction process.
    /// </summary>
    public interface ITranslateValidationMessages
    {
        /// <summary>
        ///     Translates a validation message.
        /// </summary>
        /// <param name="context">context for the validation message</param>
        /// <param name="validationMessage">validation message</param>
        /// <param name="additionalArguments">additional arguments used in the validation message, if any</param>
        /// <returns>translated validation message</returns>
        string TranslateValidationMessage(string? context, string validationMessage, params object?[] additionalArguments);
    }
}
