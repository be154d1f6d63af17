// Starts the game at MainScreen and plays it from typed commands, one per line:
// tap NAME, drag A B C, wait SECONDS, back, player NAME, quit. Options: --extra KEY=VALUE (the
// intent's extras, as the instant game passes them).
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // The i + 1 bound means a trailing "--extra" with no value after it is ignored. ++i
        // consumes the value so it isn't read as an option.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--extra")
            {
                // The limit of 2 keeps later '=' signs in the value: "a=b=c" gives key "a" and
                // value "b=c". A pair without '=' gets an empty value.
                string[] pair = args[++i].Split('=', 2);
                Phone.Extras[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }
        }
        GameHost.Start();
        // The starting screen is printed before any command is read.
        Console.Write(GameHost.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines are skipped entirely, with no echo and no screen.
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            string said = null;
            switch (words[0])
            {
                case "tap":
                    said = words.Length > 1 ? GameHost.Tap(words[1]) : "tap NAME";
                    break;
                case "drag":
                    // The range passes every word after "drag" as one letter each.
                    said = words.Length > 1 ? GameHost.Drag(words[1..]) : "drag A B C";
                    break;
                case "wait":
                    float seconds;
                    // Invariant culture makes "0.5" parse the same on any locale.
                    if (words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) Player.Run(seconds);
                    else said = "wait SECONDS";
                    break;
                case "back":
                    GameHost.Back();
                    break;
                case "player":
                    if (words.Length > 1) GameHost.SwitchPlayer(words[1]);
                    else said = "player NAME";
                    break;
                case "quit":
                    // Quit ends at once, without a final screen.
                    return;
                default:
                    said = "commands: tap NAME, drag A B C, wait SECONDS, back, player NAME, quit";
                    break;
            }
            if (said != null) Console.WriteLine(said);
            // A screen follows every non-blank command, including unknown ones and those that only
            // printed their usage.
            Console.Write(GameHost.Screen());
        }
    }
}
