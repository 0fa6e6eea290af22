using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's scenes as the program does, and reads what the player would see.
public abstract class GameTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter output = new StringWriter();

    protected GameTest()
    {
        Console.SetOut(output);
        EngineHost.Reset();
        Scenes.Register();
        EngineHost.LoadScene("GameScene");
        EngineHost.Frame();
    }

    public void Dispose() => Console.SetOut(console);

    protected static string Text(string name) => UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.name == name).text;

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
}
