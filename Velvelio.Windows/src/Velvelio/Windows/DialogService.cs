/*
 * Shows HandyControl message boxes and the standard Win32 open and save dialogs for the app's
 * dialog interface. The file methods return true with the chosen path, or false with an empty path
 * when the user cancels.
 */
using HandyControl.Controls;

using Microsoft.Win32;

using Velvelio.App.Services;

using System.Windows;
using MessageBox = HandyControl.Controls.MessageBox;

namespace Velvelio.Windows;

internal class DialogService : IDialogService
{
    public void ShowError(string message, string title)
    {
        MessageBox.Error(message, title);
    }

    public void ShowWarning(string message, string title)
    {
        MessageBox.Warning(message, title);
    }

    public void ShowInfo(string message, string title)
    {
        MessageBox.Info(message, title);
    }

    public void ShowSuccess(string message, string title)
    {
        MessageBox.Success(message, title);
    }

    public bool Ask(string question, string title)
    {
        // Only an explicit Yes returns true. No, or closing the box, returns false.
        return MessageBox.Show(question, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None) == MessageBoxResult.Yes;
    }

    public bool GetOpenFileDialog(string title, string filter, out string path)
    {
        var dialog = new OpenFileDialog()
        {
            Title = title,
            Filter = filter,
        };

        // ShowDialog returns a nullable bool, so null is treated as a cancel along with false.
        if (dialog.ShowDialog() == true)
        {
            path = dialog.FileName;
            return true;
        }
        else
        {
            path = "";
            return false;
        }
    }

    public bool GetSaveFileDialog(string title, string filter, string defaultFileName, out string path)
    {
        var dialog = new SaveFileDialog()
        {
            Title = title,
            Filter = filter,
            FileName = defaultFileName
        };

        // The default file name only prefills the box, so the returned path is whatever the user
        // confirms.
        if (dialog.ShowDialog() == true)
        {
            path = dialog.FileName;
            return true;
        }
        else
        {
            path = "";
            return false;
        }
    }
}
