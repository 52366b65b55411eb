using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Progress = EmberGrove.EmberGrove.Progress;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EmberGrove.Tests
{
    /// <summary>
    /// The game as the example joins it: its scene, its commands and what the screen shows.
    /// Each game has a data folder of its own; a second game may open the same folder again.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public readonly string Data;

        public Game(Progress save = null, string data = null)
        {
            Data = data ?? Path.Combine(Path.GetTempPath(), "embergrove-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("EMBERGROVE_DATA", Data);
            EngineHost.Reset();
            if (save != null) { PlayerPrefs.SetString("Grove.Save.v1", JsonUtility.ToJson(save)); PlayerPrefs.Save(); }
            Example.OpenScene();
            EngineHost.Frames(3);
        }

        /// <summary>A game past the start screen and the story, standing in the village.</summary>
        public static Game Started(Progress save = null)
        {
            var game = new Game(save ?? new Progress { storySeen = true });
            game.Do("click 640 347", "frames 2");
            return game;
        }

        /// <summary>True once a command ended the program.</summary>
        public bool Ended { get; private set; }

        public string Do(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands) { Assert.False(Ended, "the game has ended"); Ended = !Example.Execute(command, output); }
            return output.ToString();
        }

        public string Screen => Do("show");

        /// <summary>Clicks the button that shows this text.</summary>
        public void Press(string button)
        {
            Drawn found = EngineHost.Screen.FirstOrDefault(d => d.Kind == "button" && d.Enabled && d.Text.Contains(button));
            Assert.True(found != null, "no button " + button + " in\n" + Screen);
            Do("click " + (found.Rect.x + found.Rect.width / 2) + " " + (found.Rect.y + found.Rect.height / 2));
        }

        /// <summary>Steps frames until the screen shows the text, as an awaited reply arrives.</summary>
        public string Until(string text, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            string screen = Screen;
            while (!screen.Contains(text) && clock.Elapsed.TotalSeconds < seconds) { Thread.Sleep(10); Do("frames 6"); screen = Screen; }
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>Clicks the n-th text field of the screen, clears it and types the text.</summary>
        public void Fill(int field, string text)
        {
            Drawn f = EngineHost.Screen.Where(d => d.Kind == "field").ElementAt(field);
            Do("click " + (f.Rect.x + f.Rect.width / 2) + " " + (f.Rect.y + f.Rect.height / 2),
                "type " + string.Concat(Enumerable.Repeat("\\b", f.Text.Length)) + text);
        }

        /// <summary>The save as the game last wrote it.</summary>
        public Progress Saved => JsonUtility.FromJson<Progress>(PlayerPrefs.GetString("Grove.Save.v1"));

        public void Dispose()
        {
            Assert.Equal(0, EngineHost.Errors);
        }
    }
}
