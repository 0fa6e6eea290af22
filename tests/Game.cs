using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's scenes as the program does, and reads what the player would see.
public abstract class GameTest : IDisposable
{
    protected static readonly Vector3 PlayerPosition = new Vector3(0f, -1f);
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();
    private readonly Dictionary<string, GameObject> prefabs;

    protected GameTest()
    {
        Console.SetOut(output);
        EngineHost.Reset();
        Scenes.Register();
        EngineHost.LoadScene("GameScene");
        EngineHost.Frame();
        LevelManager levels = Find<LevelManager>();
        prefabs = Find<BubbleSpawner>().bubblePrefabs
            .Concat(new[] { levels.kidPrefab, levels.drunkardPrefab, levels.fatPrefab, levels.kidPrefab.GetComponentInChildren<Kid>().noseBubblePrefab })
            .Concat(levels.drunkardPrefab.GetComponentInChildren<BubbleSpawner>().bubblePrefabs)
            .Concat(levels.fatPrefab.GetComponentInChildren<BubbleSpawner>().bubblePrefabs)
            .GroupBy(p => p.name).ToDictionary(g => g.Key, g => g.First());
    }

    public void Dispose() => Console.SetOut(console);

    protected string Output => output.ToString();

    protected int Count(string line) => Regex.Matches(Output, Regex.Escape(line)).Count;

    protected static string Text(string name) => Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.name == name).text;

    protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    protected static T[] FindAll<T>() where T : Object => Object.FindObjectsOfType<T>();

    protected static void Hold(KeyCode key, float seconds = 0.1f) => Program.Hold(key, seconds);

    protected static void Run(float seconds) => EngineHost.Run(seconds);

    protected static void RunUntil(Func<bool> done, float seconds)
    {
        for (int frames = (int)(seconds * 60); frames > 0 && !done(); frames--) EngineHost.Frame();
        Assert.True(done());
    }

    /// <summary>An instance of a scene prefab at an offset from the player, as the scripts instantiate them.</summary>
    protected GameObject Spawn(string prefab, Vector3 offset) => Object.Instantiate(prefabs[prefab], PlayerPosition + offset, Quaternion.identity);

    /// <summary>Stops the stages and spawners and clears the bubbles, so that only what a test spawns comes.</summary>
    protected static void Quiet()
    {
        foreach (BubbleSpawner spawner in FindAll<BubbleSpawner>()) Object.Destroy(spawner);
        Object.Destroy(Find<LevelManager>());
        foreach (Bubble bubble in FindAll<Bubble>()) Object.Destroy(bubble.gameObject);
        EngineHost.Frame();
    }

    /// <summary>Lifts the fatigue ceiling, so that a long test isn't lost on the way.</summary>
    protected static void Tireless() => Find<PlayerStats>().Set("maxFatigue", 1e6f);

    protected static float Blink(string part) => GameObject.Find(part).GetComponent<SpriteRenderer>().material.GetFloat("_Blink");
}
