/*
 * Carries what the UI needs to report a subscription problem: the URL where a subscription can be
 * acquired and the non-active status that caused the problem. Check.Argument rejects an Active
 * status, so the model is only built for a failed subscription.
 */
using Lordatec.CloudDrive.Agent.Service.LordatecId;
using Lordatec.Framework.Presentation;
using AgentSubscriptionStatus = Lordatec.CloudDrive.Agent.Service.LordatecId.AgentSubscriptionStatus;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public sealed class SubscriptionIssueModel : DataModel
{
  public SubscriptionIssueModel(string acquireSubscriptionUrl, AgentSubscriptionStatus subscriptionStatus)
  {
    Check.Argument(subscriptionStatus != AgentSubscriptionStatus.Active, "Subscription may not be active!");

    AcquireSubscriptionUrl = acquireSubscriptionUrl;
    FailedSubscriptionStatus = subscriptionStatus;
  }

  public string AcquireSubscriptionUrl { get; }
  public AgentSubscriptionStatus FailedSubscriptionStatus { get; }
}
