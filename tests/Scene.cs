using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in world is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene and no config file, with the console captured as the log.
/// </summary>
public abstract class Scene : IDisposable
{
    protected const string ConfigPath = "BepInEx/config/dalvolin.ResourceScanner.cfg";
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter _console = Console.Out;
    protected World World;

    protected Scene()
    {
        foreach (Transform t in Resources.FindObjectsOfTypeAll<Transform>())
            if (t.parent == null) UnityEngine.Object.Destroy(t.gameObject);
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        Console.SetOut(Log);
    }

    public void Dispose() => Console.SetOut(_console);

    protected void Start(string config = null)
    {
        if (config != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, config);
        }
        World = new World();
    }
}
