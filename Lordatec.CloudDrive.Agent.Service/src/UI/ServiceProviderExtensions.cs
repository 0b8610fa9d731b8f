using Lordatec.Framework.Common.Validation;
using Lordatec.Framework.Presentation;

namespace Lordatec.CloudDrive.Agent.Service.UI;

public static class ServiceProviderExtensions
{
    /// <summary>
    /// Connects the presentation models to the services of the user interface: every edit model
    /// validates through the container's validator, so this runs before the first screen is built.
    /// </summary>
    public static IServiceProvider UseAgentUserInterface(this IServiceProvider services)
    {
        EditModel.Validator = services.GetRequiredService<IValidate>();
        return services;
    }
}
