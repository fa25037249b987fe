using System.IO;
using System.Linq;
using ResourceScanner;
using UnityEngine;
using Xunit;

public class LoadTests : Scene
{
    [Fact]
    public void LoaderBindsTheSettingsAndAddsTheComponents()
    {
        // The file's Reach of 20 loads as 15 and is written back as 15. Settings the file leaves
        // out keep their defaults, and their sections are added.
        Start("[1 - General]\nReach = 20\n\n[2 - Display]\n## edited\nFormat = Numbers\n");

        Assert.Equal(15f, Plugin.Reach.Value);
        Assert.Equal(ValueFormat.Numbers, Plugin.Format.Value);
        Assert.Equal(KeyCode.Mouse1, Plugin.XRayKey.Value);
        string file = File.ReadAllText(ConfigPath);
        Assert.Contains("Reach = 15", file);
        Assert.Contains("[3 - X-ray]", file);
        GameObject manager = Resources.FindObjectsOfTypeAll<HealthHud>().Single().gameObject;
        Assert.Equal("ResourceScanner_Manager", manager.name);
        Assert.NotNull(manager.GetComponent<XRay>());
        Assert.Contains("[Info   :Resource Scanner] Resource Scanner 0.5.0 loaded.", Log.ToString());
    }

    [Fact]
    public void DetailedLogWritesTheBoxAndTheWindow()
    {
        Start("[9 - Debug]\nDetailedLog = true\n");
        World.Look(World.Tree, World.Axe);
        World.OpenXRay(World.CopperTop);
        // Dropping the pickaxe is what closes the window and writes the closing line.
        World.Player.m_heldItem = null;
        World.Run(0.1f);

        string log = Log.ToString();
        Assert.Contains("Box built. Background: inventory Player/inventory_panel + Border/panel_frame", log);
        Assert.Contains("Tree (birch): 180 / 300", log);
        Assert.Contains("X-ray window opened on copper_deposit: 3/4 pieces", log);
        Assert.Contains("X-ray window at 840, 254 (under minimap)", log);
        Assert.Contains("X-ray window closed.", log);
    }
}
