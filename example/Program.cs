// The host's part: registers the game's scenes, loads GameScene and runs frames at 60 a second of
// game time, one step for each line of standard input:
//   KEY [SECONDS]   hold that key (a KeyCode name) for SECONDS (0.1 when left out), then release
//                   it for a frame
//   wait SECONDS    run with no key held
// After each step it prints the scene's name and the text of every active TextMeshProUGUI.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        Scenes.Register();
        EngineHost.SceneLoading += name => Console.WriteLine($"== {name} loads ==");
        EngineHost.LoadScene("GameScene");
        EngineHost.Frame();
        PrintState();

        string line;
        int number = 0;
        while ((line = Console.ReadLine()) != null)
        {
            number++;
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            float seconds = 0.1f;
            bool readable = words.Length <= 2
                && (words.Length == 1 || (float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0f));
            if (!readable || (words[0] == "wait" && words.Length != 2))
            {
                Console.WriteLine($"? line {number} can't be read: {line}");
                continue;
            }
            if (words[0] == "wait")
            {
                EngineHost.Run(seconds);
            }
            else if (char.IsLetter(words[0][0]) && Enum.TryParse(words[0], true, out KeyCode key))
            {
                Hold(key, seconds);
            }
            else
            {
                Console.WriteLine($"? line {number}: unknown key {words[0]}");
                continue;
            }
            PrintState();
        }
        return 0;
    }

    /// <summary>Holds a key for that many seconds of game time, then releases it for a frame.</summary>
    public static void Hold(KeyCode key, float seconds = 0.1f)
    {
        EngineHost.Press(key);
        EngineHost.Run(seconds);
        EngineHost.Release(key);
        EngineHost.Frame();
    }

    private static void PrintState()
    {
        var texts = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => $"{t.name}: \"{t.text}\"");
        Console.WriteLine($"-- {EngineHost.SceneName} | {string.Join(" | ", texts)}");
    }
}
