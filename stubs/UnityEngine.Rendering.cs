// Stand-in for the engine's rendering (UnityEngine, UnityEngine.Rendering): cameras, lights,
// textures, meshes and materials hold their settings, and Graphics.DrawMesh keeps what each camera
// was given this frame, so a run can see it. No renderer is rebuilt here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }
    public enum LightType { Directional = 1, Point = 2 }
    public enum LightShadows { None, Hard, Soft }
    public enum RenderTextureFormat { ARGB32 }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull, onPostRender;

        public bool orthographic, allowHDR = true, allowMSAA = true, useOcclusionCulling = true;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public float depth, orthographicSize = 5f, nearClipPlane = 0.3f, farClipPlane = 1000f;

        // The enabled camera tagged MainCamera.
        public static Camera main => Array.Find(Resources.FindObjectsOfTypeAll<Camera>(),
            c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public Color color = Color.white;
        public LightShadows shadows;
        public int cullingMask = -1;
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        public readonly int width, height, depth;
        public readonly RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, while the engine returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public readonly Shader shader;
        public readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public Color color = Color.white;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public void SetInt(string name, int value) => ints[name] = value;
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public int subMeshCount = 1;
        public Bounds bounds;

        /// <summary>
        /// The getter hands out the stored array, so writing into it changes the mesh without new
        /// bounds, while the engine returns a copy.
        /// </summary>
        public Vector3[] vertices { get => _vertices; set { _vertices = value; RecalculateBounds(); } }

        // Nothing is lit here, so there are no normals to work out.
        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            bounds = new Bounds(_vertices.Length > 0 ? _vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in _vertices) bounds.Encapsulate(v);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
    }

    public static class Graphics
    {
        public struct Draw
        {
            public Mesh mesh;
            public Matrix4x4 matrix;
            public Material material;
            public int layer, submesh;
            public Camera camera;
        }

        // What was given to the cameras this frame; Engine.Frame empties it.
        public static readonly List<Draw> drawn = new List<Draw>();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex = 0)
            => drawn.Add(new Draw { mesh = mesh, matrix = matrix, material = material, layer = layer, camera = camera, submesh = submeshIndex });
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off }
    public enum CompareFunction { LessEqual = 4 }
    public enum RenderQueue { Transparent = 3000 }
}
