/*
 * Prints a document given as raw bytes, under a file name.
 */
namespace Velvelio.App.Services.Printing
{
    public interface IPrintService
    {
        void Print(byte[] document, string filename);
    }
}
