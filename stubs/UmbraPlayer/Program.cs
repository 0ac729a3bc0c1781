// Stands in for the Unity player's window: one typed command a line, then the scene and what its last repaint drew.
using System;
using System.Globalization;
using UnityEngine;

namespace UmbraPlayer
{
    static class Program
    {
        const string Usage = "commands: click X Y | key KEYCODE | wait SECONDS | objects | quit";

        static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Player.Start();
            Console.Write(Player.Screen());
            for (string line; !StandIn.QuitRequested && (line = Console.ReadLine()) != null;)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Player.Cues.Clear();
                try
                {
                    switch (words[0])
                    {
                        case "click": Player.Click(Number(words[1]), Number(words[2])); break;
                        case "key": Player.Key(Enum.Parse<KeyCode>(words[1], true)); break;
                        case "wait": Player.Wait(Number(words[1])); break;
                        case "objects": Console.Write(Player.Objects()); break;
                        case "quit": return;
                        default: Console.WriteLine(Usage); continue;
                    }
                }
                catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
                { Console.WriteLine(Usage); continue; }
                if (Player.Cues.Count > 0) Console.WriteLine("sounds " + string.Join(" ", Player.Cues));
                Console.Write(Player.Screen());
            }
            if (StandIn.QuitRequested) Console.WriteLine("quit");
        }
        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
    }
}
