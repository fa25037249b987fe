using System;
using System.IO;
using ResourceScanner;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part around the plug-in: the game's HUD, flat terrain, the local player with the main
/// camera behind it, and one of each resource to aim at; the loader's part, adding Plugin to a new
/// object; and the engine's frames.
/// </summary>
public class World
{
    public static readonly ItemDrop.ItemData Axe = Tool(Skills.SkillType.Axes), Pickaxe = Tool(Skills.SkillType.Pickaxes), Club = Tool(Skills.SkillType.Clubs);

    public readonly GameObject HudRoot = new GameObject("HudRoot", typeof(RectTransform));
    public readonly Player Player;
    public readonly Transform Camera;
    public readonly GameObject Tree, Log, Stump, Rock, Nest, Copper, Tin;
    // The hit piece on top of each deposit.
    public GameObject CopperTop => Copper.GetComponent<MineRock5>().m_hitAreas[0].m_collider.gameObject;
    public GameObject TinTop => Tin.GetComponent<MineRock>().m_hitAreas[0].gameObject;

    static readonly Mesh Cube = new Mesh
    {
        vertices = new[] { new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f),
                           new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f) },
        triangles = new[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 6, 2, 3, 7, 6, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5 }
    };

    public World()
    {
        // The game: its HUD.
        ((RectTransform)HudRoot.transform).sizeDelta = new Vector2(1920f, 1080f);
        Hud hud = new GameObject("Hud").AddComponent<Hud>();
        hud.m_rootObject = HudRoot;
        hud.m_hoverName = Ui("HoverName", HudRoot.transform).AddComponent<TextMeshProUGUI>();
        hud.m_hoverName.font = new TMP_FontAsset { name = "Serif-Bold" };

        GameObject window = Ui("Player", HudRoot.transform);
        window.SetActive(false);
        window.AddComponent<Image>().sprite = new Sprite { name = "inventory_panel" };
        RectTransform border = (RectTransform)Ui("Border", window.transform).transform;
        border.anchorMin = Vector2.zero;
        border.anchorMax = Vector2.one;
        border.offsetMin = new Vector2(-6f, -6f);
        border.offsetMax = new Vector2(6f, 6f);
        border.gameObject.AddComponent<Image>().sprite = new Sprite { name = "panel_frame" };
        new GameObject("InventoryGui").AddComponent<InventoryGui>().m_player = (RectTransform)window.transform;

        RawImage map = Ui("map_small", HudRoot.transform).AddComponent<RawImage>();
        map.rectTransform.anchorMin = map.rectTransform.anchorMax = map.rectTransform.pivot = Vector2.one;
        map.rectTransform.sizeDelta = new Vector2(200f, 200f);
        map.rectTransform.anchoredPosition = new Vector2(-20f, -20f);
        new GameObject("Minimap").AddComponent<Minimap>().m_mapImageSmall = map;

        EnemyHud enemies = new GameObject("EnemyHud").AddComponent<EnemyHud>();
        enemies.m_baseHud = Ui("BaseHud", enemies.transform);
        enemies.m_baseHud.SetActive(false);
        Ui("Name", enemies.m_baseHud.transform).AddComponent<TextMeshProUGUI>();
        GameObject bar = Ui("Health", enemies.m_baseHud.transform);
        ((RectTransform)bar.transform).sizeDelta = new Vector2(100f, 8f);
        RectTransform slow = (RectTransform)Ui("health_slow", bar.transform).transform;
        slow.anchorMin = Vector2.zero;
        slow.anchorMax = Vector2.one;
        slow.sizeDelta = Vector2.zero;
        slow.gameObject.AddComponent<GuiBar>();
        GameObject fast = Ui("health_fast", bar.transform);
        ((RectTransform)fast.transform).sizeDelta = new Vector2(100f, 8f);
        fast.AddComponent<GuiBar>();
        Ui("HealthText", bar.transform).AddComponent<TextMeshProUGUI>();

        GameObject tip = new GameObject("Tooltip", typeof(RectTransform));
        tip.SetActive(false);
        Ui("Topic", tip.transform).AddComponent<TextMeshProUGUI>();
        Ui("Text", tip.transform).AddComponent<TextMeshProUGUI>().font = new TMP_FontAsset { name = "Serif-Regular" };
        new GameObject("Button").AddComponent<UITooltip>().m_tooltipPrefab = tip;

        // The game: its named layers, leaving 24..31 free.
        string[] layers = { "piece", "terrain", "character", "item", "static", "small", "ship", "effect", "hitbox", "viewblock", "water", "smoke" };
        layers.CopyTo(LayerMask.names, 8);

        // The world, flat terrain at height 0, the player and the resources around it.
        Game game = new GameObject("Game").AddComponent<Game>();
        game.m_worldLevelMineHPMultiplier = 0.5f;
        Game.m_worldLevel = 1;
        new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        Box("Terrain", new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f), null, typeof(Heightmap));

        Player = new GameObject("Player").AddComponent<Player>();
        GameObject cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        cam.transform.SetParent(Player.transform, false);
        cam.transform.localPosition = new Vector3(0f, 2.5f, -2.5f);
        Camera = cam.transform;

        Tree = Resource("birch", 0f, new Vector3(0.6f, 8f, 0.6f), 200f, 180f, typeof(TreeBase));
        Log = Resource("birch_log", 45f, new Vector3(0.6f, 0.6f, 0.6f), 100f, 75f, typeof(TreeLog));
        Stump = Resource("birch_stump", 90f, new Vector3(0.6f, 0.5f, 0.6f), 50f, -1f, typeof(Destructible));
        Rock = Resource("boulder_rock", 135f, new Vector3(1.5f, 2f, 1.5f), 200f, 30f, typeof(Destructible));
        Nest = Resource("spawner_nest", 180f, new Vector3(1.2f, 1.5f, 1.2f), 100f, 120f, typeof(Destructible), typeof(SpawnArea));

        // A deposit of four pieces in a column, two of them buried: the top one is hit, the third
        // mined.
        Copper = Resource("copper_deposit", 225f, Vector3.zero, 50f, -1f, typeof(MineRock5));
        MineRock5 m5 = Copper.GetComponent<MineRock5>();
        Material copper = new Material(Shader.Find("Standard")) { name = "copper" };
        for (int i = 0; i < 4; i++)
        {
            GameObject piece = Box("piece" + i, new Vector3(0f, 1.5f - i, 0f), Vector3.one, Copper.transform, typeof(MeshFilter), typeof(MeshRenderer));
            piece.GetComponent<MeshFilter>().sharedMesh = Cube;
            piece.GetComponent<MeshRenderer>().sharedMaterials = new[] { copper };
            m5.m_hitAreas.Add(new MineRock5.HitArea { m_collider = piece.GetComponent<Collider>(), m_meshFilter = piece.GetComponent<MeshFilter>(), m_meshRenderer = piece.GetComponent<MeshRenderer>() });
        }
        SetPieces(m5, 30f, 75f, 0f, 75f);

        // A deposit of three areas in a column: the top one is hit and drawn by two meshes, the
        // bottom one is buried and mined.
        Tin = Resource("tin_deposit", 270f, Vector3.zero, 40f, -1f, typeof(MineRock));
        MineRock mr = Tin.GetComponent<MineRock>();
        Material tin = new Material(Shader.Find("Standard")) { name = "tin" };
        mr.m_hitAreas = new Collider[3];
        mr.m_areaMeshes = new MeshRenderer[3][];
        for (int i = 0; i < 3; i++)
        {
            GameObject area = Box("area" + i, new Vector3(0f, 1.5f - i, 0f), Vector3.one, Tin.transform);
            mr.m_hitAreas[i] = area.GetComponent<Collider>();
            mr.m_areaMeshes[i] = new MeshRenderer[i == 0 ? 2 : 1];
            for (int j = 0; j < mr.m_areaMeshes[i].Length; j++)
            {
                GameObject mesh = new GameObject("mesh" + i + j, typeof(MeshFilter), typeof(MeshRenderer));
                mesh.transform.SetParent(area.transform, false);
                mesh.transform.localScale = new Vector3(1f, 1f / mr.m_areaMeshes[i].Length, 1f);
                mesh.transform.localPosition = new Vector3(0f, j * 0.5f - 0.25f * (mr.m_areaMeshes[i].Length - 1), 0f);
                mesh.GetComponent<MeshFilter>().sharedMesh = Cube;
                (mr.m_areaMeshes[i][j] = mesh.GetComponent<MeshRenderer>()).sharedMaterials = new[] { tin };
            }
        }
        Zdo(Tin).Set("Health0", 15f);
        Zdo(Tin).Set("Health2", 0f);
        mr.m_hitAreas[2].gameObject.SetActive(false);

        // The loader: the plug-in on an object of its own.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    static ItemDrop.ItemData Tool(Skills.SkillType skill)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_skillType = skill;
        return item;
    }

    static GameObject Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// An object with a box collider of the given size, its center at the given place.
    /// </summary>
    public static GameObject Box(string name, Vector3 center, Vector3 size, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = center;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>
    /// A resource 3 m from the player in the given direction (degrees from north), its collider, when
    /// it has a size, standing on the ground; its base health on its component, its health now on
    /// the ZDO (below zero: never hit).
    /// </summary>
    GameObject Resource(string name, float direction, Vector3 size, float baseHealth, float health, params Type[] components)
    {
        float rad = direction * MathF.PI / 180f;
        GameObject go = new GameObject(name, components);
        go.AddComponent<ZNetView>();
        go.transform.position = new Vector3(3f * MathF.Sin(rad), 0f, 3f * MathF.Cos(rad));
        if (size.magnitude > 0f)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = new Vector3(0f, size.y / 2f, 0f);
        }
        foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true))
            c.GetType().GetField("m_health")?.SetValue(c, baseHealth);
        if (health >= 0f) Zdo(go).Set(ZDOVars.s_health, health);
        return go;
    }

    public static ZDO Zdo(GameObject go) => go.GetComponent<ZNetView>().GetZDO();

    /// <summary>
    /// Sets each piece's health, as the game keeps it: on the piece and as one blob on the ZDO (an
    /// int count, then the floats). A piece at zero is mined and its object is gone.
    /// </summary>
    public static void SetPieces(MineRock5 m5, params float[] health)
    {
        var data = new MemoryStream();
        var w = new BinaryWriter(data);
        w.Write(health.Length);
        for (int i = 0; i < health.Length; i++)
        {
            w.Write(health[i]);
            m5.m_hitAreas[i].m_health = health[i];
            m5.m_hitAreas[i].m_collider.gameObject.SetActive(health[i] > 0f);
        }
        Zdo(m5.gameObject).Set(ZDOVars.s_health, Convert.ToBase64String(data.ToArray()));
    }

    /// <summary>
    /// Turns the player, and tilts the camera, so that the camera looks at the point.
    /// </summary>
    public void Aim(Vector3 point)
    {
        Vector3 d = point - Player.transform.position;
        Player.transform.rotation = Quaternion.Euler(0f, MathF.Atan2(d.x, d.z) * 180f / MathF.PI, 0f);
        Vector3 c = point - Camera.position;
        Camera.localRotation = Quaternion.Euler(-MathF.Asin(c.y / c.magnitude) * 180f / MathF.PI, 0f, 0f);
    }

    // At the middle of the target's collider.
    public void Aim(GameObject target) => Aim(target.transform.TransformPoint(target.GetComponent<BoxCollider>().center));

    /// <summary>
    /// Holds the tool, aims at the target for two seconds and says what the health box shows.
    /// </summary>
    public string Look(GameObject target, ItemDrop.ItemData tool)
    {
        Player.m_heldItem = tool;
        Aim(target);
        Run(2f);
        return HealthBox();
    }

    // Up at the sky, where there is nothing to hit.
    public void LookAway() => Aim(Player.transform.position + new Vector3(0f, 50f, 1f));

    /// <summary>
    /// With a pickaxe in hand, aims at the piece and presses the X-ray key.
    /// </summary>
    public void OpenXRay(GameObject piece)
    {
        Player.m_heldItem = Pickaxe;
        Aim(piece);
        Run(0.5f);
        Run(0.1f, Plugin.XRayKey.Value);
    }

    /// <summary>
    /// Runs the engine's frames, 10 a second, with the keys pressed in the first.
    /// </summary>
    public void Run(float seconds, params KeyCode[] keys)
    {
        Engine.Frame(0.1f, keys);
        for (int i = 1; i < Mathf.RoundToInt(seconds * 10f); i++) Engine.Frame(0.1f);
    }

    /// <summary>
    /// What the health box shows: its texts and the main bar's fill, or that it is hidden.
    /// </summary>
    public string HealthBox()
    {
        foreach (CanvasGroup box in HudRoot.GetComponentsInChildren<CanvasGroup>(true))
            if (box.gameObject.name == "ResourceScanner_Box" && box.alpha > 0f)
            {
                string shown = "";
                foreach (TMP_Text t in box.GetComponentsInChildren<TMP_Text>(false)) shown += t.text + " | ";
                foreach (GuiBar bar in box.GetComponentsInChildren<GuiBar>(true))
                    if (bar.gameObject.name == "health_fast") shown += "bar " + bar.m_value.ToString("0.00") + " " + bar.m_color;
                foreach (Image fill in box.GetComponentsInChildren<Image>(true))
                    if (fill.gameObject.name == "Fill") shown += "plain bar " + fill.rectTransform.sizeDelta.x.ToString("0") + " wide";
                return shown;
            }
        return "no box";
    }

    /// <summary>
    /// What the X-ray window shows: its count, and what its camera was given this frame.
    /// </summary>
    public string XRayWindow()
    {
        foreach (CanvasGroup win in HudRoot.GetComponentsInChildren<CanvasGroup>(false))
            if (win.gameObject.name == "ResourceScanner_XRayWindow")
            {
                int pieces = 0, highlights = 0;
                string plane = "no ground plane";
                foreach (Graphics.Draw d in Graphics.drawn)
                    if (d.material.shader.name != "Hidden/Internal-Colored") pieces++;
                    else if (d.mesh.vertices.Length == 4) plane = "ground plane at y " + d.matrix.MultiplyPoint(Vector3.zero).y.ToString("0.00");
                    else highlights++;
                return win.GetComponentsInChildren<TMP_Text>(false)[0].text + "; its camera drew " + pieces + " pieces, "
                       + highlights + " highlights, " + plane;
            }
        return "closed";
    }
}
