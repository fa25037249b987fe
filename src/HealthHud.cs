using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ResourceScanner
{
    /// <summary>
    /// A small box near the bottom of the screen for whatever is aimed at: the inventory window's own
    /// background, a health bar copied from the enemy HUD, and a tooltip's text style.
    /// </summary>
    public class HealthHud : MonoBehaviour
    {
        /// <summary>
        /// Fixed box width; PadX, PadY and the two row heights are what Layout adds up into the box
        /// height.
        /// </summary>
        const float Width = 260f, PadX = 14f, PadY = 10f;
        const float BarRowH = 24f;       // bar + its label, next to each other
        const float CountH = 22f;        // minerals and log tiers: how many are left
        const float BarW = 160f, BarH = 12f;   // big enough to read at a glance
        const float Gap = 10f;
        const float BottomMargin = 14f;

        /// <summary>
        /// Replaced on every scan. It is null when nothing is aimed at, when there is no local
        /// player, when the player is dead, or when the inventory or map is open.
        /// </summary>
        public static Target Current;    // what's aimed at right now

        RectTransform _panel;
        CanvasGroup _group;
        TMP_Text _value, _count;

        // The health bar itself: copied from the game's enemy health bar when there is one, a plain one
        // built here otherwise.
        RectTransform _barRoot;
        GuiBar _mainBar;             // the main part, for the color
        List<GuiBar> _bars = new List<GuiBar>();   // all the parts (base, delayed, ...), for the fill level
        Image _fallbackFill;             // only used when there is no enemy bar to copy

        Target _shown;
        /// <summary>
        /// Far enough in the past that the box starts hidden, since HideDelay is at most 5 s.
        /// </summary>
        float _lastSeen = -99f;
        /// <summary>
        /// Zero, so the first frame scans at once.
        /// </summary>
        float _nextScan;

        /// <summary>
        /// A built log line is never empty, so the first target is always logged.
        /// </summary>
        string _lastLog = "";   // for DetailedLog: see LogTarget

        void Update()
        {
            // With no HUD, as in menus, nothing counts as aimed at and the box is only hidden. A box
            // destroyed along with its HUD compares equal to null, so the next HUD gets a new one.
            if (!Plugin.Enabled.Value || Hud.instance == null)
            {
                Current = null;
                // Still null until the first successful Build.
                if (_group != null) _group.alpha = 0f;
                return;
            }

            if (_panel == null)
            {
                try { Build(); }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Could not build the health box: " + e);
                    // Turning the component off stops a failed Build from being retried and logged
                    // every frame.
                    enabled = false;
                    return;
                }
            }

            if (Time.time >= _nextScan)
            {
                // Scans run at most ten times a second, while the fade below still runs every
                // frame.
                _nextScan = Time.time + 0.1f;

                Target now = null;
                Player me = Player.m_localPlayer;
                if (me != null && !me.IsDead() && !InventoryGui.IsVisible() && !Minimap.IsOpen())
                {
                    // A failed scan counts as nothing aimed at for that 0.1 s.
                    try { now = Targets.Find(me); }
                    catch (Exception e) { Plugin.Debug("Scan failed: " + e.Message); }
                }
                Current = now;
                if (now != null)
                {
                    // _shown is only replaced, never cleared, here, so the box keeps its last
                    // contents while it lingers for HideDelay.
                    _shown = now;
                    _lastSeen = Time.time;
                    Show(now);
                    LogTarget(now);
                }
            }

            // Show the last thing aimed at for a moment, then fade out.
            bool visible = _shown != null && Time.time - _lastSeen <= Plugin.HideDelay.Value + 0.1f;
            // Fades in over 1/8 s and out over 1/4 s.
            _group.alpha = Mathf.MoveTowards(_group.alpha, visible ? 1f : 0f, Time.deltaTime * (visible ? 8f : 4f));
            // _shown is cleared only once fully faded, so the fade-out still shows the last
            // values.
            if (!visible && _group.alpha <= 0f) _shown = null;

            float s = Plugin.Scale.Value;
            // Applied every frame, so a Scale change shows at once.
            _panel.localScale = new Vector3(s, s, 1f);
            if (_group.alpha > 0f) Position();
        }

        void Position()
        {
            float s = Plugin.Scale.Value;
            // The pivot is the top edge: lift it by its own height so the bottom sits a margin above the screen's bottom.
            float y = BottomMargin * s + _panel.sizeDelta.y * s + Plugin.PosY.Value;
            _panel.anchoredPosition = new Vector2(Plugin.PosX.Value, y);
        }

        /// <summary>With DetailedLog on, say once per thing aimed at (not every 0.1 s) what was found and where.</summary>
        void LogTarget(Target t)
        {
            if (!Plugin.DetailedLog.Value) return;
            // Health and pieces left are part of the key, so any change in them also writes a new
            // line.
            string key = t.Kind + " (" + ((Component)t.Key).gameObject.name + ")" + (t.Area >= 0 ? " piece " + t.Area : "")
                         + ": " + t.Health.ToString("0.#") + " / " + t.Max.ToString("0.#")
                         + (t.Total > 0 ? ", pieces left " + t.Left + "/" + t.Total : "");
            if (key != _lastLog) { _lastLog = key; Plugin.Log.LogInfo(key); }
        }

        void Show(Target t)
        {
            // Max of zero or less gives an empty bar instead of a division by zero. In percent
            // mode, anything above 0 health shows at least 1% (0.4 of 100 shows 1%). In numbers
            // mode, health is rounded up, so 0.3 shows as 1.
            float frac = t.Max > 0 ? Mathf.Clamp01(t.Health / t.Max) : 0f;

            // Minerals and log tiers show how many are left as well as how healthy; other things don't.
            bool hasCount = t.Total > 1;
            // A stack of one shows no count, the same as a non-stack (-1).
            _count.gameObject.SetActive(hasCount);
            if (hasCount) _count.text = t.Left + "/" + t.Total + " left";

            // The number: hit points or a percentage, as configured.
            _value.text = Plugin.Format.Value == ValueFormat.Numbers
                ? Mathf.CeilToInt(t.Health) + " / " + Mathf.RoundToInt(t.Max)
                : (t.Health <= 0 ? 0 : Mathf.Max(1, Mathf.FloorToInt(frac * 100f))) + "%";

            // Green at full, yellow at half, red at empty.
            Color col = frac > 0.5f
                ? Color.Lerp(new Color(1f, 0.85f, 0.2f), new Color(0.35f, 0.85f, 0.3f), (frac - 0.5f) * 2f)
                : Color.Lerp(new Color(0.9f, 0.2f, 0.15f), new Color(1f, 0.85f, 0.2f), frac * 2f);

            // Parts are driven as a 0..1 fraction, which is why the max is forced to 1 first.
            if (_mainBar != null)
            {
                // Every part of the copied bar gets the same fill; only the main part gets the color.
                foreach (GuiBar b in _bars) { b.SetMaxValue(1f); b.SetValue(frac); }
                // At frac 0.75 the color is halfway between yellow and green; at 0.25 it is
                // halfway between red and yellow.
                _mainBar.SetColor(col);
            }
            else if (_fallbackFill != null)
            {
                // The fill is pivoted on its left edge, so it empties from the right: frac 0.25
                // leaves 40 of 160.
                _fallbackFill.rectTransform.sizeDelta = new Vector2(BarW * frac, BarH);
                _fallbackFill.color = col;
            }

            // Runs on every scan, because the number's width changes with its text.
            Layout(hasCount);
        }

        /// <summary>
        /// Size the box to what's in it: the bar and the number on one row, the count under it when there
        /// is one. The number's column is as wide as the number needs, and the row is centered as a whole.
        /// </summary>
        void Layout(bool showCount)
        {
            float top = -PadY;
            // Example: valueW 40 gives rowW 210, bar center at -25 and number left edge at 65.
            float valueW = Mathf.Max(30f, _value.preferredWidth);     // as wide as the number needs
            float rowW = BarW + Gap + valueW;
            // The bar first, the number right of it after a gap, the pair centered in the box.
            float barCenter = -rowW / 2f + BarW / 2f;
            float valueLeft = -rowW / 2f + BarW + Gap;

            // The bar (center pivot) and the number (left-middle pivot) share one center line: -10
            // - 12 = -22.
            float barTopY = top - BarH;
            _barRoot.anchoredPosition = new Vector2(barCenter, barTopY);
            _value.rectTransform.anchoredPosition = new Vector2(valueLeft, barTopY);
            // The count row starts at -34.
            top -= BarRowH;

            if (showCount)
            {
                _count.rectTransform.anchoredPosition = new Vector2(0f, top);
                top -= CountH;
            }

            // Box height is 44 without the count and 66 with it; the width stays at Width.
            _panel.sizeDelta = new Vector2(Width, -top + PadY);
        }

        /// <summary>
        /// One panel under the game's own HUD, holding a background (see CopyInventoryBackground), a health
        /// bar (see BuildBar) and two texts: the number right of the bar, and the count under it. The
        /// panel's size is set in Layout each time something changes; this just creates the parts once.
        /// </summary>
        void Build()
        {
            // Prefers the HUD's root object and falls back to the HUD's own transform.
            Transform parent = Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : Hud.instance.transform;
            GameObject go = new GameObject("ResourceScanner_Box", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            _panel = (RectTransform)go.transform;
            // Anchored bottom-center with a top pivot, which is why Position adds the box height.
            _panel.anchorMin = _panel.anchorMax = new Vector2(0.5f, 0f);
            _panel.pivot = new Vector2(0.5f, 1f);
            // A placeholder height; Layout at the end of Build sets the real one.
            _panel.sizeDelta = new Vector2(Width, 60f);

            _group = go.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            // Clicks pass through the box.
            _group.blocksRaycasts = false;
            _group.interactable = false;

            // The inventory window's own background instead of a flat dark rectangle.
            string bkg = CopyInventoryBackground(_panel);

            // The game's own tooltip: its text style is copied, the HUD's hover name otherwise.
            GameObject tip = TooltipPrefab();
            TMP_Text src = null;
            if (tip != null)
                foreach (TMP_Text t in tip.GetComponentsInChildren<TMP_Text>(true))
                {
                    // Case-insensitive name match; the first match in hierarchy order wins.
                    string n = t.gameObject.name.ToLowerInvariant();
                    if (n.Contains("text") && !n.Contains("topic")) { src = t; break; }
                }
            // If this is also null, MakeText keeps the TextMesh Pro defaults.
            if (src == null) src = Hud.instance.m_hoverName;

            // Built before the texts so the texts draw over the bar.
            BuildBar();
            // The number sits right of the bar, level with its middle; the count goes under both and is
            // as wide as the box less its padding (see Layout).
            _value = MakeText("Value", src, 18f, TextAlignmentOptions.MidlineLeft, new Vector2(0f, 0.5f), 120f, BarRowH);
            // The count is 260 - 28 = 232 wide and centered under the row.
            _count = MakeText("Count", src, 16f, TextAlignmentOptions.Top, new Vector2(0.5f, 1f), Width - 2f * PadX, CountH);

            // The number in plain white.
            _value.color = Color.white;

            // Gives the box a size and places the bar before the first Show.
            Layout(true);
            Plugin.Debug("Box built. Background: " + bkg + ", text font: "
                         + (src != null && src.font != null ? src.gameObject.name + "/" + src.font.name : "none")
                         + ", bar: " + (_mainBar != null ? "enemy bar (" + _bars.Count + " parts, main " + _mainBar.gameObject.name + ")" : "plain"));
        }

        /// <summary>
        /// Copies the inventory window's background onto the panel: the window's own image, plus each of its
        /// child images stretched over the whole window, stacked in their own order with their own offsets.
        /// Falls back to a plain translucent panel if there is none.
        /// </summary>
        internal static string CopyInventoryBackground(RectTransform panel)
        {
            string summary = "";
            // Null until the inventory GUI exists, which leads to the plain panel.
            RectTransform inv = InventoryGui.instance != null ? InventoryGui.instance.m_player : null;

            if (inv != null)
            {
                List<Image> parts = new List<Image>();
                Image root = inv.GetComponent<Image>();
                // The window's own image is used only if it has a sprite.
                if (root != null && root.sprite != null) parts.Add(root);
                for (int i = 0; i < inv.childCount; i++)
                {
                    RectTransform rt = inv.GetChild(i) as RectTransform;
                    if (rt == null) continue;
                    Image img = rt.GetComponent<Image>();
                    if (img == null || img.sprite == null) continue;
                    // Only children stretched over the whole window are background layers.
                    bool decor = rt.anchorMin.x <= 0.01f && rt.anchorMin.y <= 0.01f
                              && rt.anchorMax.x >= 0.99f && rt.anchorMax.y >= 0.99f;
                    if (Plugin.DetailedLog.Value)
                        Plugin.Log.LogInfo("Inventory window child '" + rt.name + "' sprite " + img.sprite.name
                                           + " type " + img.type + (decor
                                               ? " (covers window, offsets " + rt.offsetMin + " " + rt.offsetMax + ")" : ""));
                    if (decor) parts.Add(img);
                }

                foreach (Image src in parts)
                {
                    // Layers are added in list order (window first, then children in sibling
                    // order), so later ones draw on top.
                    GameObject go = new GameObject("Bkg_" + src.gameObject.name, typeof(RectTransform));
                    go.transform.SetParent(panel, false);
                    RectTransform rt = (RectTransform)go.transform;
                    // Stretched over the whole box; child layers keep their own offsets.
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    // The window layer fills the box exactly. Child layers keep their pixel
                    // offsets unscaled, so an inset of 8 on the window is also 8 on this box.
                    if (src.transform == inv) { rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero; }
                    else
                    {
                        RectTransform r = src.rectTransform;
                        rt.offsetMin = r.offsetMin;
                        rt.offsetMax = r.offsetMax;
                    }
                    Image img = go.AddComponent<Image>();
                    img.sprite = src.sprite;
                    img.type = src.type;
                    img.material = src.material;
                    img.color = src.color;
                    img.pixelsPerUnitMultiplier = src.pixelsPerUnitMultiplier;
                    img.raycastTarget = false;
                    summary += (summary.Length > 0 ? " + " : "") + src.gameObject.name + "/" + src.sprite.name;
                }
            }

            // Non-empty only if at least one layer was copied.
            if (summary.Length > 0) return "inventory " + summary;

            // An inventory window with no usable layers also ends up here: black at 65% opacity on
            // the panel itself.
            Image fallback = panel.gameObject.AddComponent<Image>();
            fallback.color = new Color(0f, 0f, 0f, 0.65f);
            fallback.raycastTarget = false;
            return "plain";
        }

        TMP_Text MakeText(string name, TMP_Text src, float size, TextAlignmentOptions align, Vector2 pivot, float w, float h)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(_panel, false);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            // With no source, the TextMesh Pro defaults stay.
            if (src != null)
            {
                t.font = src.font;
                t.fontSharedMaterial = src.fontSharedMaterial;
                t.color = src.color;
                t.fontStyle = src.fontStyle;
            }
            t.fontSize = size;
            t.alignment = align;
            // Text wider than its rect is not cut off; Layout measures preferredWidth instead.
            t.overflowMode = TextOverflowModes.Overflow;
            t.raycastTarget = false;
            RectTransform rt = t.rectTransform;
            // Anchored top-center like the bar; the pivot is chosen by each caller.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = pivot;
            rt.sizeDelta = new Vector2(w, h);
            return t;
        }

        /// <summary>
        /// The bar itself: a copy of the game's enemy health bar (from EnemyHud's base hud), each child's
        /// size and position scaled to BarW×BarH. The main part (the one named "fast", else the last one)
        /// gets the color. Falls back to a plain dark frame with a fill if there is no bar to copy.
        /// </summary>
        void BuildBar()
        {
            // Build reruns for each new HUD, so old parts are dropped first.
            _bars.Clear();
            _mainBar = null;

            GameObject source = null;
            try
            {
                if (EnemyHud.instance != null && EnemyHud.instance.m_baseHud != null)
                {
                    GuiBar[] existing = EnemyHud.instance.m_baseHud.GetComponentsInChildren<GuiBar>(true);
                    if (existing.Length > 0)
                    {
                        // If the first part sits directly under the base hud, only that part is
                        // copied.
                        Transform parent = existing[0].transform.parent;
                        source = parent != null && parent != EnemyHud.instance.m_baseHud.transform
                            ? parent.gameObject : existing[0].gameObject;   // the enemy's whole bar object, not just the first part of it
                    }
                }
            }
            catch (Exception e) { Plugin.Debug("Enemy bar lookup failed: " + e.Message); }

            if (source != null)
            {
                RectTransform srcRt = source.transform as RectTransform;
                float w = srcRt != null ? srcRt.rect.width : 0f, h = srcRt != null ? srcRt.rect.height : 0f;
                if (w < 1f && srcRt != null) { w = srcRt.sizeDelta.x; h = srcRt.sizeDelta.y; }   // rect can be 0 before the first layout pass
                // Under 1 pixel no scale can be worked out, so the plain bar is used.
                if (w >= 1f && h >= 1f)
                {
                    GameObject go = Instantiate(source, _panel, false);
                    go.name = "Bar";
                    // The template may be inactive.
                    go.SetActive(true);
                    foreach (TMP_Text t in go.GetComponentsInChildren<TMP_Text>(true)) t.gameObject.SetActive(false);   // the bar's own texts are not used here

                    // Example: a 100×8 source gives sx 1.6 and sy 1.5.
                    float sx = BarW / w, sy = BarH / h;
                    foreach (RectTransform child in go.GetComponentsInChildren<RectTransform>(true))
                    {
                        // The root is sized directly further down.
                        if (child == go.transform) continue;
                        Vector2 size = child.sizeDelta, pos = child.anchoredPosition;
                        // A child that stretches across the whole bar (anchor from 0 to 1) takes whatever
                        // width the panel gives it; scaling its author's pixel size too would double it.
                        if (Mathf.Approximately(child.anchorMin.x, child.anchorMax.x)) { size.x *= sx; pos.x *= sx; }
                        // Same rule for height, and positions are scaled only on fixed-anchor
                        // axes.
                        if (Mathf.Approximately(child.anchorMin.y, child.anchorMax.y)) { size.y *= sy; pos.y *= sy; }
                        child.sizeDelta = size;
                        child.anchoredPosition = pos;
                    }

                    // Anchored at the panel's top middle, drawn from its own center (see Layout).
                    _barRoot = (RectTransform)go.transform;
                    _barRoot.anchorMin = _barRoot.anchorMax = new Vector2(0.5f, 1f);
                    _barRoot.pivot = new Vector2(0.5f, 0.5f);
                    _barRoot.sizeDelta = new Vector2(BarW, BarH);
                    // Drops any scale the source had.
                    _barRoot.localScale = Vector3.one;

                    // Includes inactive parts, so every part gets the fill in Show.
                    _bars.AddRange(go.GetComponentsInChildren<GuiBar>(true));
                    // If several names contain "fast", the last one wins.
                    foreach (GuiBar b in _bars)
                        if (b.gameObject.name.ToLowerInvariant().Contains("fast")) _mainBar = b;
                    // With no "fast" part, the last part found is used.
                    if (_mainBar == null && _bars.Count > 0) _mainBar = _bars[_bars.Count - 1];

                    if (Plugin.DetailedLog.Value)
                    {
                        string kids = "";
                        foreach (RectTransform k in go.GetComponentsInChildren<RectTransform>(true))
                            kids += " " + k.name + "[" + k.sizeDelta.x.ToString("0") + "x" + k.sizeDelta.y.ToString("0") + "]";
                        Plugin.Log.LogInfo("Bar copied from '" + source.name + "' (" + w.ToString("0") + "x" + h.ToString("0") + "):" + kids);
                    }

                    if (_mainBar != null) return;
                    Destroy(go);   // the copy has no GuiBar in it: fall through to the plain bar
                    // Emptied so Show uses the plain fill.
                    _bars.Clear();
                }
            }

            // Fallback: a dark frame with a fill inside, sized in Show.
            GameObject bg = new GameObject("Bar", typeof(RectTransform));
            bg.transform.SetParent(_panel, false);
            Image img = bg.AddComponent<Image>();
            // The frame behind the fill: black at 60% opacity.
            img.color = new Color(0f, 0f, 0f, 0.6f);
            img.raycastTarget = false;
            // Same spot as the copy above (see Layout).
            _barRoot = (RectTransform)bg.transform;
            _barRoot.anchorMin = _barRoot.anchorMax = new Vector2(0.5f, 1f);
            _barRoot.pivot = new Vector2(0.5f, 0.5f);
            _barRoot.sizeDelta = new Vector2(BarW, BarH);

            GameObject fill = new GameObject("Fill", typeof(RectTransform));
            fill.transform.SetParent(_barRoot, false);
            _fallbackFill = fill.AddComponent<Image>();
            _fallbackFill.raycastTarget = false;
            RectTransform fr = _fallbackFill.rectTransform;
            // Anchored left-middle, so only the width changes in Show.
            fr.anchorMin = fr.anchorMax = new Vector2(0f, 0.5f);
            fr.pivot = new Vector2(0f, 0.5f);
            // Starts full.
            fr.sizeDelta = new Vector2(BarW, BarH);
        }

        /// <summary>
        /// The game's tooltip prefab, read off any UITooltip's m_tooltipPrefab field.
        /// </summary>
        static GameObject TooltipPrefab()
        {
            try
            {
                // Includes inactive objects and assets; the first non-null prefab wins.
                foreach (UITooltip t in Resources.FindObjectsOfTypeAll<UITooltip>())
                {
                    // Read by field name through reflection; a failure lands in the catch below.
                    GameObject p = Traverse.Create(t).Field("m_tooltipPrefab").GetValue<GameObject>();
                    if (p != null) return p;
                }
            }
            catch (Exception e) { Plugin.Debug("Tooltip lookup failed: " + e.Message); }
            return null;
        }
    }
}
