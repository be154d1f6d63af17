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

    /// <summary>A path with no file is not attached, as on the phone.</summary>
    public NativeShare AddFile(string filePath)
    {
        if (!System.IO.File.Exists(filePath))
        {
            System.Console.WriteLine("Share: no file at " + filePath + ", not attached");
            return this;
        }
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
