/*
 * Drives the first-run linking flow. PrepareAuthorisation calls InitializeSetup, which requests an
 * SSO login; if the user is not yet logged in it navigates to the login URL or, when there is
 * none, shows a warning. If already logged in, it checks the account state and subscription, then
 * offers key creation or key selection; the key model's callback runs ContinueSetup to provision
 * the agent. _provisioningState holds one state at a time, exposed through the boolean properties.
 * Failures show a dialog and then navigate to the logout URL.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework.Presentation.Dialogs;
using Microsoft.Extensions.Options;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public sealed class SetupScreen : Screen
{
  private readonly IOptions<LordatecPayOptions> _lordatecPayOptions;

  public SetupScreen(ISendRequest sender, IOptions<LordatecPayOptions> lordatecPayOptions)
    : base(sender)
  {
    _lordatecPayOptions = lordatecPayOptions;

    StartChangeTracking();
  }

  /// <summary>
  /// This must be set before any warning path runs, because it is used without a null check.
  /// </summary>
  public IShowDialogs? ShowDialogs { private get; set; }

  private enum ProvisioningState
  {
    None,
    SelectingKey,
    NoActiveSubscription,
    ProvisionSucceeded,
    ProvisionFailed
  }

  private ProvisioningState _provisioningState;
  public bool ProvisioningFailed => _provisioningState == ProvisioningState.ProvisionFailed;
  public bool ProvisioningSucceeded => _provisioningState == ProvisioningState.ProvisionSucceeded;
  public bool IsSelectingKey => _provisioningState == ProvisioningState.SelectingKey;
  public bool NotActiveSubscriptionAvailable => _provisioningState == ProvisioningState.NoActiveSubscription;
  public SubscriptionIssueModel? SubscriptionIssue { get; private set; }

  public object? KeySelector { get; private set; }
  public string? LogoutUrl { get; private set; }
  public string? Details { get; private set; }

  public bool AlreadyLoggedIn { get; private set; }
  public bool IsProvisioning { get; private set; }
  public bool IsPreparingAuthorisation { get; private set; }

  public string? LoginUrl { get; private set; }

  public async Task PrepareAuthorisation(Action<string> navigateTo)
  {
    // This may only run while not logged in, since a logged-in flow is handled entirely inside
    // InitializeSetup.
    Check.State(!AlreadyLoggedIn);

    IsPreparingAuthorisation = true;

    NotifyChanges();

    try
    {
      await InitializeSetup(navigateTo);

      // When already logged in, InitializeSetup has already chosen the key selector, a
      // subscription issue or an error, so no navigation happens here.
      if (AlreadyLoggedIn)
      {
        return;
      }

      if (LoginUrl != null)
      {
        navigateTo(LoginUrl);

        return;
      }

      // A null LoginUrl when not logged in means the login could not be prepared.
      await ShowDialogs.Warning(
          title: Nls["Failure during user authentication"],
          message: Nls["Failed to connect to the Dürr Dental authentication service. Please try to link to Dürr Dental ID later."],
          buttonCaption: Nls["OK"]);
    }
    finally
    {
      // The finally block clears the busy flag and refreshes the UI even if a request or dialog
      // throws.
      IsPreparingAuthorisation = false;

      NotifyChanges();
    }
  }

  protected override Task OnInitialize()
  {
    return Task.CompletedTask;
  }

  public async Task InitializeSetup(Action<string> navigateTo)
  {
    var prepareLoginResponse = await Sender
      .Send(new PrepareLoginRequest(GetParameter<string>("SsoCompleteUri")));

    AlreadyLoggedIn = prepareLoginResponse.Result == PrepareLoginResult.AlreadyLoggedIn;
    LoginUrl = prepareLoginResponse.SsoUrl;

    if (AlreadyLoggedIn)
    {
      var accountStateResponse = await Sender
        .Send(new GetAccountStateRequest {IndexUri = GetParameter<string>("IndexUri")});

      LogoutUrl = accountStateResponse.LogoutUrl;
      Details = accountStateResponse.ErrorDetails;

      if (accountStateResponse.WasSuccess)
      {
        // A successful response is trusted to carry a status; an inactive subscription stops the
        // flow before any key is chosen.
        if (SetSubscriptionIssue(accountStateResponse.SubscriptionStatus!.Value))
        {
          return;
        }

        _provisioningState = ProvisioningState.SelectingKey;

        // An empty recipient key means the account has no key yet, so one is created; otherwise
        // SelectKeyModel checks the user's file against it. Both call ContinueSetup with the same
        // navigateTo when they finish.
        KeySelector = accountStateResponse.RecipientPublicKey.IsNullOrEmpty()
          ? new CreateKeyModel(Sender, () => ContinueSetup(navigateTo))
          : new SelectKeyModel(Sender, accountStateResponse.RecipientPublicKey, () => ContinueSetup(navigateTo));
      }
      else
      {
        await SetLinkingError(navigateTo, accountStateResponse.ErrorDetails);
      }
    }
  }

  private async Task ContinueSetup(Action<string> navigateTo)
  {
    IsProvisioning = true;
    // Clearing KeySelector hides the key UI while provisioning runs.
    KeySelector = null;

    NotifyChanges();

    try
    {
      var provisionResponse = await Sender
        .Send(new ProvisionAgentRequest {IndexUri = GetParameter<string>("IndexUri")});

      LogoutUrl = provisionResponse.LogoutUrl;
      Details = provisionResponse.ErrorDetails;

      if (provisionResponse.WasSuccess)
      {
        // Provisioning can still report an inactive subscription, which takes precedence over
        // success.
        if (SetSubscriptionIssue(provisionResponse.SubscriptionStatus!.Value))
        {
          return;
        }

        _provisioningState = ProvisioningState.ProvisionSucceeded;
      }
      else
      {
        await SetLinkingError(navigateTo, provisionResponse.ErrorDetails);
      }
    }
    finally
    {
      IsProvisioning = false;

      NotifyChanges();
    }
  }

  /// <summary>
  /// Returns true after switching to NoActiveSubscription and building the issue model; for Active
  /// it clears any earlier issue and returns false, so the caller goes on.
  /// </summary>
  private bool SetSubscriptionIssue(AgentSubscriptionStatus subscriptionStatus)
  {
    if (subscriptionStatus != AgentSubscriptionStatus.Active)
    {
      _provisioningState = ProvisioningState.NoActiveSubscription;
      SubscriptionIssue = new SubscriptionIssueModel(_lordatecPayOptions.Value.Url, subscriptionStatus);

      return true;
    }

    SubscriptionIssue = null;

    return false;
  }

  private async Task SetLinkingError(Action<string> navigateTo, string? technicalDetails = default)
  {
    // The failed state is published before the dialog, so the UI shows failure while the warning
    // is open.
    _provisioningState = ProvisioningState.ProvisionFailed;

    NotifyChanges();

    await ShowDialogs.Warning(
        title: Nls["Failed to link to Dürr Dental ID"],
        message: Nls["Login successful, but linking to cloud failed."],
        buttonCaption: Nls["Continue"],
        technicalDetails: technicalDetails);

    // Navigation to the logout URL happens only after the warning task completes.
    navigateTo(LogoutUrl);
  }
}
