/*
 * finds the resource the local player is aiming at and reads its current and maximum health from
 * the object's networked ZDO. Find casts from the main camera and hands the hits to First, which
 * walks them nearest first and stops at the first recognised resource, terrain or building. Read
 * chooses a reader by component: deposits with several hit areas go through reflected private
 * MineRock members, and single-health objects go through Simple. The reflection handles are cached
 * in static fields on first use, and a tool mismatch turns a found target into null.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ResourceScanner;

public static class Targets
{
    /// <summary>
    /// resolved lazily by the ??= lines in Deposit5 and Deposit, then reused for every later scan.
    /// </summary>
    static MethodInfo _mr5AreaIndex;
    static MethodInfo _mrAreaIndex, _mrHealth;
    static FieldInfo _mr5Areas, _mrAreas;

    public static Target Find(Player player)
    {
        var cam = Camera.main;
        if (cam == null) return null;
        Vector3 origin = cam.transform.position, dir = cam.transform.forward;
        // the length adds the camera-to-eye gap, so a camera offset does not eat into the reach: a
        // camera 3 units behind the eye with reach 5 gives a cast of 8.
        float dist = Vector3.Distance(origin, player.GetEyePoint()) + Plugin.Reach.Value;

        // ~0 tests every layer, and trigger colliders are skipped.
        var hits = Physics.RaycastAll(origin, dir, dist, ~0, QueryTriggerInteraction.Ignore);
        Target t = First(player, hits, out bool blocked);
        // the wider sphere cast runs only when the thin ray neither found a target nor struck
        // terrain or a structure, so it cannot reach through walls.
        if (t == null && !blocked)
        {
            var tube = Physics.SphereCastAll(origin, 0.2f, dir, dist, ~0, QueryTriggerInteraction.Ignore);
            t = First(player, tube, out blocked);
        }

        return t;
    }

    static Target First(Player player, RaycastHit[] hits, out bool blocked)
    {
        blocked = false;
        // RaycastAll returns hits in no set order, so the array is sorted in place by distance to
        // make the first match the nearest one.
        System.Array.Sort(hits, static (a, b) => a.distance.CompareTo(b.distance));
        for (int i = 0; i < hits.Length; i++)
        {
            var col = hits[i].collider;
            // the player's own colliders would otherwise stop the search at once.
            if (col == null || col.transform.IsChildOf(player.transform)) continue;

            Target t = Read(col, out bool known);
            if (known)
            {
                // the native code refuses kinds the held item cannot work: mining a rock with an
                // axe does nothing. report it as nothing either, instead of showing a number it
                // would never act on.
                if (t != null && !ToolFits(player, t.Kind)) t = null;
                blocked = true;                       // its hit ends the search, found or not
                return t;
            }

            // terrain, ground, structures
            if (col.GetComponentInParent<Heightmap>() != null ||
                col.GetComponentInParent<WearNTear>() != null)
            {
                // ground and buildings end the search with nothing, and the blocked flag keeps
                // Find from trying the sphere cast.
                blocked = true;
                return null;
            }
        }

        return null;
    }

    static bool ToolFits(Player player, Kind kind)
    {
        // with the option off, any held item or bare hands count as fitting.
        if (!Plugin.RequireTool.Value) return true;
        if (kind == Kind.Nest) return true;                    // destructible, no tool gate
        var weapon = player.GetCurrentWeapon();
        if (weapon == null) return false;

        // tree, log and stump need an axe, and every other kind, including deposits, needs a
        // pickaxe.
        var skill = weapon.m_shared.m_skillType;
        return kind switch
        {
            Kind.Tree or Kind.Log or Kind.Stump => skill == Skills.SkillType.Axes,
            _ => skill == Skills.SkillType.Pickaxes
        };
    }

    /// <summary>
    /// checks run in this order and the first matching component found in the parents wins.
    /// </summary>
    static Target Read(Collider c, out bool known)
    {
        known = false;

        var m5 = c.GetComponentInParent<MineRock5>();
        if (m5 != null) { known = true; return Deposit5(m5, c); }

        var mr = c.GetComponentInParent<MineRock>();
        if (mr != null) { known = true; return Deposit(mr, c); }

        var log = c.GetComponentInParent<TreeLog>();
        if (log != null) { known = true; return Simple(log, Kind.Log, log.m_health); }

        var tree = c.GetComponentInParent<TreeBase>();
        if (tree != null) { known = true; return Simple(tree, Kind.Tree, tree.m_health); }

        var d = c.GetComponentInParent<Destructible>();
        if (d != null)
        {
            // an unclassified destructible leaves known false, so First keeps looking at farther
            // hits.
            if (!Classify(d, out var kind)) return null;
            known = true;
            return Simple(d, kind, d.m_health);
        }

        return null;
    }

    static bool Classify(Destructible d, out Kind kind)
    {
        kind = Kind.Rock;
        // lowercasing makes every name test below case-insensitive.
        string n = d.gameObject.name.ToLowerInvariant();

        if (d.GetComponent<SpawnArea>() != null ||
            n.Contains("nest") || n.Contains("spawner") || n.Contains("bonepile") || n.Contains("bodypile"))
        { kind = Kind.Nest; return true; }

        // earlier tests win, so a name holding both "stump" and "rock" counts as a stump.
        if (n.Contains("stub") || n.Contains("stump")) { kind = Kind.Stump; return true; }

        if (n.Contains("rock") || n.Contains("deposit") || n.Contains("tin") ||
            n.Contains("ore") || n.Contains("marble") || n.Contains("stone")) { kind = Kind.Rock; return true; }

        return false;
    }

    // health scales with the world level.
    static float WorldMax(float baseHp)
    {
        if (Game.instance == null) return baseHp;
        // base 100, world level 2 and multiplier 0.5 give 100 + 2 × 100 × 0.5 = 200.
        return baseHp + Game.m_worldLevel * baseHp * Game.instance.m_worldLevelMineHPMultiplier;
    }

    static ZDO Zdo(Component c)
    {
        var view = c.GetComponent<ZNetView>();
        // the network view may sit on a parent object rather than on the component's own object.
        if (view == null) view = c.GetComponentInParent<ZNetView>();
        return view != null && view.IsValid() ? view.GetZDO() : null;
    }

    static Target Simple(MonoBehaviour obj, Kind kind, float baseHp)
    {
        var zdo = Zdo(obj);
        if (zdo == null) return null;

        float max = WorldMax(baseHp);
        // an object never hit has no stored health, so it reads as max, and the value is clamped
        // into 0 to max.
        float hp  = Mathf.Clamp(zdo.GetFloat(ZDOVars.s_health, max), 0f, max);
        return new Target { Kind = kind, Key = obj, Max = max, Health = hp };
    }

    // per-area health lives as one base64 blob in the ZDO.
    static Target Deposit5(MineRock5 m5, Collider c)
    {
        var zdo = Zdo(m5);
        if (zdo == null) return null;

        _mr5AreaIndex ??= AccessTools.Method(typeof(MineRock5), "GetAreaIndex", new[] { typeof(Collider) });
        _mr5Areas     ??= AccessTools.Field(typeof(MineRock5), "m_hitAreas");

        // the area list is used only for its count.
        if (_mr5Areas.GetValue(m5) is not System.Collections.IList areas) return null;
        int area = (int)_mr5AreaIndex.Invoke(m5, new object[] { c });
        // a negative index means the collider is not one of the hit areas.
        if (area < 0) return null;

        float max = WorldMax(m5.m_health);
        float[] hp = new float[areas.Count];
        // areas missing from the blob read as untouched, at full health.
        for (int i = 0; i < hp.Length; i++) hp[i] = max;

        string blob = zdo.GetString(ZDOVars.s_health, "");
        if (blob.Length > 0)
        {
            // the blob holds an int count and then that many floats, and entries past the area
            // count are read but dropped.
            var pkg = new ZPackage(System.Convert.FromBase64String(blob));
            int n = pkg.ReadInt();
            for (int i = 0; i < n; i++)
            {
                float v = pkg.ReadSingle();
                if (i < hp.Length) hp[i] = v;
            }
        }

        var t = new Target
        {
            Kind   = Kind.Deposit,
            Key    = m5,
            Area   = area,
            Max    = max,
            Health = area < hp.Length ? Mathf.Clamp(hp[area], 0f, max) : max,
            Total  = hp.Length,
            Left   = 0
        };
        // Left counts the areas with health above zero, Total counts all of them.
        for (int i = 0; i < hp.Length; i++) if (hp[i] > 0f) t.Left++;
        return t;
    }

    static Target Deposit(MineRock mr, Collider c)
    {
        var zdo = Zdo(mr);
        if (zdo == null) return null;

        // MineRock stores each hit area as its own ZDO float
        _mrAreaIndex ??= AccessTools.Method(typeof(MineRock), "GetAreaIndex", new[] { typeof(Collider) });
        _mrHealth    ??= AccessTools.Method(typeof(MineRock), "GetHealth");
        _mrAreas     ??= AccessTools.Field(typeof(MineRock), "m_hitAreas");

        if (_mrAreas.GetValue(mr) is not Collider[] areas) return null;
        int area = (int)_mrAreaIndex.Invoke(mr, new object[] { c });
        if (area < 0) return null;

        // max comes from MineRock's own GetHealth rather than from WorldMax.
        float max = (float)_mrHealth.Invoke(mr, null);
        var t = new Target { Kind = Kind.Deposit, Key = mr, Area = area, Max = max, Total = areas.Length, Left = 0 };
        for (int i = 0; i < areas.Length; i++)
        {
            // keys run Health0, Health1 and so on, and a missing key counts as full health.
            float hp = zdo.GetFloat("Health" + i, max);
            if (hp > 0f) t.Left++;
            if (i == area) t.Health = Mathf.Clamp(hp, 0f, max);
        }
        return t;
    }
}
