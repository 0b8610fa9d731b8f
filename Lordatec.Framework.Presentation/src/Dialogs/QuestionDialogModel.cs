/*
 * Dialog severities and a question dialog model with message, hint, optional button captions,
 * offered answers and a default result.
 */
using System.ComponentModel.DataAnnotations;

namespace Lordatec.Framework.Presentation.Dialogs
{
    public enum DialogSeverity
    {
        [Display(Name = "Information", Description = "Severity 'Information'")]
        Information,
        [Display(Name = "Warning", Description = "Severity 'Warning'")]
        Warning,
        [Display(Name = "Error", Description = "Severity 'Error'")]
        Error,
    };

    public class QuestionDialogModel : DialogModelBase<QuestionDialogResult>
    {
        public string Message { get; init; } = string.Empty;
        public string Hint { get; init; } = string.Empty;

        public string? CancelButtonContent { get; set; } = null;
        public string? YesButtonContent { get; set; } = null;
        public string? NoButtonContent { get; set; } = null;

        /// <summary>
        /// A flags mask: all three answers are offered unless set otherwise.
        /// </summary>
        public AnswerOption Options { get; set; } = AnswerOption.Yes | AnswerOption.No | AnswerOption.Cancel;
        /// <summary>
        /// Without an initializer the default result is Cancel.
        /// </summary>
        public QuestionDialogResult Default { get; init; } = QuestionDialogResult.Cancel;

        public DialogSeverity Severity { get; init; }
        /// <summary>
        /// Any value outside the three named severities falls back to "help", the same icon as
        /// Information.
        /// </summary>
        public string SeverityIcon => Severity switch
        {
            DialogSeverity.Information => "help",
            DialogSeverity.Warning => "warning",
            DialogSeverity.Error => "error",
            _ => "help"
        };
    }
}
