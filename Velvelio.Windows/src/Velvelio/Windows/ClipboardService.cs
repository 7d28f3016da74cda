/*
 * Puts CSV or plain text on the WPF clipboard, tagged with the matching data format.
 */
using Velvelio.App.Services;
using System.Windows;

namespace Velvelio.Windows;

internal class ClipboardService : IClipboardService
{
    public void CopyCsvToClipboard(string csv)
    {
        Clipboard.SetText(csv, TextDataFormat.CommaSeparatedValue);
    }
    public void CopyStringToClipboard(string text)
    {
        Clipboard.SetText(text, TextDataFormat.Text);
    }
}
