// The example: opens the game's scene in the engine stand-in and plays the player's part, one command a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Example
{
    public static void Main()
    {
        EngineHost.RealTime = true;
        OpenScene();
        EngineHost.Frames(5);
        string line;
        // Execute has already closed the host whenever it returns false, so returning here skips a
        // second Close. Only the end of input reaches the Close below.
        while ((line = Console.ReadLine()) != null)
        {
            if (!Execute(line, Console.Out)) return;
        }
        EngineHost.Close();
    }

    // What the scene held: an orthographic main camera and the game's object.
    public static void OpenScene()
    {
        var camera = new GameObject("Main Camera", typeof(Camera));
        camera.transform.position = new Vector3(0, 0, -10);
        // An orthographic size of 5 makes the view 10 world units tall. The camera at z = -10
        // looks toward +z at the 2D scene.
        camera.GetComponent<Camera>().orthographicSize = 5;
        // The class shares its namespace's name, so it is written qualified.
        new GameObject("EmberGrove", typeof(EmberGrove.EmberGrove));
    }

    // Runs one command; false when the program should end.
    public static bool Execute(string line, TextWriter output)
    {
        // RemoveEmptyEntries keeps repeated spaces from making empty words. A blank line does
        // nothing and keeps the loop going.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        try
        {
            switch (words[0])
            {
                case "frames":
                    // A missing argument throws IndexOutOfRangeException and a bad number throws
                    // FormatException. The filter below reports both.
                    EngineHost.Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "press":
                    // Keys joined by "+" are down in the same frames.
                    foreach (string key in words[1].Split('+')) EngineHost.Press(key);
                    EngineHost.Frames(2);
                    break;
                case "hold":
                    // Example: "hold a+d 30" holds both keys for 30 frames and runs those 30
                    // frames.
                    int n = int.Parse(words[2], CultureInfo.InvariantCulture);
                    foreach (string key in words[1].Split('+')) EngineHost.Hold(key, n);
                    EngineHost.Frames(n);
                    break;
                case "scroll":
                    // The wheel turns over the pointer's last point.
                    EngineHost.Scroll(Coordinate(words[1]));
                    EngineHost.Frames(2);
                    break;
                case "click":
                case "rclick":
                    // Both clicks take x and y. Only the bool tells the right button from the
                    // left.
                    EngineHost.Click(Coordinate(words[1]), Coordinate(words[2]), words[0] == "rclick");
                    EngineHost.Frames(2);
                    break;
                case "drag":
                    EngineHost.Drag(Coordinate(words[1]), Coordinate(words[2]), Coordinate(words[3]), Coordinate(words[4]), 20);
                    EngineHost.Frame();
                    break;
                case "type":
                    // "\b" in the text deletes one character.
                    EngineHost.Type(line.Trim().Substring(4).TrimStart().Replace("\\b", "\b"));
                    EngineHost.Frame();
                    break;
                // "pad" with no second word, or any other second word, falls through to unknown
                // command.
                case "pad" when words.Length > 1 && words[1] == "connect":
                    EngineHost.ConnectPad();
                    EngineHost.Frame();
                    break;
                case "pad" when words.Length > 1 && words[1] == "disconnect":
                    EngineHost.DisconnectPad();
                    EngineHost.Frame();
                    break;
                case "show":
                    Show(output);
                    break;
                case "quit":
                    EngineHost.Close();
                    return false;
                default:
                    output.WriteLine("unknown command: " + line.Trim());
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            output.WriteLine("error: " + e.Message);
        }
        // Checked after every command, failed ones included, so a quit the game asks for ends the
        // loop.
        if (!EngineHost.QuitRequested) return true;
        EngineHost.Close();
        return false;
    }

    // What the last frame drew, top to bottom, then the camera's position.
    static void Show(TextWriter output)
    {
        // Elements that share a y are ordered by x.
        foreach (Drawn d in EngineHost.Screen.OrderBy(d => d.Rect.y).ThenBy(d => d.Rect.x))
        {
            string at = " @" + Number(d.Rect.x) + "," + Number(d.Rect.y) + "," + Number(d.Rect.width) + "," + Number(d.Rect.height);
            string text = (d.Text ?? "").Replace("\n", "\\n");
            string off = d.Enabled ? "" : " (disabled)";
            // Newlines were escaped above to keep one output line per element. Kinds other than
            // these four print nothing, and labels never show the disabled mark.
            if (d.Kind == "label") output.WriteLine("label \"" + text + "\"" + at);
            else if (d.Kind == "button") output.WriteLine("[button " + text + "]" + off + at);
            else if (d.Kind == "field") output.WriteLine("field \"" + text + "\"" + off + at);
            else if (d.Kind == "slider") output.WriteLine("slider " + text + off + at);
        }
        Camera camera = Camera.main;
        // When Camera.main gives null, the camera line is left out.
        if (camera != null) output.WriteLine("camera @" + Number(camera.transform.position.x) + "," + Number(camera.transform.position.y));
    }

    static float Coordinate(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Prints at most two decimals and drops trailing zeros: 4 gives "4", 2.5 gives "2.5" and 1.237
    /// gives "1.24". The invariant culture keeps the dot, just as Coordinate parses it.
    /// </summary>
    static string Number(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
}
