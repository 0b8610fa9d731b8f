/*
 * Answer flags, position aliases and a result type with shared instances for each answer.
 */
using System.ComponentModel.DataAnnotations;

namespace Lordatec.Framework.Presentation.Dialogs
{
    /// <summary>
    /// Each answer is one bit, so Yes | No is 3 and all three are 7.
    /// </summary>
    [Flags]
    public enum AnswerOption
    {
        [Display(Name = "Yes")]
        Yes = 1 << 0,
        [Display(Name = "No")]
        No = 1 << 1,
        [Display(Name = "Cancel")]
        Cancel = 1 << 2
    };

    /// <summary>
    /// Left, Middle and Right share the numeric values of Cancel, Yes and No.
    /// </summary>
    public enum SelectedOption
    {
        Yes,
        No,
        Cancel,
        Left = Cancel,
        Middle = Yes,
        Right = No
    };

    public class QuestionDialogResult : DialogResultBase
    {
        public static readonly QuestionDialogResult Yes = new QuestionDialogResult() { Answer = AnswerOption.Yes };
        public static readonly QuestionDialogResult No = new QuestionDialogResult() { Answer = AnswerOption.No };
        public static readonly QuestionDialogResult Cancel = new QuestionDialogResult() { Answer = AnswerOption.Cancel };

        /// <summary>
        /// These are separate instances from Cancel, Yes and No, though their Answer values match.
        /// </summary>
        public static readonly QuestionDialogResult Left = new QuestionDialogResult() { Answer = AnswerOption.Cancel };
        public static readonly QuestionDialogResult Middle = new QuestionDialogResult() { Answer = AnswerOption.Yes };
        public static readonly QuestionDialogResult Right = new QuestionDialogResult() { Answer = AnswerOption.No };

        public AnswerOption Answer { get; init; }
    }
}
