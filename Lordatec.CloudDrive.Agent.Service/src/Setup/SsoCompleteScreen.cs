/*
 * Screen that finishes linking when the SSO redirect returns. OnStart marks linking as in progress
 * and calls CompleteSetup, which sends the State, FullUrl and RedirectUri parameters in a
 * CompleteLoginRequest and maps the result to success or failure. On failure, SetLinkingError
 * shows a warning with technical details and then navigates to the logout URL through NavigateTo,
 * which the UI must assign beforehand.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.CloudDrive.Agent.Service.UI;
using Lordatec.CloudDrive.Common.UnitOfWork;
using Lordatec.Framework.Presentation.Dialogs;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public sealed class SsoCompleteScreen : Screen
{
  private enum LinkingState
  {
    None,
    IsLinking,
    LinkingSucceeded,
    LinkingFailed
  }

  public SsoCompleteScreen(ISendRequest sender) : base(sender)
  {
  }

  public bool IsLinking => _linkingState == LinkingState.IsLinking;
  public bool LinkingFailed => _linkingState == LinkingState.LinkingFailed;

  public bool LinkingSucceeded => _linkingState == LinkingState.LinkingSucceeded;

  public IShowDialogs? ShowDialogs { private get; set; }

  private LinkingState _linkingState;
  public string? Message { get; private set; }
  public string? Details { get; private set; }
  public string? LogoutUrl { get; private set; }

  public Action<string>? NavigateTo { get; set; }

  protected override Task OnInitialize()
  {
    return Task.CompletedTask;
  }

  protected override async Task OnStart()
  {
    _linkingState = LinkingState.IsLinking;

    NotifyChanges();

    await CompleteSetup();
  }

  private async Task CompleteSetup()
  {
    var state = GetParameter<string>("State");
    var fullUrl = GetParameter<string>("FullUrl");
    var redirectUri = GetParameter<string>("RedirectUri");

    var response = await Sender
      .Send(new CompleteLoginRequest(state, fullUrl, redirectUri));

    LogoutUrl = response.LogoutUrl;
    // The exception text is the default technical detail; some result branches below override it.
    Details = response.Exception?.ToString();

    switch (response.Result)
    {
      case CompleteLoginResult.Success:

        _linkingState = LinkingState.LinkingSucceeded;

        NotifyChanges();

        break;

      case CompleteLoginResult.OtherLoginError:

        // The provider's error description, when present, replaces the exception text.
        Details = response.ErrorDescription ?? Details;

        await SetLinkingError(
          Nls["Login failed with error '{0}'.", response.Error],
          response.ErrorDescription ?? Details);

        break;

      case CompleteLoginResult.EmailAddressUndefinedOrNotVerified:

        await SetLinkingError(
          Nls["This account is not valid as its email address is undefined or not yet verified."],
          response.Exception?.ToString()
        );

        break;

      default:
        // A result value not handled here throws instead of leaving the screen in the linking
        // state.
        throw new ArgumentOutOfRangeException();
    }
  }

  private async Task SetLinkingError(string message, string? technicalDetails = default)
  {
    // The failed state is set without notifying, so the UI only sees it together with Message
    // after navigation.
    _linkingState = LinkingState.LinkingFailed;

    await ShowDialogs.Warning(
        title: Nls["Failed to link to Dürr Dental ID"],
        message: message ?? string.Empty,
        buttonCaption: Nls["Continue"],
        technicalDetails: technicalDetails);

    // This is checked only after the dialog, so a missing NavigateTo is detected once the user has
    // seen the warning.
    Check.State(NavigateTo != null, "Navigation was not set by UI");

    NavigateTo(LogoutUrl!);

    Message = message;

    NotifyChanges();
  }
}
