// The console host of the game: it does the Unity player's part and no more. It picks the PlayerPrefs file, points
// the time server at this machine, loads StartScene, then reads one command a line, runs 2 game seconds after each
// and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // Encodes output as UTF-8 with no byte-order mark, and AutoFlush pushes each write out at
        // once so Japanese screen text reaches a pipe line by line.
        var stdout = new StreamWriter(Console.OpenStandardOutput(), new System.Text.UTF8Encoding(false)) { AutoFlush = true };
        return Run(args, Console.In, stdout);
    }

    /// <summary>
    /// Reads commands until input.ReadLine returns null, then calls Host.Quit and returns 0. The
    /// quit command calls Host.Quit itself and returns early.
    /// </summary>
    public static int Run(string[] args, TextReader input, TextWriter output)
    {
        string prefs = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-playerprefs.txt");
        Host.Reset(prefs);
        Host.LoadSceneNow("StartScene");
        GameManager.Instance.ntpServerName = "127.0.0.1";
        Host.RunSeconds(2);
        output.Write(Host.Print());
        // Buttons of the last printed screen. "click #n" indexes this list from 1, so "#1" is
        // shown[0]. It is refreshed only after a command runs without error.
        List<Button> shown = Host.Buttons();

        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with // are skipped without being echoed.
            if (line.Length == 0 || line.StartsWith("//")) continue;
            output.WriteLine("> " + line);
            // A count of 3 keeps everything after the second word in p[2], so "type name hello
            // world" gives p[2] = "hello world". RemoveEmptyEntries collapses repeated spaces.
            string[] p = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (p[0])
                {
                    case "click":
                        // "#0" gives index -1, and the list then throws
                        // ArgumentOutOfRangeException, which is an ArgumentException and is caught
                        // below.
                        if (p[1].StartsWith("#")) Host.Click(shown[int.Parse(p[1].Substring(1)) - 1]);
                        else Host.Click(p[1], p.Length > 2 ? int.Parse(p[2]) : 1);
                        break;
                    case "type": Host.TypeText(p[1], p.Length > 2 ? p[2] : string.Empty); break;
                    case "toggle": Host.Toggle(p[1]); break;
                    case "select": Host.Select(p[1], int.Parse(p[2])); break;
                    // Takes the trimmed line after the three letters of "gui", so a label
                    // containing spaces passes through whole.
                    case "gui": Host.PressGui(line.Substring(3).Trim()); break;
                    case "tap": Host.Tap(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f); break;
                    // InvariantCulture makes "0.5" parse with a dot whatever the machine's locale.
                    case "wait": Host.RunSeconds(float.Parse(p[1], CultureInfo.InvariantCulture)); break;
                    case "quit": Host.Quit(); return 0;
                    default: output.WriteLine("unknown command: " + p[0]); continue;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                // A failed command prints its message and skips the game-time run and reprint, so
                // shown keeps the previous screen's buttons.
                output.WriteLine("! " + e.Message);
                continue;
            }
            Host.RunSeconds(2);
            output.Write(Host.Print());
            shown = Host.Buttons();
        }
        Host.Quit();
        return 0;
    }
}
