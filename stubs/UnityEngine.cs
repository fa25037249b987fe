// Stand-in for the Unity engine's object model (UnityEngine): objects, components, transforms,
// the frame loop, input, layers and physics, with the members the plug-in calls and what the start
// needs to set a scene up. It is not the engine: there is no scene file, renderer or layout pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave = 61 }

    public class Object
    {
        internal bool _destroyed;

        public virtual string name { get; set; } = "";
        public HideFlags hideFlags;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool Alive(Object o) => o is not null && !o._destroyed;
        public override string ToString() => name;

        internal Object Clone() => (Object)MemberwiseClone();

        // There are no scenes to load here.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Everything goes at once here, children first, while the engine waits until the end of
        /// the frame, so later code in the same frame sees null here sooner.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                for (int i = go.transform.childCount - 1; i >= 0; i--) Destroy(go.transform.GetChild(i).gameObject);
                go.transform.SetParent(null, false);
                foreach (Component c in go.components) c._destroyed = true;
                GameObject.All.Remove(go);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
            if (obj is not null) obj._destroyed = true;
        }

        // Copies the whole tree with its components; references between them are not remapped.
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            // The copies get no Awake here, while the engine runs Awake on the components of an
            // active copy.
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        bool _active = true;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            transform = (Transform)AddComponent(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
            foreach (Type t in components) if (t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Awake runs here even when the object is inactive, while the engine holds it until
            // the object first becomes active.
            Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform._children) child.gameObject.Collect(found, includeInactive);
        }

        internal GameObject Copy()
        {
            var go = (GameObject)Clone();
            go.components = new List<Component>();
            All.Add(go);
            foreach (Component c in components)
            {
                var k = (Component)c.Clone();
                k.gameObject = go;
                go.components.Add(k);
                if (k is Transform t) { go.transform = t; t._parent = null; t._children = new List<Transform>(); }
            }
            foreach (Transform child in transform._children) child.gameObject.Copy().transform.SetParent(go.transform, false);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        Vector3 _localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            // Only position and rotation are kept, while the engine also adjusts localScale so the
            // world scale stays.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent) if (t == parent) return true;
            return false;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint(p);
        public Vector3 InverseTransformPoint(Vector3 p) => localToWorldMatrix.inverse.MultiplyPoint(p);
    }

    /// <summary>
    /// A UI rectangle: its rect follows the parent's rect, the anchors and sizeDelta; localPosition
    /// is where the anchors and anchoredPosition put the pivot in the parent's space.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f), anchoredPosition;

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(parent is RectTransform p ? p.rect.size : Vector2.zero, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorPoint
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                Rect r = p.rect;
                Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 p = AnchorPoint + anchoredPosition; return new Vector3(p.x, p.y, base.localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y) - AnchorPoint; base.localPosition = new Vector3(0f, 0f, value.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        // Bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }
    }

    public static class Resources
    {
        // Every live component of the type, active or not.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => GameObject.All.SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    /// <summary>
    /// The engine's frame loop, which the host drives here: each frame moves the clock, holds the
    /// keys pressed in it and runs Update on every enabled MonoBehaviour of every active object.
    /// </summary>
    public static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(Component c, string method)
        {
            var key = (c.GetType(), method);
            if (!Methods.TryGetValue(key, out MethodInfo m))
                Methods[key] = m = key.Item1.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public static void Frame(float deltaTime, params KeyCode[] keysDown)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.down = keysDown;
            Graphics.drawn.Clear();
            // Only Update runs here, with no Start, LateUpdate, OnEnable or OnDisable, which the
            // engine calls around it.
            foreach (GameObject go in GameObject.All.ToArray())
                if (!go._destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour b && b.enabled && !b._destroyed) Call(b, "Update");
            Input.down = Array.Empty<KeyCode>();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, LeftShift, LeftControl, LeftAlt,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        internal static KeyCode[] down = Array.Empty<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => Array.IndexOf(down, key) >= 0;
    }

    public struct LayerMask
    {
        // The engine's built-in layers; the game names its own from 8 up.
        public static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public static string LayerToName(int layer) => names[layer];
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public abstract class Collider : Component
    {
        // How far along the ray a sphere of this radius first touches the collider from outside.
        internal abstract bool Cast(Vector3 origin, float radius, Vector3 direction, out float distance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        internal override bool Cast(Vector3 origin, float radius, Vector3 direction, out float distance)
        {
            // A slab test in the box's own space with the box grown by the radius; the direction
            // is carried over unnormalized, so the distance along it is the same in both spaces.
            Matrix4x4 world = transform.localToWorldMatrix, local = world.inverse;
            Vector3 o = local.MultiplyPoint(origin), d = local.MultiplyVector(direction);
            Vector3 grow = new Vector3(radius / world.MultiplyVector(Vector3.right).magnitude,
                radius / world.MultiplyVector(Vector3.up).magnitude, radius / world.MultiplyVector(Vector3.forward).magnitude);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2f + grow[i], lo = center[i] - half, hi = center[i] + half;
                if (MathF.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo || o[i] > hi) near = float.PositiveInfinity;
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            // As in the engine, a collider the cast starts inside is not hit.
            distance = near;
            return near <= far && near >= 0f;
        }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => SphereCastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);

        // Every collider of an active object along the way; all of them are on a hit layer and
        // none is a trigger here.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Resources.FindObjectsOfTypeAll<Collider>())
                if (c.gameObject.activeInHierarchy && c.Cast(origin, radius, direction.normalized, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d });
            return hits.ToArray();
        }
    }
}
