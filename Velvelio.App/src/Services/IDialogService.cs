/*
 * Abstracts user dialogs: message boxes by severity, a yes/no question, and open and save file
 * pickers.
 */
using System.Diagnostics.CodeAnalysis;

namespace Velvelio.App.Services
{
    public interface IDialogService
    {
        void ShowSuccess(string message, string title);
        void ShowError(string message, string title);
        void ShowInfo(string message, string title);
        void ShowWarning(string message, string title);

        bool Ask(string question, string title);

        /// <summary>
        /// Returns false when no file is chosen, in which case path may be null, as
        /// MaybeNullWhen(false) declares.
        /// </summary>
        bool GetOpenFileDialog(string title, string filter, [MaybeNullWhen(false)] out string path);
        bool GetSaveFileDialog(string title, string filter, string defaultFileName, [MaybeNullWhen(false)] out string path);
    }
}
