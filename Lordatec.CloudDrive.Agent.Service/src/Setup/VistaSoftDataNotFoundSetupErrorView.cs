using Lordatec.Framework.Presentation.Razor;

namespace Lordatec.CloudDrive.Agent.Service.Setup;

public partial class VistaSoftDataNotFoundSetupErrorView : View<VistaSoftDataNotFoundSetupError>
{
}
