/*
 * Abstracts clipboard writes, with separate methods for CSV text and plain strings.
 */
namespace Velvelio.App.Services
{
    public interface IClipboardService
    {
        void CopyCsvToClipboard(string csv);
        void CopyStringToClipboard(string text);
    }
}
