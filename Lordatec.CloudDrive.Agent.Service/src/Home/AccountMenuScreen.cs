/*
 * Backs the account menu screen. On initialization, and again whenever either observed
 * notification arrives, it sends a setup status request, copies the email, account details URI and
 * cloud-data flag into its properties, and then raises change notification. It builds its two
 * child models in the constructor and gives each a callback that sends a request through the same
 * sender. Unlink forwards the redirect URI and returns the reply string. PrepareConfirmation
 * returns only the confirmation URL of the deletion-preparation result.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Common.UnitOfWork;

namespace Lordatec.CloudDrive.Agent.Service.Home;

public sealed class AccountMenuScreen :
    Screen,
    IObserveNotificationAsync<VistaSoftConfigChangedNotification>,
    IObserveNotificationAsync<SetupStateChangedNotification>
{
    public AccountMenuScreen(ISendRequest sender) : base(sender)
    {
        UnlinkModel = new UnlinkModel(Unlink);
        DeleteAllDataModel = new DeleteAllDataModel(PrepareConfirmation);
        StartChangeTracking();
    }

    public string? Email { get; private set; }
    public bool IsLoggedIn { get; private set; }
    public string? AccountDetailsUri { get; private set; }
    public bool HasCloudData { get; private set; }
    public UnlinkModel UnlinkModel { get; }
    public DeleteAllDataModel DeleteAllDataModel { get; }

    protected override async Task OnInitialize()
    {
        await UpdateScreen();
    }

    public async Task On(VistaSoftConfigChangedNotification notification)
    {
        await UpdateScreen();
    }

    public async Task On(SetupStateChangedNotification notification)
    {
        await UpdateScreen();
    }

    private async Task UpdateScreen()
    {
        var setupStatus = await Sender.Send(new GetSetupStatusRequest());

        // Login state comes only from the email, so a null or empty email reads as logged out even
        // when the other fields carry values.
        IsLoggedIn = setupStatus.Email.IsNotNullOrEmpty();
        Email = setupStatus.Email;
        AccountDetailsUri = setupStatus.AccountDetailsUri;
        HasCloudData = setupStatus.HasCloudData;
        NotifyChanges();
    }

    private async Task<string> Unlink(string redirectUri)
    {
        return await Sender.Send(new UnlinkFromLordatecIdRequest(redirectUri));
    }

    private async Task<string> PrepareConfirmation(string arg)
    {
        var result = await Sender.Send(new PrepareAllDataDeletionRequest { RedirectUri = arg });

        return result.ConfirmationUrl;
    }
}
