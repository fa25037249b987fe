/*
 * Shows the deposit the player aims at with a pickaxe in a HUD window, rendered from the side by a
 * separate camera. Each frame Update checks the player and the aim. A key press opens the window
 * on the aimed deposit. Collect then rereads the deposit's live hit areas by reflection into
 * _pieces, and Render draws them with Graphics.DrawMesh on a private layer. Only an orthographic
 * camera sees that layer; it writes to a RenderTexture shown by a RawImage. Position places the
 * window under the minimap. Open computes the framing (_center, _radius, _ground) once, Render
 * reuses it every frame, and Close drops the deposit and hides the window and camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ResourceScanner
{
    // Hold a pickaxe, look at a deposit and press the X-ray key: the selected deposit is drawn
    // on its own, from the side, in a window below the minimap. One camera with its own layer,
    // enabled only while the window is open.
    public class XRay : MonoBehaviour {
        /// <summary>
        /// One renderer's mesh, with its transform and materials; Index is the hit area it belongs
        /// to, so several pieces can share one index.
        /// </summary>
        private class Piece {
            public int Index;
            public Transform T;
            public Mesh Mesh;
            public Material[] Mats;
        }

        /// <summary>
        /// Cleared by Close; Update treats null as "window closed".
        /// </summary>
        private UnityEngine.Object _object;   // deposit shown in the window
        /// <summary>
        /// Compared with Piece.Index in Render to pick the pieces that get the highlight overlay.
        /// </summary>
        private int _aimed = -1;              // hit area under the crosshair when last seen, -1 if it wasn't
        /// <summary>
        /// Time the shown deposit was last under the crosshair; Update closes the window once
        /// XRayCloseAfter seconds pass without it.
        /// </summary>
        private float _lastAim;
        /// <summary>
        /// Set by Collect, and it counts mined areas too, so the counter reads remaining/all.
        /// </summary>
        private int _total;                   // all areas of the deposit, for the counter
        // Areas drawn in the window; an area drawn by several renderers counts once.
        private int Standing => _pieces.Select(p => p.Index).Distinct().Count();
        /// <summary>
        /// Rebuilt from the deposit on every Collect call, so mined areas drop out on the next
        /// frame.
        /// </summary>
        private readonly List<Piece> _pieces = new List<Piece>();
        private Vector3 _center;              // window geometry, world coordinates
        private float _radius = 1f;
        /// <summary>
        /// Ground height under _center, valid only while _hasGround is true; the ground plane is
        /// skipped otherwise.
        /// </summary>
        private float _ground;
        private bool _hasGround;
        /// <summary>
        /// Last position message written, so the detailed log repeats only on change.
        /// </summary>
        private string _lastLog = "";
        /// <summary>
        /// Reused buffer for GetWorldCorners, to avoid an allocation each frame.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];
        /// <summary>
        /// Gap in HUD units between the minimap's bottom edge and the window.
        /// </summary>
        private const float BelowMinimap = 40f;
        /// <summary>
        /// Pad frames the view on every side and CountH reserves a counter row; with XRaySize 256
        /// the window is 276 x 300.
        /// </summary>
        private const float Pad = 10f;
        private const float CountH = 24f;

        private RectTransform _win;
        private RawImage _raw;
        private TMP_Text _count;
        private int _layer = -1;              // private layer for the window, picked when it first opens
        private Camera _cam;
        private Light _light;
        private RenderTexture _rt;
        private Mesh _quad;
        private Material _planeMat;
        private Material _aimMat;

        // game's private bits, by name, once
        private static FieldInfo _m5Areas, _haHealth, _haMesh, _haRenderer;
        private static FieldInfo _mrAreas, _mrMeshes;

        private void Update() {
            // Turning either setting off hides the window at once.
            if (!Plugin.Enabled.Value || !Plugin.XRay.Value) { Close(); return; }

            Player p = Player.m_localPlayer;
            ItemDrop.ItemData weapon = p != null ? p.GetCurrentWeapon() : null;
            // A window is only possible while the live local player holds a weapon whose skill is
            // Pickaxes.
            bool pickaxe = p != null && !p.IsDead() && weapon != null && weapon.m_shared.m_skillType == Skills.SkillType.Pickaxes;
            if (!pickaxe) { Close(); return; }

            Target t = HealthHud.Current;
            // A deposit target needs a Key; that object is what Collect reads areas from.
            bool aimed = t != null && t.Kind == Kind.Deposit && t.Key != null;

            if (aimed && Input.GetKeyDown(Plugin.XRayKey.Value))
            {
                // Pressing on a different deposit switches to it; pressing on the one already
                // shown changes nothing.
                if (_object == null || _object != t.Key) Open(t.Key);
                // pressed on the open one: keep it
            }

            if (_object == null) { Close(); return; }

            // still aimed at the shown deposit?
            if (aimed && t.Key == _object) { _lastAim = Time.time; _aimed = t.Area; }
            else _aimed = -1;
            // With XRayCloseAfter at 2, looking away for more than two seconds closes the window.
            if (Time.time - _lastAim > Plugin.XRayCloseAfter.Value) { Close(); return; }

            // Any error closes the window, and _object becomes null, so nothing is retried until
            // the key is pressed again.
            try {
                Collect();
                // An empty list means every area is gone, so a fully mined deposit closes its
                // window.
                if (_pieces.Count == 0) { Close(); return; }
                Render();
                _count.text = Standing + "/" + _total + " left";
                Position();
            } catch (Exception e) {
                Plugin.Log.LogWarning("X-ray window failed: " + e);
                Close();
            }
        }

        // window comes up: its own layer, its own texture, its own view, frame from the pieces' bounds
        private void Open(UnityEngine.Object obj) {
            // The layer is chosen once. If none is free, the X-ray setting is switched off, so
            // every later Update closes at once.
            if (_layer < 0) _layer = FreeLayer();
            if (_layer < 0) { Plugin.Log.LogWarning("No free layer for the X-ray camera; X-ray is off."); Plugin.XRay.Value = false; return; }
            // The window must exist before the camera, because BuildCamera hands its texture to
            // _raw.
            if (_win == null) BuildWindow();
            if (_cam == null) BuildCamera();
            _object = obj;
            _lastAim = Time.time;
            Collect();
            if (_pieces.Count == 0) { _object = null; return; }

            // Builds world bounds from the 8 corners of each piece's local mesh bounds. The first
            // flag keeps the default bounds at the origin out of the union.
            Bounds b = new Bounds();
            bool first = true;
            foreach (Piece p in _pieces)
            {
                Bounds lb = p.Mesh.bounds;
                Vector3 min = lb.min, max = lb.max;
                for (int c = 0; c < 8; c++)
                {
                    Vector3 corner = p.T.TransformPoint(new Vector3((c & 1) == 0 ? min.x : max.x, (c & 2) == 0 ? min.y : max.y, (c & 4) == 0 ? min.z : max.z));
                    if (first) { b = new Bounds(corner, Vector3.zero); first = false; }
                    else b.Encapsulate(corner);
                }
            }
            _center = b.center;
            // Radius is the half-diagonal; bounds of 4 x 2 x 4 m give extents (2,1,2) and radius
            // 3. The 0.5 floor keeps tiny deposits framed.
            _radius = Mathf.Max(0.5f, b.extents.magnitude);
            float ground = 0f;
            _hasGround = ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(_center, out ground);
            _ground = _hasGround ? ground : 0f;
            _win.gameObject.SetActive(true);
            _cam.enabled = true;
            // Cast to Component to read the object's name for the log.
            Plugin.Debug("X-ray window opened on " + ((UnityEngine.Component) obj).gameObject.name + ": " + Standing + "/" + _total
                          + " pieces, size " + b.size.x.ToString("0.0") + " x " + b.size.y.ToString("0.0") + " x " + b.size.z.ToString("0.0") + " m"
                          + ", ground " + (_hasGround ? (_ground - b.min.y).ToString("0.0") + " m above the bottom" : "unknown")
                          + ", layer " + _layer + ".");
        }

        private void Close() {
            // Returns early when nothing is open, so calling Close every frame costs nothing and
            // logs once.
            if (_object == null && (_win == null || !_win.gameObject.activeSelf)) return;
            if (_object != null || _win != null) Plugin.Debug("X-ray window closed.");
            _object = null;
            _pieces.Clear();
            if (_win != null) _win.gameObject.SetActive(false);
            if (_cam != null) _cam.enabled = false;
        }

        private static int FreeLayer() {
            // Searches from 31 down to 8, so layers 0 to 7 are never used; a layer with no name
            // counts as free.
            for (int i = 31; i >= 8; i--)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) return i;
            return -1;
        }

        // ----- the deposit's own parts -----------------------------------------------------------

        private void Collect() {
            // MineRock5 is tried first; a deposit of neither type leaves the list empty, which
            // closes the window.
            _pieces.Clear();
            MineRock5 m5 = _object as MineRock5;
            if (m5 != null) { Collect5(m5); return; }
            MineRock mr = _object as MineRock;
            if (mr != null) CollectOld(mr);
        }

        private void Collect5(MineRock5 m5) {
            if (_m5Areas == null) {
                _m5Areas = AccessTools.Field(typeof(MineRock5), "m_hitAreas");
                // The nested HitArea type is found by name, public or not, and its three fields
                // are read from it.
                Type ha = typeof(MineRock5).GetNestedType("HitArea", BindingFlags.NonPublic | BindingFlags.Public);
                _haHealth = AccessTools.Field(ha, "m_health");
                _haMesh = AccessTools.Field(ha, "m_meshFilter");
                _haRenderer = AccessTools.Field(ha, "m_meshRenderer");
            }
            System.Collections.IList areas = _m5Areas.GetValue(m5) as System.Collections.IList;
            if (areas == null) return;
            _total = areas.Count;
            for (int i = 0; i < areas.Count; i++) {
                object area = areas[i];
                // Areas at zero health count toward _total but are not drawn.
                if ((float) _haHealth.GetValue(area) <= 0f) continue;
                MeshFilter mf = _haMesh.GetValue(area) as MeshFilter;
                MeshRenderer mr = _haRenderer.GetValue(area) as MeshRenderer;
                Add(i, mf, mr);
            }
        }

        private void CollectOld(MineRock mr) {
            if (_mrAreas == null) {
                _mrAreas = AccessTools.Field(typeof(MineRock), "m_hitAreas");
                _mrMeshes = AccessTools.Field(typeof(MineRock), "m_areaMeshes");
            }
            Collider[] cols = _mrAreas.GetValue(mr) as Collider[];
            MeshRenderer[][] meshes = _mrMeshes.GetValue(mr) as MeshRenderer[][];
            if (cols == null) return;
            _total = cols.Length;
            for (int i = 0; i < cols.Length; i++) {
                // A missing or inactive collider counts as mined. m_areaMeshes is indexed in step
                // with the colliders, and short or null entries are skipped.
                if (cols[i] == null || !cols[i].gameObject.activeInHierarchy) continue;
                if (meshes == null || i >= meshes.Length || meshes[i] == null) continue;
                foreach (MeshRenderer r in meshes[i])
                    Add(i, r != null ? r.GetComponent<MeshFilter>() : null, r);
            }
        }

        private void Add(int index, MeshFilter mf, MeshRenderer mr) {
            // Pieces without a filter, mesh, renderer or any material are dropped.
            if (mf == null || mf.sharedMesh == null || mr == null) return;
            Piece p = new Piece();
            p.Index = index;
            p.T = mf.transform;
            p.Mesh = mf.sharedMesh;
            p.Mats = mr.sharedMaterials;
            if (p.Mats == null || p.Mats.Length == 0) return;
            _pieces.Add(p);
        }

        // ----- render the window texture ---------------------------------------------------------

        private void Render() {
            // view along the main camera's heading, tilted down
            Transform main = Camera.main != null ? Camera.main.transform : null;
            // Follows the main camera's yaw and looks 35 degrees down, so the window turns with
            // the player's view.
            float heading = main != null ? main.eulerAngles.y : 0f;
            Quaternion rot = Quaternion.Euler(35f, heading, 0f);
            // For radius 3: dist is 14, orthographicSize is 3.15 (5% margin), and the far clip is
            // 14 + 6 + 5 = 25, past the deposit's far side.
            float dist = _radius * 3f + 5f;
            _cam.transform.position = _center - rot * Vector3.forward * dist;
            _cam.transform.rotation = rot;
            _cam.orthographicSize = _radius * 1.05f;
            _cam.nearClipPlane = 0.1f;
            _cam.farClipPlane = dist + _radius * 2f + 5f;
            // The light is set relative to the view, so the shading stays the same whichever way
            // the player faces.
            _light.transform.rotation = rot * Quaternion.Euler(25f, -35f, 0f);

            foreach (Piece p in _pieces) {
                Matrix4x4 m = p.T.localToWorldMatrix;
                int subs = p.Mesh.subMeshCount;
                for (int s = 0; s < subs; s++) {
                    // A submesh beyond the material list reuses the last material; 3 submeshes
                    // with 2 materials draw submesh 2 with Mats[1].
                    Material mat = p.Mats[Mathf.Min(s, p.Mats.Length - 1)];
                    if (mat != null) Graphics.DrawMesh(p.Mesh, m, mat, _layer, _cam, s);
                }
                // The aimed area is drawn a second time with the translucent yellow material, a
                // tint over the same surface.
                if (p.Index == _aimed)
                    for (int s = 0; s < subs; s++) Graphics.DrawMesh(p.Mesh, m, _aimMat, _layer, _cam, s);
            }
            if (Plugin.XRayGroundPlane.Value && _hasGround) {
                float ps = _radius * 2.4f;
                // The unit quad lies in the XZ plane; scaling by 2.4 x radius gives a square wider
                // than the deposit, at ground height under its centre.
                Matrix4x4 pm = Matrix4x4.TRS(new Vector3(_center.x, _ground, _center.z), Quaternion.identity, new Vector3(ps, 1f, ps));
                Graphics.DrawMesh(_quad, pm, _planeMat, _layer, _cam);
            }
        }

        private void BuildCamera() {
            int size = Mathf.RoundToInt(Plugin.XRaySize.Value);
            // Square texture of XRaySize pixels with a 24-bit depth buffer.
            _rt = new RenderTexture(size, size, 24, RenderTextureFormat.ARGB32);
            _rt.name = "ResourceScanner_XRay";
            GameObject go = new GameObject("ResourceScanner_XRayCamera");
            UnityEngine.Object.DontDestroyOnLoad(go);             // outlives the window, costs nothing while disabled
            _cam = go.AddComponent<Camera>();
            _cam.enabled = false;
            _cam.orthographic = true;
            _cam.clearFlags = CameraClearFlags.SolidColor;
            // A fully transparent clear colour lets the window's background show around the
            // deposit.
            _cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            _cam.cullingMask = 1 << _layer;                       // own layer only
            _cam.targetTexture = _rt;
            _cam.renderingPath = RenderingPath.Forward;
            _cam.allowHDR = false;
            _cam.allowMSAA = false;
            _cam.useOcclusionCulling = false;
            _cam.depth = -50f;
            _raw.texture = _rt;

            // a directional light for the window, on only while this camera renders
            GameObject lo = new GameObject("ResourceScanner_XRayLight");
            lo.transform.SetParent(go.transform, false);
            _light = lo.AddComponent<Light>();
            _light.type = LightType.Directional;
            _light.intensity = 1.1f;
            _light.color = new Color(1f, 0.97f, 0.9f);
            _light.shadows = LightShadows.None;
            _light.cullingMask = 1 << _layer;
            _light.enabled = false;

            // Global callbacks switch the light on only while this camera renders; OnDestroy
            // removes them.
            Camera.onPreCull += LightOn;
            Camera.onPostRender += LightOff;

            _quad = new Mesh();
            // Two triangles over a 1 x 1 square centred on the origin in the XZ plane; culling is
            // off in its material, so winding does not matter.
            _quad.vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0.5f) };
            _quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            _quad.RecalculateNormals();
            _quad.RecalculateBounds();

            // flat translucent materials for the ground plane and the aimed highlight
            Shader flat = Shader.Find("Hidden/Internal-Colored");
            _planeMat = Translucent(flat, new Color(0.45f, 0.33f, 0.2f, 0.45f));
            _aimMat = Translucent(flat, new Color(1f, 0.9f, 0.3f, 0.35f));
        }

        private void LightOn(Camera c) { if (c == _cam && _light != null) _light.enabled = true; }
        private void LightOff(Camera c) { if (c == _cam && _light != null) _light.enabled = false; }

        private void OnDestroy() {
            Camera.onPreCull -= LightOn;
            Camera.onPostRender -= LightOff;
        }

        private static Material Translucent(Shader sh, Color c) {
            Material m = new Material(sh);
            // Kept out of the hierarchy, never saved, and not unloaded with scenes.
            m.hideFlags = HideFlags.HideAndDontSave;
            m.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
            m.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            m.SetInt("_Cull", (int) UnityEngine.Rendering.CullMode.Off);
            // No depth write, so overlays hide nothing; LessEqual lets nearer rock still cover
            // them.
            m.SetInt("_ZWrite", 0);
            m.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.LessEqual);
            m.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Transparent;
            m.color = c;
            return m;
        }

        // ----- the window on the hud -------------------------------------------------------------

        private void BuildWindow() {
            Transform root = Hud.instance != null && Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : null;
            // Throws when the HUD is missing.
            if (root == null) throw new Exception("HUD not ready");
            float size = Plugin.XRaySize.Value;

            GameObject go = new GameObject("ResourceScanner_XRayWindow", typeof(RectTransform));
            go.transform.SetParent(root, false);
            _win = (RectTransform) go.transform;
            // Top-right anchor and top-centre pivot are the start values; Position resets the
            // anchors each frame.
            _win.anchorMin = _win.anchorMax = new Vector2(1f, 1f);
            _win.pivot = new Vector2(0.5f, 1f);
            _win.sizeDelta = new Vector2(size + Pad * 2f, size + Pad * 2f + CountH);
            CanvasGroup cg = go.AddComponent<CanvasGroup>();
            cg.blocksRaycasts = false;
            cg.interactable = false;

            // Borrows the inventory panel's background so the window matches the game's HUD.
            HealthHud.CopyInventoryBackground(_win);

            GameObject vob = new GameObject("View", typeof(RectTransform));
            vob.transform.SetParent(_win, false);
            _raw = vob.AddComponent<RawImage>();
            _raw.raycastTarget = false;
            // A window rebuilt for a new HUD takes the kept camera's texture here; the first one gets
            // it from BuildCamera.
            _raw.texture = _rt;
            RectTransform vr = _raw.rectTransform;
            vr.anchorMin = vr.anchorMax = new Vector2(0.5f, 1f);
            vr.pivot = new Vector2(0.5f, 1f);
            vr.sizeDelta = new Vector2(size, size);
            vr.anchoredPosition = new Vector2(0f, -Pad);

            GameObject cob = new GameObject("Count", typeof(RectTransform));
            cob.transform.SetParent(_win, false);
            TextMeshProUGUI txt = cob.AddComponent<TextMeshProUGUI>();
            // The counter copies the hover-name font when one exists.
            TMP_Text src = Hud.instance.m_hoverName;
            if (src != null) { txt.font = src.font; txt.fontSharedMaterial = src.fontSharedMaterial; }
            txt.fontSize = 16f;
            txt.color = Color.white;
            txt.alignment = TextAlignmentOptions.Center;
            txt.raycastTarget = false;
            RectTransform cr = txt.rectTransform;
            cr.anchorMin = cr.anchorMax = new Vector2(0.5f, 0f);
            cr.pivot = new Vector2(0.5f, 0f);
            cr.sizeDelta = new Vector2(size, CountH);
            cr.anchoredPosition = new Vector2(0f, 5f);
            _count = txt;

            // Stays hidden until Open activates it.
            go.SetActive(false);
        }

        // under the minimap while there is one, corner fallback otherwise
        private void Position() {
            RectTransform parent = _win.parent as RectTransform;
            Vector2 offset = new Vector2(Plugin.XRayOffsetX.Value, Plugin.XRayOffsetY.Value);
            RawImage map = Minimap.instance != null ? Minimap.instance.m_mapImageSmall : null;
            if (parent != null && map != null && map.gameObject.activeInHierarchy) {
                map.rectTransform.GetWorldCorners(_corners);
                // Corners 0 and 3 are the map's bottom-left and bottom-right, so this is the
                // middle of its bottom edge, taken into the parent's space.
                Vector3 centerWorld = (_corners[0] + _corners[3]) * 0.5f;
                Vector3 local = parent.InverseTransformPoint(centerWorld);
                _win.anchorMin = _win.anchorMax = new Vector2(0.5f, 0.5f);
                // The window's top-centre pivot sits BelowMinimap under that point, plus a tenth
                // of its height; for height 300 that is 40 + 30 = 70 units below.
                _win.localPosition = new Vector3(local.x + offset.x,
                                                 local.y - BelowMinimap - _win.sizeDelta.y * 0.1f + offset.y, 0f);
            }
            else {
                _win.anchorMin = _win.anchorMax = new Vector2(1f, 1f);
                // With no minimap, the window's right edge sits 20 units in from the right and its
                // top 260 units down, plus the configured offsets.
                _win.anchoredPosition = new Vector2(-_win.sizeDelta.x / 2f - 20f + offset.x, -260f + offset.y);
            }
            if (Plugin.DetailedLog.Value) {
                string where = "X-ray window at " + _win.localPosition.x.ToString("0") + ", " + _win.localPosition.y.ToString("0")
                               + (map != null && map.gameObject.activeInHierarchy ? " (under minimap)" : " (no minimap)");
                if (where != _lastLog) { _lastLog = where; Plugin.Log.LogInfo(where); }
            }
        }
    }
}
