/*
 * Password prompt that checks input with a supplied asynchronous callback. It closes with true on
 * success and false on cancel. A failed check clears the field and keeps the dialog open.
 */
namespace Lordatec.Framework.Presentation.Dialogs
{
    public class PasswordDialogModel : DialogModelBase<bool>
    {
        private string? _password = null;
        public required string Message { get; set; }

        public required string ErrorMessage { get; set; }

        public string? TechnicalDetails { get; set; } = null;

        public string Icon { get; set; } = "info";

        public bool IsBusy { get; private set; } = false;

        public required Func<string, Task<bool>> ValidatePassword { get; set; }

        public string? Password
        {
            get => _password;
            set
            {
                _password = value;
                // Keeps IsCharacterEntered in step with the text, which drives OnEnter and
                // InputFieldIsFocus.
                IsCharacterEntered = !string.IsNullOrEmpty(_password);

                NotifyChanges();
            }
        }

        public bool WrongPasswordEntered { get; set; } = false;
        public bool IsCharacterEntered { get; set; }

        public bool InputFieldIsFocus => IsCharacterEntered == false;

        /// <summary>
        /// Enter on a non-empty field submits, and on an empty field cancels.
        /// </summary>
        public async Task OnEnter()
        {
            if (IsCharacterEntered)
            {
                await Ok();
            }
            else
            {
                Cancel();
            }
        }

        public async Task Ok()
        {
            IsBusy = true;
            // IsBusy is true only while this validation call is awaited.
            bool result = await ValidatePassword(Password!);
            WrongPasswordEntered = !result;
            IsBusy = false;

            if (!WrongPasswordEntered)
            {
                Close?.Invoke(true);
            }
            else
            {
                // Clearing through the setter also resets IsCharacterEntered, so focus returns to
                // the input field.
                Password = String.Empty;
                NotifyChanges();
            }
        }

        public void Cancel()
        {
            Close?.Invoke(false);
        }
    }
}
