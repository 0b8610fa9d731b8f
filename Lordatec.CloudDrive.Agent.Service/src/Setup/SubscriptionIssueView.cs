/*
 * Picks the message text, looked up through Nls, for a failed subscription check: one text when
 * there is no subscription and another when the status is unknown. Any other status throws
 * InvalidOperationException when Message is read, so the view handles only these two values.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.Framework.Presentation.Razor;

using Microsoft.AspNetCore.Components;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public partial class SubscriptionIssueView : View<SubscriptionIssueModel>
{
    string Message => Model.FailedSubscriptionStatus switch
    {
        AgentSubscriptionStatus.None => Nls["You have no Cloud Drive subscription yet. You can acquire one here:"],
        AgentSubscriptionStatus.Unknown => Nls["The status of the Cloud Drive subscription could not be determined. If you have one, please retry the check later. Otherwise you can acquire a subscription here:"],
        _ => throw new InvalidOperationException("Unexpected subscription status.")
    };


    [Inject]
    NavigationManager Nav { get; set; } = default!;
}
