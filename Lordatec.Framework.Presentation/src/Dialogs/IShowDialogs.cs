namespace Lordatec.Framework.Presentation.Dialogs
{
  /// <summary>
  /// Defines a service for a user interface to show dialogs.
  /// </summary>
  public interface IShowDialogs 
    // ReSharper disable UnusedMember.Global
  {
    /// <summary>
    /// Shows a dialog.
    /// </summary>
    /// <param name="dialogModel">Model of the dialog to show.</param>
    /// <returns>A <see cref="Task{TResult}"/> that will be completed with the dialog's result when the dialog gets closed.</returns>
    Task<TResult> Show<TResult>(IDialogModel<TResult> dialogModel);

    /// <summary>
    /// Shows an error message box including a recommendation, technical details and a common description.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="message">Short message to the user.</param>
    /// <param name="buttonCaption">Caption for the button.</param>
    /// <param name="commonDescription">Describes why the full message to the customer might not be very helpful.</param>
    /// <param name="recommendation">Text with recommended resolution.</param>
    /// <param name="technicalDetails">Technical details for developers and administrators.</param>
    /// <returns>A <see cref="Task"/> that will be completed when the dialog gets close.</returns>
    Task Error(
      string title,
      string message,
      string buttonCaption,
      string? commonDescription = null,
      string? recommendation = null,
      string? technicalDetails = null)
    {
      // Uses the same model type as Warning and Hint; only the severity differs.
      var model = new HintDialogModel
      {
        Title = title,
        Message = message,
        CommonDescription = commonDescription,
        Recommendation = recommendation,
        TechnicalDetails = technicalDetails,
        ButtonCaption = buttonCaption,
        Severity = DialogSeverity.Error
      };
      // Shows the dialog and completes once the dialog is closed.
      return Show(model);
    }

    /// <summary>
    /// Shows a warning message box including a recommendation, technical details and a common description.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="message">Short message to the user.</param>
    /// <param name="buttonCaption">Caption for the button.</param>
    /// <param name="commonDescription">Describes why the full message to the customer might not be very helpful.</param>
    /// <param name="recommendation">Text with recommended resolution.</param>
    /// <param name="technicalDetails">Technical details for developers and administrators.</param>
    /// <returns>A <see cref="Task"/> that will be completed when the dialog gets close.</returns>
    Task Warning(
      string title,
      string message,
      string buttonCaption,
      string? commonDescription = null,
      string? recommendation = null,
      string? technicalDetails = null)
    {
      var model = new HintDialogModel
      {
        Title = title,
        Message = message,
        ButtonCaption = buttonCaption,
        CommonDescription = commonDescription,
        Recommendation = recommendation,
        TechnicalDetails = technicalDetails,
        Severity = DialogSeverity.Warning
      };
      // Completes only when the user closes the dialog.
      return Show(model);
    }

    /// <summary>
    /// Shows a message box including a recommendation, technical details and a common description.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="hint">Short message to the user.</param>
    /// <param name="buttonCaption">Caption for the button.</param>
    /// <param name="commonDescription">Describes why the full message to the customer might not be very helpful.</param>
    /// <param name="recommendation">Text with recommended resolution.</param>
    /// <param name="technicalDetails">Technical details for developers and administrators.</param>
    /// <returns>A <see cref="Task"/> that will be completed when the dialog gets close.</returns>
    Task Hint(
      string title,
      string hint,
      string buttonCaption,
      string? commonDescription = null,
      string? recommendation = null,
      string? technicalDetails = null)
    {
      var model = new HintDialogModel
      {
        Title = title,
        Message = hint,
        ButtonCaption = buttonCaption,
        CommonDescription = commonDescription,
        Recommendation = recommendation,
        TechnicalDetails = technicalDetails,
        Severity = DialogSeverity.Information
      };
      // Completes only when the user closes the dialog.
      return Show(model);
    }

    #region Question

    /// <summary>
    /// Shows a question dialog.
    /// </summary>
    /// <param name="title">Title bar text</param>
    /// <param name="message">Question</param>
    /// <param name="yesButtonContent">Custom caption for QuestionDialogResult.Yes.</param>
    /// <param name="noButtonContent">Custom caption for QuestionDialogResult.No.</param>
    /// <param name="primaryButton">Determines which QuestionDialogResult is shown as primary button.</param>
    /// <returns>
    /// A <see cref="Task{TResult}"/> representing the result of the asynchronous operation.
    /// </returns>
    async Task<bool> AskYesNoAsync(string title, string message, string? yesButtonContent = null, string? noButtonContent = null, QuestionDialogResult? primaryButton = default, DialogSeverity dialogSeverity = DialogSeverity.Information)
    {
      // Null button captions are passed on unchanged to the dialog model.
      var dlg = new QuestionDialogModel
      {
        Title = title,
        Message = message,
        YesButtonContent = yesButtonContent,
        NoButtonContent = noButtonContent,
        Default = primaryButton ?? QuestionDialogResult.Cancel,
        Severity = dialogSeverity
      };
      QuestionDialogResult result = await Show(dlg);

      // Any answer other than Yes, including Cancel and No, gives false.
      return result.Answer == AnswerOption.Yes;
    }

    /// <summary>
    /// Shows a dialog to set and confirm a new password.
    /// </summary>
    /// <param name="title">Title bar text</param>
    /// <param name="message">Question</param>
    /// <param name="validatePassword">Method to validate password.</param>
    /// <param name="errorMessage">Custom error message.</param>
    /// <returns>
    /// A <see cref="Task{TResult}"/> representing the result of the asynchronous operation.
    /// </returns>
    Task<bool> AskPassword(string title, string message, Func<string, Task<bool>> validatePassword, string errorMessage)
    {
      // The validation delegate is passed to the model and runs only inside the dialog.
      var dlg = new PasswordDialogModel
      {
        Title = title,
        Message = message,
        ValidatePassword = validatePassword,
        ErrorMessage = errorMessage
      };

      // Its result is the dialog's bool outcome.
      return Show(dlg);
    }

    #endregion

    /// <summary>
    /// Shows a dialog for requiring to understand the consequences of an operation.
    /// </summary>
    /// <param name="useCheckOption">Option must be checked before confirming the consequences. Disables confirm button and defines it as primary.</param>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="message">Description of the main consequences is shown as heading.</param>
    /// <param name="confirmCaption">Caption for primary button.</param>
    /// <param name="cancelCaption">Caption for secondary button.</param>
    /// <param name="busyDescription">Message to show while operation is computed.</param>
    /// <param name="secondaryDescription">Describe secondary consequences which could be unexpected by the user.</param>
    /// <param name="recommendation">Outline valid operations which could be performed instead.</param>
    /// <param name="technicalDetails">Shows technical details to help performing the valid operation.</param>
    /// <param name="optionLabel">Caption of the checkbox for first use-case.</param>
    /// <param name="severity">Visually distinguishes dialogs depending on severity.</param>
    public Task<bool> Confirm(
      bool useCheckOption,
      string title,
      string message,
      string confirmCaption,
      string cancelCaption,
      string busyDescription,
      string? secondaryDescription = null,
      string? recommendation = null,
      string? technicalDetails = null,
      string? optionLabel = null,
      DialogSeverity severity = DialogSeverity.Warning)
    {
      // When useCheckOption is set, confirming stays disabled until the checkbox is ticked.
      var dlg = new ConfirmDialogModel
      {
        Title = title,
        Message = message,
        SecondaryDescription = secondaryDescription,
        Recommendation = recommendation,
        TechnicalDetails = technicalDetails,
        Severity = severity,
        ConfirmCaption = confirmCaption,
        CancelCaption = cancelCaption,
        UseCheckOption = useCheckOption,
        OptionLabel = optionLabel,
        BusyDescription = busyDescription
      };

      // Completes once the dialog closes; the result is the bool the dialog is closed with.
      return Show(dlg);
    }
  }
}
