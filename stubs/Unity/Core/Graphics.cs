// Stand-in for Unity's assets and scene components that the game reads back: meshes,
// shaders, textures, materials, renderers, fog, the Animator, cameras and terrains. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private readonly List<Vector3> verts = new List<Vector3>();
        private readonly List<int> tris = new List<int>();
        private readonly List<Vector2> uv0 = new List<Vector2>();
        private readonly List<Color> cols = new List<Color>();
        private int declaredVertexCount;

        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public int vertexCount { get { return verts.Count > 0 ? verts.Count : declaredVertexCount; } }
        public Vector3[] vertices { get { return verts.ToArray(); } set { verts.Clear(); verts.AddRange(value); } }
        public int[] triangles { get { return tris.ToArray(); } set { tris.Clear(); tris.AddRange(value); } }
        public Color[] colors { get { return cols.ToArray(); } set { cols.Clear(); cols.AddRange(value); } }

        /// <summary>The engine's hint for meshes rewritten often; nothing to keep here.</summary>
        public void MarkDynamic() { }
        public void Clear() { verts.Clear(); tris.Clear(); uv0.Clear(); cols.Clear(); declaredVertexCount = 0; }
        public void SetVertices(List<Vector3> v) { verts.Clear(); verts.AddRange(v); }
        /// <summary>Only channel 0 is kept (the one the game writes).</summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) { uv0.Clear(); uv0.AddRange(v); } }
        public void SetColors(List<Color> c) { cols.Clear(); cols.AddRange(c); }
        /// <summary>
        /// The submesh index is ignored, so each call replaces the whole triangle list. Unity keeps
        /// one index list per submesh and sets only the one named.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) { tris.Clear(); tris.AddRange(t); }
        public void SetTriangles(int[] t, int submesh) { tris.Clear(); tris.AddRange(t); }

        public void RecalculateBounds()
        {
            if (verts.Count == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }

        [Serializable]
        private sealed class MeshFile
        {
            public string name = "";
            public int vertexCount;
            public Vector3[] vertices;
            public int[] triangles;
            public Matrix4x4[] bindposes;
        }

        /// <summary>Reads the plain mesh form kept under Resources (*.mesh.json).</summary>
        internal static Mesh FromJson(string json)
        {
            MeshFile f = JsonUtility.FromJson<MeshFile>(json);
            var m = new Mesh { name = f.name, declaredVertexCount = f.vertexCount, bindposes = f.bindposes ?? new Matrix4x4[0] };
            if (f.vertices != null) m.vertices = f.vertices;
            if (f.triangles != null) m.triangles = f.triangles;
            m.RecalculateBounds();
            return m;
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        /// <summary>A unique id per property name, the same for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }

        private static readonly HashSet<string> Pipeline = new HashSet<string>
        {
            "Universal Render Pipeline/Lit", "Universal Render Pipeline/Unlit", "Universal Render Pipeline/Simple Lit",
            "Universal Render Pipeline/Particles/Unlit", "UI/Default", "Sprites/Default", "Unlit/Color", "Unlit/Texture",
            "Standard", "TextMeshPro/Mobile/Distance Field", "TextMeshPro/Distance Field",
            "Hidden/Universal Render Pipeline/UberPost", "Hidden/Universal Render Pipeline/BokehDepthOfField",
            "Hidden/Universal Render Pipeline/ScreenSpaceAmbientOcclusion",
        };

        /// <summary>The pipeline's shaders run; a shader file runs when it has a SubShader.</summary>
        public bool isSupported { get; private set; }

        /// <summary>The pipeline's shaders, or a placeholder shader file under Resources whose first line is `Shader "name"`.</summary>
        public static Shader Find(string name)
        {
            if (Pipeline.Contains(name)) return new Shader { name = name, isSupported = true };
            if (Directory.Exists(Resources.Root))
                foreach (string f in Directory.GetFiles(Resources.Root, "*.shader", SearchOption.AllDirectories))
                {
                    Shader s = FromFile(f);
                    if (s.name == name) return s;
                }
            return null;
        }

        internal static Shader FromFile(string file)
        {
            string first = File.ReadAllText(file).Trim();
            bool runs = first.Contains("SubShader");
            int a = first.IndexOf('"'), b = a >= 0 ? first.IndexOf('"', a + 1) : -1;
            return new Shader { name = b > a ? first.Substring(a + 1, b - a - 1) : Path.GetFileNameWithoutExtension(file), isSupported = runs };
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>A sprite asset; nothing is drawn from it.</summary>
    public sealed class Sprite : Object { }

    /// <summary>Pixels kept in memory, bottom row first as in Unity.</summary>
    public sealed class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
            this.format = format;
        }

        internal void Resize(int w, int h)
        {
            width = Math.Max(1, w);
            height = Math.Max(1, h);
            pixels = new Color32[width * height];
        }

        /// <summary>
        /// Unity rejects an array shorter than width × height. Here a short array fills only the
        /// first pixels, bottom row first, and a longer one is cut at the texture's size.
        /// </summary>
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// In Unity, Apply uploads the pixels, and makeNoLongerReadable frees the CPU copy so later
        /// reads fail. Here every overload does nothing, and the pixels stay readable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        internal byte[] ToRgbaTopDown()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int o = (y * width + x) * 4;
                    data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
                }
            return data;
        }
    }

    /// <summary>Image encoding and decoding, handed on to StbImageSharp and StbImageWriteSharp.</summary>
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }
        /// <summary>
        /// markNonReadable is ignored, and format keeps its previous value, whereas Unity changes
        /// the texture format to match the loaded image.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            StbImageSharp.ImageResult img;
            try
            {
                img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.Resize(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int o = (y * img.Width + x) * 4;
                    tex.pixels[(img.Height - 1 - y) * img.Width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
                }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using var ms = new MemoryStream();
            StbImageWriteSharp.StbImageWrite.stbi_write_png_compression_level = 1;
            new StbImageWriteSharp.ImageWriter().WritePng(tex.ToRgbaTopDown(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToJPG(tex, 75); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(tex.ToRgbaTopDown(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }
    }

    /// <summary>A shader with its property values (colours kept by property id), colour and main texture.</summary>
    public sealed class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public Shader shader { get; set; }
        /// <summary>
        /// In Unity, color and mainTexture read and write the shader's main colour and main texture
        /// properties, so SetColor or SetTexture on those properties reaches them. Here they are
        /// plain fields, kept apart from the colors and textures maps.
        /// </summary>
        public Color color = Color.white;
        public Texture mainTexture;

        /// <summary>Texture slots of the pipeline's lit and unlit shaders.</summary>
        private static readonly string[] TextureSlots = { "_BaseMap", "_MainTex", "_EmissionMap" };
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; }
        public void SetColor(int nameID, Color value) { colors[nameID] = value; }
        /// <summary>
        /// Unity asks the shader about any of its properties. Here the answer is true only for the
        /// three texture slot names when the shader is not null, and false for colour and all other
        /// properties.
        /// </summary>
        public bool HasProperty(string name) { return shader != null && Array.IndexOf(TextureSlots, name) >= 0; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        /// <summary>World-space box around the mesh (MeshFilter's, or the skinned renderer's own).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = this is SkinnedMeshRenderer s ? s.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3(i % 2 == 0 ? local.min.x : local.max.x,
                        i / 2 % 2 == 0 ? local.min.y : local.max.y, i / 4 == 0 ? local.min.z : local.max.z)));
                return world;
            }
        }

        /// <summary>Enabled, active and inside some enabled camera's view frustum.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(c), bounds)) return true;
                return false;
            }
        }
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
    }

    /// <summary>Linear fog distances of the scene.</summary>
    public static class RenderSettings
    {
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Renderer
    {
        public bool receiveShadows = true;
        public Rendering.LightProbeUsage lightProbeUsage = Rendering.LightProbeUsage.BlendProbes;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage = Rendering.ReflectionProbeUsage.BlendProbes;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
    }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw, UpperChest = 54,
    }

    public sealed class AnimationClip : Object { }
    public struct AnimatorClipInfo { public AnimationClip clip; public float weight; }

    /// <summary>Keeps the speed; human bones are the descendants named after HumanBodyBones. No controller plays clips.</summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;

        public int GetCurrentAnimatorClipInfoCount(int layerIndex) { return 0; }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            string n = bone.ToString();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t.name == n) return t;
            return null;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        /// <summary>
        /// Unity's aspect can be set and follows the camera's pixel rect. Here it is read-only,
        /// taken from the screen size, and 1 when the height is 0.
        /// </summary>
        public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>World to view space with Unity's flip: the camera looks down -z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }
        public Matrix4x4 projectionMatrix { get { return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); } }

        /// <summary>Screen pixels (origin bottom-left); z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector4 c = projectionMatrix * (worldToCameraMatrix * new Vector4(p.x, p.y, p.z, 1f));
            float w = Mathf.Abs(c.w) < 1e-6f ? 1e-6f : c.w;
            return new Vector3((c.x / w * 0.5f + 0.5f) * Screen.width, (c.y / w * 0.5f + 0.5f) * Screen.height, c.w);
        }
    }

    public sealed class TerrainData : Object
    {
        private float[,] heights = new float[2, 2];
        public Vector3 size = new Vector3(1000f, 600f, 1000f);

        /// <summary>Sets a square heightmap of normalised heights (0..1 of size.y), indexed [y, x] as in Unity.</summary>
        public void SetHeights(int xBase, int yBase, float[,] h)
        {
            // Unity sizes the grid by heightmapResolution, and SetHeights never resizes it. Here a
            // block written at 0,0 with more rows than the grid replaces the grid with one of the
            // block's size. Otherwise, a block that runs past the grid throws
            // IndexOutOfRangeException.
            if (xBase == 0 && yBase == 0 && h.GetLength(0) > heights.GetLength(0)) heights = new float[h.GetLength(0), h.GetLength(1)];
            for (int y = 0; y < h.GetLength(0); y++)
                for (int x = 0; x < h.GetLength(1); x++)
                    heights[yBase + y, xBase + x] = h[y, x];
        }

        /// <summary>Bilinear height at normalised coordinates, in metres above the terrain's base.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            int n = heights.GetLength(0) - 1;
            float fx = Mathf.Clamp01(x) * n, fy = Mathf.Clamp01(y) * n;
            int x0 = Mathf.Min((int)fx, n - 1), y0 = Mathf.Min((int)fy, n - 1);
            float tx = fx - x0, ty = fy - y0;
            float a = Mathf.Lerp(heights[y0, x0], heights[y0, x0 + 1], tx);
            float b = Mathf.Lerp(heights[y0 + 1, x0], heights[y0 + 1, x0 + 1], tx);
            return Mathf.Lerp(a, b, ty) * size.y;
        }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData = new TerrainData();

        public static Terrain[] activeTerrains
        {
            get { return Array.FindAll(FindObjectsByType<Terrain>(FindObjectsSortMode.None), t => t.enabled); }
        }

        /// <summary>Height of the terrain surface under a world position, relative to the terrain's y.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 o = transform.position;
            Vector3 s = terrainData.size;
            return terrainData.GetInterpolatedHeight((worldPosition.x - o.x) / s.x, (worldPosition.z - o.z) / s.z);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}
