using System.Linq;
using ResourceScanner;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class XRayTests : Scene
{
    public XRayTests() => Start();

    /// <summary>
    /// Sorting by height makes the check independent of draw order.
    /// </summary>
    static float[] Heights(System.Func<Graphics.Draw, bool> which)
        => Graphics.drawn.Where(which).Select(d => d.matrix.MultiplyPoint(Vector3.zero).y).OrderBy(y => y).ToArray();

    /// <summary>
    /// Pieces use the Standard shader. Anything else is a highlight.
    /// </summary>
    static bool Piece(Graphics.Draw d) => d.material.shader.name == "Standard";

    RawImage View() => World.HudRoot.GetComponentsInChildren<RawImage>(true).Single(r => r.gameObject.name == "View");

    [Fact]
    public void KeyOpensTheWindowOnTheAimedDeposit()
    {
        World.OpenXRay(World.CopperTop);

        Assert.Equal("3/4 left; its camera drew 3 pieces, 1 highlights, ground plane at y 0.00", World.XRayWindow());
        Assert.Equal(new[] { -1.5f, 0.5f, 1.5f }, Heights(Piece));
        // An 8-vertex mesh is a box highlight, here over the piece at 1.5.
        Assert.Equal(new[] { 1.5f }, Heights(d => !Piece(d) && d.mesh.vertices.Length == 8));
        // Every draw is on layer 31, and the camera culls all other layers, so nothing else in the
        // scene reaches the window.
        Assert.All(Graphics.drawn, d => Assert.Equal(31, d.layer));
        Assert.Equal(1 << 31, Graphics.drawn[0].camera.cullingMask);
    }

    // The window goes with the HUD when the world is left; the camera stays.
    [Fact]
    public void WindowBuiltAgainForANewHudShowsTheCameraImage()
    {
        World.OpenXRay(World.CopperTop);
        // This stands in for the HUD being torn down when the world is left.
        Object.Destroy(View().transform.parent.gameObject);
        World.LookAway();
        World.Run(4f);
        World.OpenXRay(World.TinTop);

        Assert.StartsWith("2/3 left", World.XRayWindow());
        Assert.Same(Graphics.drawn[0].camera.targetTexture, View().texture);
    }

    [Fact]
    public void MinedPieceDropsOutOnTheNextFrame()
    {
        World.OpenXRay(World.CopperTop);
        // The two middle pieces drop to 0, so the one at 0.5 disappears.
        World.SetPieces(World.Copper.GetComponent<MineRock5>(), 30f, 0f, 0f, 75f);
        World.Run(0.1f);
        Assert.StartsWith("2/4 left", World.XRayWindow());
        Assert.Equal(new[] { -1.5f, 1.5f }, Heights(Piece));
    }

    [Fact]
    public void WindowClosesAfterCloseAfterAndWhenThePickaxeIsPutAway()
    {
        World.OpenXRay(World.CopperTop);
        World.LookAway();
        // The window is still open at 2.5 s and closed by 3.5 s.
        World.Run(2.5f);
        Assert.StartsWith("3/4 left", World.XRayWindow());
        World.Run(1f);
        Assert.Equal("closed", World.XRayWindow());

        World.OpenXRay(World.CopperTop);
        World.Player.m_heldItem = World.Axe;
        World.Run(0.1f);
        Assert.Equal("closed", World.XRayWindow());
    }

    [Fact]
    public void NoFreeLayerTurnsXRayOff()
    {
        // LayerMask.names is shared by every test, so it is restored in finally even if opening
        // throws.
        string[] names = (string[])LayerMask.names.Clone();
        try
        {
            // With layers 8 to 31 all named, no free layer is left.
            for (int i = 8; i < 32; i++) LayerMask.names[i] = "taken" + i;
            World.OpenXRay(World.CopperTop);
        }
        finally { names.CopyTo(LayerMask.names, 0); }

        Assert.Contains("[Warning:Resource Scanner] No free layer for the X-ray camera; X-ray is off.", Log.ToString());
        Assert.False(Plugin.XRay.Value);
        Assert.Equal("closed", World.XRayWindow());
    }

    [Fact]
    public void MineRockAreasAreDrawnWithAllTheirMeshes()
    {
        World.OpenXRay(World.TinTop);
        Assert.Equal("2/3 left; its camera drew 3 pieces, 2 highlights, ground plane at y 0.00", World.XRayWindow());
        // Two MineRock areas yield three pieces.
        Assert.Equal(new[] { 0.5f, 1.25f, 1.75f }, Heights(Piece));
    }
}
