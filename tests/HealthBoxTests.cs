using ResourceScanner;
using UnityEngine;
using Xunit;

public class HealthBoxTests : Scene
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from a fresh scene with
    /// default settings.
    /// </summary>
    public HealthBoxTests() => Start();

    // A box between the player and the rock.
    GameObject InFront(string name, System.Type kind)
        => World.Box(name, World.Rock.transform.position * 0.5f, new Vector3(0.8f, 4f, 0.8f), null, kind);

    [Fact]
    public void DamagedDepositShowsItsPieceAndWhatIsLeft()
    {
        // The copper deposit's top piece is damaged, so the box reports that piece's share, while
        // the count covers the whole deposit.
        Assert.StartsWith("40% | 3/4 left | bar 0.40", World.Look(World.CopperTop, World.Pickaxe));

        Plugin.Format.Value = ValueFormat.Numbers;
        World.Run(0.2f);
        // 30 of 75 is the 40% above. Running 0.2 s lets the box redraw in the new format.
        Assert.StartsWith("30 / 75 | 3/4 left", World.HealthBox());
    }

    [Fact]
    public void MineRockReadsEachAreaOnItsOwn()
    {
        MineRock tin = World.Tin.GetComponent<MineRock>();
        // Each hit area of a MineRock has its own health, even though both share the 2/3 count.
        Assert.StartsWith("25% | 2/3 left", World.Look(tin.m_hitAreas[0].gameObject, World.Pickaxe));
        Assert.StartsWith("100% | 2/3 left", World.Look(tin.m_hitAreas[1].gameObject, World.Pickaxe));
    }

    [Fact]
    public void OnlyTheRightToolShowsTheBox()
    {
        Assert.Equal("no box", World.Look(World.Rock, World.Axe));
        Assert.Equal("no box", World.Look(World.Tree, World.Pickaxe));
        Assert.Equal("no box", World.Look(World.Log, null));
        // The nest shows a box even with nothing held.
        Assert.StartsWith("80%", World.Look(World.Nest, null));

        Plugin.RequireTool.Value = false;
        // With RequireTool off, the axe on the rock still gets a box.
        Assert.StartsWith("10%", World.Look(World.Rock, World.Axe));
    }

    [Fact]
    public void TerrainAndBuildingsBlockAndUnknownObjectsDoNot()
    {
        GameObject hill = InFront("hill", typeof(Heightmap));
        Assert.Equal("no box", World.Look(World.Rock, World.Pickaxe));
        Object.Destroy(hill);

        GameObject wall = InFront("wall", typeof(WearNTear));
        Assert.Equal("no box", World.Look(World.Rock, World.Pickaxe));
        Object.Destroy(wall);

        // A Destructible named Barrel is in the way, yet the rock behind it still shows.
        InFront("Barrel", typeof(Destructible));
        Assert.StartsWith("10%", World.Look(World.Rock, World.Pickaxe));
    }

    [Fact]
    public void NearMissIsFoundBySphereCast()
    {
        World.Player.m_heldItem = World.Axe;
        // 0.12 m beside the trunk, which the plain ray misses.
        World.Aim(World.Tree.transform.position + new Vector3(0.42f, 1.5f, 0f));
        World.Run(1.5f);
        Assert.StartsWith("60%", World.HealthBox());
    }

    [Fact]
    public void HealthScalesWithWorldLevel()
    {
        Game.m_worldLevel = 2;
        Plugin.Format.Value = ValueFormat.Numbers;
        // The tree's 300 maximum becomes 400 at world level 2.
        Assert.StartsWith("180 / 400", World.Look(World.Tree, World.Axe));
    }

    [Fact]
    public void BoxLingersForHideDelayThenFadesAndHidesWithTheInventoryOpen()
    {
        World.Look(World.Tree, World.Axe);
        World.LookAway();
        // The box is still shown 1 s after looking away and is gone by 1.5 s.
        World.Run(1f);
        Assert.StartsWith("60%", World.HealthBox());
        World.Run(0.5f);
        Assert.Equal("no box", World.HealthBox());

        // An active inventory player object counts as the inventory being open.
        InventoryGui.instance.m_player.gameObject.SetActive(true);
        Assert.Equal("no box", World.Look(World.Tree, World.Axe));
    }

    [Fact]
    public void PlainBarWhenThereIsNoEnemyBarToCopy()
    {
        Object.Destroy(EnemyHud.instance.m_baseHud);
        Assert.Equal("40% | 3/4 left | plain bar 64 wide", World.Look(World.CopperTop, World.Pickaxe));
    }
}
