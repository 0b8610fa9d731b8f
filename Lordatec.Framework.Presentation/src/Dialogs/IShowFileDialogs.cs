/*
 * Contract for file dialogs: opening returns the chosen files, and saving returns success plus a
 * stream or file name and the chosen extension.
 */
using System;
using System.IO;

namespace Lordatec.Framework.Presentation.Dialogs
{
    public interface IShowFileDialogs
    {
        FileInfo[] ShowOpenDialog(OpenFileDialogArguments arguments);

        bool ShowSaveDialog(string defaultExt, string defaultFileName, int filterIndex, string filter, out Stream stream, out String selectedExt);

        bool ShowSaveFileDialog(string defaultExt, string defaultFileName, int filterIndex, string filter, out String outputFilename, out String selectedExt);
    }
}
