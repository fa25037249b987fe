// Stand-in for the engine's math types (UnityEngine): vectors, rotations, matrices, bounds, rects,
// colours and Mathf, with the engine's conventions (a left-handed space, rotations in degrees,
// Euler angles applied z, x, then y). System.Numerics does the work underneath.
using System;
using System.Globalization;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 Num => new N.Vector3(x, y, z);

        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        /// <summary>
        /// Any index other than 0 or 1 gives z here, while the engine throws for an index outside 0
        /// to 2.
        /// </summary>
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float magnitude => Num.Length();
        /// <summary>
        /// A zero vector gives NaN parts here, while the engine returns zero for a very short
        /// vector.
        /// </summary>
        public Vector3 normalized => new Vector3(N.Vector3.Normalize(Num));
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.Num + b.Num);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.Num - b.Num);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.Num * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        internal N.Quaternion q;

        Quaternion(N.Quaternion q) { this.q = q; }

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        // Turns about z, then about x, then about y.
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(Axis(Vector3.up, y) * Axis(Vector3.right, x) * Axis(Vector3.forward, z));
        static N.Quaternion Axis(Vector3 axis, float degrees) => N.Quaternion.CreateFromAxisAngle(axis.Num, degrees * MathF.PI / 180f);

        public static Quaternion Inverse(Quaternion r) => new Quaternion(N.Quaternion.Inverse(r.q));

        // Each angle in 0..360, read back off where the rotation sends the three axes.
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward, r = this * Vector3.right, u = this * Vector3.up;
                return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1f, 1f))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
            }
        }

        static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;

        // a * b turns by b first, then by a.
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion r, Vector3 v) => new Vector3(N.Vector3.Transform(v.Num, r.q));
    }

    public struct Matrix4x4
    {
        // System.Numerics multiplies a point from the left, so products are taken in reverse.
        internal N.Matrix4x4 m;

        Matrix4x4(N.Matrix4x4 m) { this.m = m; }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
            => new Matrix4x4(N.Matrix4x4.CreateScale(s.Num) * N.Matrix4x4.CreateFromQuaternion(q.q) * N.Matrix4x4.CreateTranslation(pos.Num));

        // a * b applies b first, then a.
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.m * a.m);

        public Matrix4x4 inverse { get { N.Matrix4x4.Invert(m, out N.Matrix4x4 i); return new Matrix4x4(i); } }
        public Vector3 MultiplyPoint(Vector3 p) => new Vector3(N.Vector3.Transform(p.Num, m));
        public Vector3 MultiplyVector(Vector3 v) => new Vector3(N.Vector3.TransformNormal(v.Num, m));
    }

    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = new Vector3(N.Vector3.Min(min.Num, point.Num)), hi = new Vector3(N.Vector3.Max(max.Num, point.Num));
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public Vector2 size => new Vector2(width, height);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        /// <summary>
        /// Near zero the floor is 1e-5 here, while the engine's floor is a few times float.Epsilon,
        /// so small values that differ can compare equal here.
        /// </summary>
        public static bool Approximately(float a, float b) => MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), 1e-5f);

        public static float MoveTowards(float current, float target, float maxDelta)
            => MathF.Abs(target - current) <= maxDelta ? target : current + MathF.Sign(target - current) * maxDelta;
    }
}
