// Stand-in for the game's own types (global namespace): the local player and the tool in hand, the
// resources the plug-in reads (trees, logs, destructibles, both kinds of ore deposit), the network
// objects that hold their health, the terrain and the HUD. The host sets them up; the singletons
// register themselves in Awake, as the game's do.
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Skills
{
    public enum SkillType { None, Clubs, Axes, Pickaxes }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public Skills.SkillType m_skillType;
        }

        public SharedData m_shared = new SharedData();
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public float m_health = 100f;
    // The item in the right hand, null with empty hands.
    public ItemDrop.ItemData m_heldItem;

    void Awake() { m_localPlayer = this; }

    // Eye height above the player's feet.
    public Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;
    public ItemDrop.ItemData GetCurrentWeapon() => m_heldItem;
    public bool IsDead() => m_health <= 0f;
}

// Terrain.
public class Heightmap : MonoBehaviour { }

// A building piece.
public class WearNTear : MonoBehaviour { }

public class TreeBase : MonoBehaviour
{
    public float m_health;
}

public class TreeLog : MonoBehaviour
{
    public float m_health;
}

public class Destructible : MonoBehaviour
{
    public float m_health;
}

// What makes a nest spawn.
public class SpawnArea : MonoBehaviour { }

// A deposit whose pieces keep their health in one blob on the ZDO.
public class MineRock5 : MonoBehaviour
{
    public class HitArea
    {
        public Collider m_collider;
        public MeshRenderer m_meshRenderer;
        public MeshFilter m_meshFilter;
        public float m_health;
    }

    public float m_health;
    public List<HitArea> m_hitAreas = new List<HitArea>();

    public int GetAreaIndex(Collider area) => m_hitAreas.FindIndex(a => a.m_collider == area);
}

// A deposit whose pieces keep their health in one ZDO value each, "Health" and the index.
public class MineRock : MonoBehaviour
{
    public float m_health;
    public Collider[] m_hitAreas = new Collider[0];
    public MeshRenderer[][] m_areaMeshes = new MeshRenderer[0][];

    public int GetAreaIndex(Collider area) => Array.IndexOf(m_hitAreas, area);

    // The full health of one piece at this world level.
    public float GetHealth() => m_health + Game.m_worldLevel * m_health * Game.instance.m_worldLevelMineHPMultiplier;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;
    public float m_worldLevelMineHPMultiplier;

    void Awake() { instance = this; }
}

public class ZDOVars
{
    public static readonly string s_health = "health";
}

// A networked object's saved values.
public class ZDO
{
    readonly Dictionary<string, object> _values = new Dictionary<string, object>();

    public void Set(string name, float value) => _values[name] = value;
    public void Set(string name, string value) => _values[name] = value;
    public float GetFloat(string name, float defaultValue) => _values.TryGetValue(name, out object v) && v is float f ? f : defaultValue;
    public string GetString(string name, string defaultValue) => _values.TryGetValue(name, out object v) && v is string s ? s : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    ZDO m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}

// Reads a package of little-endian values.
public class ZPackage
{
    readonly BinaryReader _reader;

    public ZPackage(byte[] data) { _reader = new BinaryReader(new MemoryStream(data)); }

    public int ReadInt() => _reader.ReadInt32();
    public float ReadSingle() => _reader.ReadSingle();
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    void Awake() { instance = this; }

    // The height of the terrain under the point, from a ray cast down onto it.
    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = 0f;
        float best = float.MaxValue;
        foreach (RaycastHit hit in Physics.RaycastAll(new Vector3(p.x, 10000f, p.z), Vector3.up * -1f, 20000f, ~0, QueryTriggerInteraction.Ignore))
            if (hit.distance < best && hit.collider.GetComponentInParent<Heightmap>() != null)
            {
                best = hit.distance;
                height = 10000f - hit.distance;
            }
        return best < float.MaxValue;
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public TMP_Text m_hoverName;

    void Awake() { instance = this; }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    // The inventory window, shown while the inventory is open.
    public RectTransform m_player;

    void Awake() { instance = this; }

    public static bool IsVisible() => instance != null && instance.m_player != null && instance.m_player.gameObject.activeInHierarchy;
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public RawImage m_mapImageSmall;
    // True while the large map is open.
    public bool m_largeOpen;

    void Awake() { instance = this; }

    public static bool IsOpen() => instance != null && instance.m_largeOpen;
}

public class EnemyHud : MonoBehaviour
{
    public static EnemyHud instance;
    // The template every enemy's health display is copied from.
    public GameObject m_baseHud;

    void Awake() { instance = this; }
}

// One part of a health bar: it holds its fill and colour.
public class GuiBar : MonoBehaviour
{
    public float m_value = 1f, m_maxValue = 1f;
    public Color m_color = Color.white;

    public void SetMaxValue(float value) => m_maxValue = value;
    public void SetValue(float value) => m_value = value;
    public void SetColor(Color color) => m_color = color;
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
}
