using Lordatec.CloudDrive.Agent.Service.Home;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Microsoft.AspNetCore.WebUtilities;
using static Lordatec.CloudDrive.Agent.Service.Tests.SetupTests;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// The account menu of a linked agent against the sign-in and cloud stand-ins.
/// </summary>
[Collection(nameof(StandIns))]
public sealed class AccountMenuTests(StandIns standIns)
{
    /// <summary>
    /// Given to the models as their dialog handler; it also keeps the titles of the dialogs shown,
    /// which the second test checks.
    /// </summary>
    private readonly Answers _user = new();

    [Fact]
    public async Task UnlinkDeprovisionsEndsTheSessionAndReturnsToSetup()
    {
        using var agent = standIns.Service(standIns.VistaSoft());
        var email = standIns.NewUser();
        await Link(agent, email);
        var menu = await Screen<AccountMenuScreen>(agent);
        // Redirects are not followed so the end-session reply's Location header can be compared at
        // the end.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        Assert.Equal(standIns.SignIn + "/account", menu.AccountDetailsUri);
        Assert.True((await http.GetAsync(menu.AccountDetailsUri)).IsSuccessStatusCode);

        string? logout = null;
        menu.UnlinkModel.ShowDialogs = _user;
        // The callback only records the logout URL, where a browser would navigate to it.
        await menu.UnlinkModel.Unlink(IndexUri, url => logout = url);

        Assert.False((bool)(await standIns.CloudAccount(email))!["provisioned"]!);
        Assert.StartsWith(standIns.SignIn + "/endsession?", logout);
        Assert.Equal(new Uri(IndexUri), (await http.GetAsync(logout)).Headers.Location);
        Assert.Equal(IndexScreen.RedirectTarget.Setup, (await Screen<IndexScreen>(agent)).Target);
        // AlreadyLoggedIn being false after InitializeSetup shows the sign-in session really
        // ended.
        var setup = await Screen<SetupScreen>(agent, new() { ["SsoCompleteUri"] = IndexUri + "sso-complete", ["IndexUri"] = IndexUri });
        await setup.InitializeSetup(_ => { });
        Assert.False(setup.AlreadyLoggedIn);
    }

    [Fact]
    public async Task DeleteAllDataAsksToSignInAgainAndDeletesTheAccountsData()
    {
        using var agent = standIns.Service(standIns.VistaSoft());
        var email = standIns.NewUser();
        await Link(agent, email);
        var menu = await Screen<AccountMenuScreen>(agent);
        Assert.True(menu.HasCloudData);

        string? confirmation = null;
        menu.DeleteAllDataModel.ShowDialogs = _user;
        await menu.DeleteAllDataModel.DeleteAllData(IndexUri + "deletion-confirmed", url => confirmation = url);
        Assert.Contains("max_age=0", confirmation);
        var back = await StandIns.SignInAsync(confirmation!, email);
        var query = QueryHelpers.ParseQuery(new Uri(back).Query);
        var deletion = await Screen<DeletionConfirmedScreen>(agent, new()
        {
            ["FullUrl"] = back, ["State"] = query["state"].ToString(), ["RedirectUri"] = IndexUri + "setup",
            ["DeletionUid"] = Guid.Parse(query["deletion_uid"].ToString())
        });
        var restarted = false;
        deletion.ShowDialogs = _user;
        // Replaced by a flag so the test can see the restart was asked for.
        deletion.RestartUi = () => restarted = true;
        await deletion.StartAsync();

        Assert.Null(await standIns.CloudAccount(email));
        Assert.Contains(_user.Titles, title => title!.Contains("Deletion of data completed"));
        Assert.True(restarted);
        Assert.False((await Screen<AccountMenuScreen>(agent)).HasCloudData);
    }
}
