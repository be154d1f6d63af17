// Stand-in for the native share sheet (NativeShare plugin): what would be shared is recorded in
// Shared and printed.
using System.Collections.Generic;

public class NativeShare
{
    /// <summary>Each share: its text, then the file, if any.</summary>
    public static List<string> Shared = new List<string>();

    string text = string.Empty;
    string file;

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public NativeShare AddFile(string filePath)
    {
        file = filePath;
        return this;
    }

    public void Share()
    {
        string shared = file == null ? text : text + " [" + file + "]";
        Shared.Add(shared);
        System.Console.WriteLine("Share: " + shared);
    }
}
