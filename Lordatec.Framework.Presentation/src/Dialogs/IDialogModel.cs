using System.ComponentModel;

namespace Lordatec.Framework.Presentation.Dialogs
{
    public enum CustomDialogSize
    {
        Standard,
        Large,
        FitContent
    };

    public interface IDialogModel<TResult> : INotifyPropertyChanged
    {
        string? Title { get; set; }
        bool HideCloseButton { get; }
        bool IsDraggable { get; }
        /// <summary>
        /// Init-only, so the dialog size is fixed once the model is created.
        /// </summary>
        CustomDialogSize DialogSize { get; init; }

        /// <summary>
        /// Called by the DialogModel when the dialog is ready to close.
        /// The UI subscribes to this action and handles the actual closing of the Window/Control.
        /// </summary>
        Action<TResult>? Close { get; set; }
    }
}
