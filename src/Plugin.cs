/*
 * Binds every setting into numbered config sections, then creates one manager object that survives
 * scene loads and carries the HealthHud and XRay components. The settings live in static fields,
 * which those components read as they run. HealthHud, for instance, checks Enabled, Scale, PosX,
 * PosY, HideDelay and Format every frame instead of caching them. Awake binds every entry before
 * adding the components, so the fields are already set whenever those components read them.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace ResourceScanner
{
    /// <summary>
    /// Percent comes first, so it is the default. With 1240 of 2000 left, Percent shows 62% and
    /// Numbers shows 1240 / 2000. With 1 of 2000 left, Percent floors to 0 but shows 1%, so a
    /// living target never reads 0%.
    /// </summary>
    public enum ValueFormat { Percent, Numbers }

    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "dalvolin.ResourceScanner";
        public const string NAME = "Resource Scanner";
        public const string VERSION = "0.5.0";

        /// <summary>
        /// Log and every entry stay null until Awake runs.
        /// </summary>
        public static ManualLogSource Log;

        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<bool> RequireTool;
        public static ConfigEntry<ValueFormat> Format;
        public static ConfigEntry<float> Reach;
        /// <summary>
        /// HealthHud keeps the box at full alpha for this many seconds plus 0.1 after the last hit.
        /// It then fades at 4 alpha per second, so it takes another 0.25 s to disappear.
        /// </summary>
        public static ConfigEntry<float> HideDelay;
        public static ConfigEntry<float> PosX;
        public static ConfigEntry<float> PosY;
        /// <summary>
        /// Applied to the panel's localScale each frame. Position also scales the bottom margin and
        /// the panel height by it, so the box's bottom edge stays the same margin above the screen
        /// at any size.
        /// </summary>
        public static ConfigEntry<float> Scale;

        // X-ray window (press a key while aiming at a deposit)
        public static ConfigEntry<bool> XRay;
        public static ConfigEntry<KeyCode> XRayKey;
        public static ConfigEntry<float> XRayCloseAfter;
        public static ConfigEntry<float> XRaySize;
        public static ConfigEntry<bool> XRayGroundPlane;
        public static ConfigEntry<float> XRayOffsetX;
        public static ConfigEntry<float> XRayOffsetY;
        public static ConfigEntry<bool> DetailedLog;

        void Awake()
        {
            Log = Logger;

            Enabled = Config.Bind("1 - General", "Enabled", true, "Turns the mod on or off.");
            RequireTool = Config.Bind("1 - General", "RequireTool", true,
                "Only show the box while holding the right tool: an axe for trees, logs and stumps, a pickaxe for rocks and ores. Nests show with anything in hand.");
            Reach = Config.Bind("1 - General", "Reach", 4.0f,
                new ConfigDescription("How far past your character (meters) an object can be.", new AcceptableValueRange<float>(1f, 15f)));
            HideDelay = Config.Bind("1 - General", "HideDelay", 1.0f,
                new ConfigDescription("Seconds the box stays after you stop aiming.", new AcceptableValueRange<float>(0f, 5f)));

            Format = Config.Bind("2 - Display", "Format", ValueFormat.Percent, "Percent = 62%. Numbers = 1240 / 2000.");
            PosX = Config.Bind("2 - Display", "OffsetX", 0f, "Horizontal offset from the center of the screen.");
            // Added after the scaled margin and height, in unscaled panel units.
            PosY = Config.Bind("2 - Display", "OffsetY", 0f, "Vertical offset from the bottom of the screen (positive = up).");
            Scale = Config.Bind("2 - Display", "Scale", 1f, new ConfigDescription("Size of the box.", new AcceptableValueRange<float>(0.5f, 3f)));

            XRay = Config.Bind("3 - X-ray", "Enabled", true,
                "Press XRayKey with a pickaxe while aiming at an ore deposit or a big rock to open a small window under the minimap with a live 3D view of the whole deposit without the ground, buried pieces included. The piece you aim at is highlighted.");
            XRayKey = Config.Bind("3 - X-ray", "XRayKey", KeyCode.Mouse1,
                "Key or mouse button that opens the window. Mouse1 = right mouse button.");
            XRayCloseAfter = Config.Bind("3 - X-ray", "CloseAfter", 3f,
                new ConfigDescription("The window closes after this many seconds without aiming at the deposit (or when you put the pickaxe away).",
                    new AcceptableValueRange<float>(0.5f, 30f)));
            XRaySize = Config.Bind("3 - X-ray", "WindowSize", 220f,
                new ConfigDescription("Size of the 3D view (applies after restarting the game).", new AcceptableValueRange<float>(100f, 600f)));
            XRayGroundPlane = Config.Bind("3 - X-ray", "GroundPlane", true,
                "Draw a see-through plane at ground level, so you can tell what's buried.");
            XRayOffsetX = Config.Bind("3 - X-ray", "WindowOffsetX", 0f, "Moves the window sideways (positive = right).");
            XRayOffsetY = Config.Bind("3 - X-ray", "WindowOffsetY", 0f, "Moves the window up or down (positive = up).");

            DetailedLog = Config.Bind("9 - Debug", "DetailedLog", false,
                "Writes what the box is showing and how it was built to the BepInEx log.");

            var go = new GameObject("ResourceScanner_Manager");
            // If the manager died on a scene load, so would HealthHud. Kept alive, HealthHud
            // instead builds a new box once the old one goes away along with its HUD.
            DontDestroyOnLoad(go);
            go.AddComponent<HealthHud>();
            go.AddComponent<XRay>();

            Log.LogInfo(NAME + " " + VERSION + " loaded.");
        }

        /// <summary>
        /// Reads DetailedLog on each call, so turning it on at runtime takes effect at once.
        /// </summary>
        public static void Debug(string msg)
        {
            if (DetailedLog.Value) Log.LogInfo(msg);
        }
    }
}
