using System;
using System.Diagnostics;
using System.IO;
using Velvelio.App.Services.Printing;

class PrintService : IPrintService
{
    public void Print(byte[] document, string filename)
    {
        // Files go under a ZenroVel folder in the user's Documents; an existing file of the same
        // name is overwritten.
        var appPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZenroVel");
        var filePath = Path.Combine(appPath, filename);

        if (!Directory.Exists(appPath))
        {
            Directory.CreateDirectory(appPath);
        }

        File.WriteAllBytes(filePath, document);

        Process.Start(@"explorer.exe", $"\"{filePath}\"");
    }
}
