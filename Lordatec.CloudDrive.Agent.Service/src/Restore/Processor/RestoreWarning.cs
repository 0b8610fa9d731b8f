/*
 * Base for non-fatal restore warnings, each of which supplies its own user message.
 */
namespace Lordatec.CloudDrive.Agent.Service.Restore.Processor
{
    public abstract class RestoreWarning
    {
        public abstract string GetMessage();
    }
}
