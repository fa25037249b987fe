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

    protected string Look(GameObject target, ItemDrop.ItemData tool)
    {
        World.Player.m_rightItem = tool;
        World.Aim(target);
        World.Run(1.5f);
        return World.HealthBox();
    }

    protected void LookAway() => World.Aim(World.Player.transform.position + new Vector3(0f, 50f, 1f));

    protected void OpenXRay(GameObject piece)
    {
        World.Player.m_rightItem = World.Pickaxe;
        World.Aim(piece);
        World.Run(0.5f);
        World.Run(0.1f, KeyCode.Mouse1);
    }
}
