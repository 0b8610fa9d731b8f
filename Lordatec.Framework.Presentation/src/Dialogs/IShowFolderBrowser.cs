/*
 * Asks asynchronously for a folder, optionally starting at a given path.
 */
using System.Threading.Tasks;

namespace Lordatec.Framework.Presentation.Dialogs
{
    public interface IShowFolderBrowser
    {
        Task<string?> ShowFolderBrowserAsync(string? initialPath = null);
    }
}
