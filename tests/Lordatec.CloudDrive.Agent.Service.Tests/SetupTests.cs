/*
 * Drives the agent's setup flow end to end against the shared StandIns fixture. Each test builds a
 * ServiceHarness, resolves screens through Screen, and walks the sign-in round trip with SignIn.
 * That round trip goes from the setup screen's login URL to the sign-in service and back through
 * SsoCompleteScreen to a fresh SetupScreen. Link extends SignIn by creating and downloading a key,
 * so a test that needs an already linked account calls Link on one installation before signing in
 * on another. Answers is a scripted IShowDialogs that records every dialog title and returns fixed
 * replies.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;
using System.Text;
using Lordatec.CloudDrive.Agent.Service.Home;
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.Setup;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.Framework.Presentation.Dialogs;
using Lordatec.Framework.Presentation.Razor.PresentationBinding;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;

namespace Lordatec.CloudDrive.Agent.Service.Tests;

/// <summary>
/// xUnit gives every class marked [Collection(nameof(StandIns))] one shared StandIns instance and
/// runs those classes one after another rather than in parallel.
/// </summary>
[CollectionDefinition(nameof(StandIns))]
public sealed class StandInsCollection : ICollectionFixture<StandIns>;

/// <summary>
/// The setup page's jobs against the sign-in and cloud stand-ins: linking to the ID, provisioning,
/// the encryption key and the VistaSoft checks.
/// </summary>
[Collection(nameof(StandIns))]
public sealed class SetupTests(StandIns standIns)
{
    /// <summary>
    /// Base address for every redirect URI the tests build, such as IndexUri + "sso-complete" and
    /// IndexUri + "setup".
    /// </summary>
    internal const string IndexUri = "https://127.0.0.1:7097/";

    [Fact]
    public async Task AccountWithoutSubscriptionGetsTheSubscriptionIssueWithThePayLink()
    {
        using var agent = standIns.Service(standIns.VistaSoft());
        // Before any sign-in, the index screen must send the user to setup.
        Assert.Equal(IndexScreen.RedirectTarget.Setup, (await Screen<IndexScreen>(agent)).Target);

        var setup = await SignIn(agent, "nosubscription@example.com");

        Assert.True(setup.NotActiveSubscriptionAvailable);
        Assert.Null(setup.KeySelector);
        Assert.Equal(AgentSubscriptionStatus.None, setup.SubscriptionIssue!.FailedSubscriptionStatus);
        // The pay link is expected to be the cloud's own address, as StandIns exposes it.
        Assert.Equal(standIns.Cloud, setup.SubscriptionIssue.AcquireSubscriptionUrl);
        Assert.Equal(typeof(SubscriptionIssueView), agent.Get<ViewLocator>().FindViewType(typeof(SubscriptionIssueModel)));
    }

    [Fact]
    public async Task CreatedKeyIsRegisteredWithTheCloudAndTheAgentProvisioned()
    {
        using var agent = standIns.Service(standIns.VistaSoft());
        var user = standIns.NewUser();

        // Link signs in a fresh user, creates the key and asserts provisioning, so the checks that
        // follow only look at what the cloud and the agent stored.
        var (pem, password) = await Link(agent, user);

        Assert.True((bool)(await standIns.CloudAccount(user))!["provisioned"]!);
        using var key = ECDiffieHellman.Create();
        key.ImportFromEncryptedPem(pem, password);
        var state = await agent.Send(new GetAccountStateRequest { IndexUri = IndexUri });
        // The agent's recipient public key must match the public half of the key recovered from
        // the downloaded encrypted PEM with its password.
        Assert.Equal(key.ExportSubjectPublicKeyInfo(), state.RecipientPublicKey);
    }

    [Fact]
    public async Task AnotherInstallationSelectsTheAccountsKeyAndOpensTheDashboard()
    {
        var vistaSoft = standIns.VistaSoft();
        var user = standIns.NewUser();
        string pem, password;
        // Both harnesses share one installation. The first is disposed after linking, so the
        // second starts as a new agent for an account that already has a key.
        using (var first = standIns.Service(vistaSoft))
            (pem, password) = await Link(first, user);
        using var agent = standIns.Service(vistaSoft);

        var setup = await SignIn(agent, user);
        // Because the account already has a key, setup offers SelectKeyModel instead of
        // CreateKeyModel.
        var selectKey = Assert.IsType<SelectKeyModel>(setup.KeySelector);
        selectKey.Password = password;
        // The PEM is supplied as if the user picked the downloaded file, using the same file name
        // CreateKeyModel gives it.
        await selectKey.OpenFile(CreateKeyModel.KeyPemFileName, new MemoryStream(Encoding.UTF8.GetBytes(pem)));
        await selectKey.Finish();

        Assert.Null(selectKey.ErrorMessage);
        Assert.True(setup.ProvisioningSucceeded);
        Assert.Equal(IndexScreen.RedirectTarget.Dashboard, (await Screen<IndexScreen>(agent)).Target);
    }

    [Theory]
    [InlineData("--too-old", typeof(VistaSoftVersionSetupErrorView))]
    [InlineData("--no-data", typeof(VistaSoftDataNotFoundSetupErrorView))]
    [InlineData("--encryption-defect", typeof(VistaSoftEncryptionSetupErrorView))]
    public async Task VistaSoftThatCannotBeBackedUpShowsItsSetupError(string variant, Type view)
    {
        using var agent = standIns.Service(standIns.VistaSoft(variant));

        var index = await Screen<IndexScreen>(agent);

        // Each installation variant must surface an initialization error whose view type maps to
        // the expected error view.
        Assert.Equal(view, agent.Get<ViewLocator>().FindViewType(index.InitializationError!.GetType()));
    }

    [Fact]
    public async Task SignInWithoutAnEmailAddressGetsTheEmailResult()
    {
        // The harness gets a null first argument and an ILordatecIdClient replaced through
        // configure, so login completion sees a principal that has no email claim.
        using var agent = new ServiceHarness(null, configure: services => services.AddSingleton<ILordatecIdClient>(new SignedInWithoutEmail()));

        // The state value is arbitrary, because SignedInWithoutEmail.ProcessResponseAsync ignores
        // its arguments.
        var response = await agent.Send(new CompleteLoginRequest("state", IndexUri + "sso-complete", IndexUri + "setup"));

        Assert.Equal(CompleteLoginResult.EmailAddressUndefinedOrNotVerified, response.Result);
    }

    /// <summary>
    /// An ID that signs the user in with a subject and no email address.
    /// </summary>
    private sealed class SignedInWithoutEmail : ILordatecIdClient
    {
        /// <summary>
        /// Returns the same emailless result for any URL and state.
        /// </summary>
        public Task<LoginResult> ProcessResponseAsync(string fullUrl, string state, CancellationToken cancellationToken = default) =>
            Task.FromResult<LoginResult>(new WithoutEmail());

        /// <summary>
        /// Every member other than ProcessResponseAsync throws NotSupportedException, so any call
        /// to them during this test surfaces as an exception.
        /// </summary>
        public Task<string> PrepareLoginAsync(string redirectUri, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<string> PrepareLoginAsync(Parameters parameters, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<string> PrepareLogoutAsync(string redirectUri, string idToken, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        private sealed class WithoutEmail : LoginResult
        {
            /// <summary>
            /// The principal carries only a "sub" claim, so there is no email address to read or
            /// verify.
            /// </summary>
            public override ClaimsPrincipal User => new(new ClaimsIdentity([new Claim("sub", "user-1")]));
        }
    }

    internal static async Task<T> Screen<T>(ServiceHarness agent, Dictionary<string, object>? parameters = null) where T : IScreen
    {
        // Each call resolves the screen from a newly created scope, so scoped services are not
        // shared between two screens. InitializeAsync receives null when no parameters are passed.
        var screen = agent.Services.CreateScope().ServiceProvider.GetRequiredService<T>();
        await screen.InitializeAsync(parameters);
        return screen;
    }

    /// <summary>
    /// The setup page's "Link to ..." through the sign-in stand-in and back to /sso-complete, then
    /// the setup page again, where the browser returns.
    /// </summary>
    internal static async Task<SetupScreen> SignIn(ServiceHarness agent, string email)
    {
        var parameters = new Dictionary<string, object> { ["SsoCompleteUri"] = IndexUri + "sso-complete", ["IndexUri"] = IndexUri };
        var setup = await Screen<SetupScreen>(agent, parameters);
        await setup.InitializeSetup(_ => { });
        // The returned URL is the redirect back to sso-complete, and the login state is taken from
        // its "state" query parameter.
        var back = await StandIns.SignInAsync(setup.LoginUrl!, email);
        var ssoComplete = await Screen<SsoCompleteScreen>(agent, new()
        {
            ["State"] = QueryHelpers.ParseQuery(new Uri(back).Query)["state"].ToString(), ["FullUrl"] = back, ["RedirectUri"] = IndexUri + "setup"
        });
        await ssoComplete.StartAsync();
        Assert.True(ssoComplete.LinkingSucceeded);

        // A second SetupScreen is built and initialized, as the browser's return to /setup would
        // do, so its properties reflect the account after linking. The first instance is
        // discarded.
        setup = await Screen<SetupScreen>(agent, parameters);
        await setup.InitializeSetup(_ => { });
        return setup;
    }

    /// <summary>
    /// Links an account with a subscription: the key is created, its PEM downloaded, and the agent
    /// provisioned.
    /// </summary>
    internal static async Task<(string Pem, string Password)> Link(ServiceHarness agent, string email)
    {
        var setup = await SignIn(agent, email);
        // A new account has no key yet, so setup must offer CreateKeyModel.
        var createKey = Assert.IsType<CreateKeyModel>(setup.KeySelector);
        createKey.Password = createKey.ConfirmPassword = "correct horse battery";
        // Execute is called once before and once after DownloadKey. Provisioning is only asserted
        // after the second call.
        await createKey.Execute();
        string? pem = null;
        // The download callback captures the PEM text instead of writing a file.
        await createKey.DownloadKey((_, content) => Task.FromResult(pem = content));
        await createKey.Execute();

        Assert.True(setup.ProvisioningSucceeded);
        return (pem!, createKey.Password);
    }
}

/// <summary>
/// The user's answers to the dialogs: Unlink (not Cancel), confirmed, OK.
/// </summary>
internal sealed class Answers : IShowDialogs
{
    public List<string?> Titles { get; } = [];

    public Task<T> Show<T>(IDialogModel<T> dialog)
    {
        Titles.Add(dialog.Title);
        // Question dialogs are answered No, confirm dialogs true, and any other dialog null.
        // Example: Show<bool> on a QuestionDialogModel gets QuestionDialogResult.No, which is not
        // a bool, so the result falls back to default, which is false.
        object? answer = dialog switch { QuestionDialogModel => QuestionDialogResult.No, ConfirmDialogModel => true, _ => null };
        return Task.FromResult(answer is T value ? value : default!);
    }
}
