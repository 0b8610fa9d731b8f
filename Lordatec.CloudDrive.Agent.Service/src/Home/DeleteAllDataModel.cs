/*
 * Runs the flow for deleting all cloud data. It shows a warning confirmation dialog. Only if the
 * user confirms does it await the prepare callback that its owner supplied, passing the redirect
 * URI, and then hand the returned string to onDataDeleted.
 */
using Lordatec.CloudDrive.Agent.Service.Model.UiBindings;
using Lordatec.Framework.Presentation;
using Lordatec.Framework.Presentation.Dialogs;

namespace Lordatec.CloudDrive.Agent.Service.Home;

public sealed class DeleteAllDataModel : DataModel
{
    private readonly Func<string, Task<string>> _prepareConfirmation;

    public DeleteAllDataModel(Func<string, Task<string>> prepareConfirmation)
    {
        _prepareConfirmation = prepareConfirmation;
        StartChangeTracking();
    }

    /// <summary>
    /// Must be assigned before DeleteAllData is called; it starts as null!, so an unassigned value
    /// throws at the Confirm call.
    /// </summary>
    [NonSerializable]
    public IShowDialogs ShowDialogs { private get; set; } = null!;

    public async Task DeleteAllData(string redirectUri, Action<string> onDataDeleted)
    {
        var confirm = await ShowDialogs.Confirm(
            true,
            Nls["Delete all data in the cloud"],
            Nls[
                "ATTENTION: If you confirm, all your data in Cloud Drive will be permanently deleted and it will no longer be possible for Fenlerex Dental to restore it! For permanent deletion you will need to enter your login data."],
            Nls["Delete all data"],
            Nls["Cancel"],
            Nls["Preparing data deletion..."],
            Nls["Note: If you would like to cancel your account, please use the 'Manage subscription' function. In this case, the data will be deleted automatically as part of the cancellation."],
            null,
            null,
            Nls["All cloud data will be irrevocably deleted"],
            severity: DialogSeverity.Warning);

        // On cancel no request is sent and onDataDeleted is never invoked.
        if (confirm)
        {
            onDataDeleted(await _prepareConfirmation(redirectUri));
        }
    }
}
