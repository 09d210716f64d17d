// Stand-in for Unity's renderers and meshes (Renderer, SpriteRenderer, LineRenderer, TrailRenderer, MeshRenderer,
// MeshFilter, Mesh, MaterialPropertyBlock), Graphics, ScreenCapture and Gizmos. Nothing is drawn: renderers and
// meshes keep their values (Instantiate copies them), property blocks keep nothing; Graphics.Blit fills a render
// texture with the material's colour; a screenshot is a blank image of the screen's size; gizmos draw nothing and
// keep nothing.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = { new Material() };
        [SerializeField] int m_SortingLayerID;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;
        [NonSerialized] bool instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                instanced = false;
            }
        }

        /// <summary>This renderer's own copy of its materials, made at the first access, as Unity does.</summary>
        public Material material
        {
            get { Instance(); return sharedMaterial; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
        }

        void Instance()
        {
            if (instanced) return;
            m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
            instanced = true;
        }

        /// <summary>
        /// The block is ignored here, unlike Unity, where its values override the materials'
        /// properties when this renderer is drawn.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [SerializeField] Material m_TrailMaterial = new Material();

        public Material trailMaterial { get { return m_TrailMaterial; } set { m_TrailMaterial = value; } }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = { Vector3.zero, new Vector3(0, 0, 1) };
        [SerializeField] bool m_UseWorldSpace = true;
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] Color m_EndColor = Color.white;
        [SerializeField] float m_WidthMultiplier = 1f;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
        public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] Gradient m_ColorGradient = new Gradient();

        public Gradient colorGradient { get { return m_ColorGradient; } set { m_ColorGradient = value; } }

        /// <summary>Removes the trail's points; a trail here never has any, since nothing moves it between frames.</summary>
        public void Clear() { }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Triangles = new int[0];
        Color[] m_Colors = new Color[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                if (value.Length == 0) { bounds = new Bounds(); return; }
                Vector3 lo = value[0], hi = value[0];
                foreach (var v in value)
                {
                    lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                    hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
                }
                var b = new Bounds();
                b.SetMinMax(lo, hi);
                bounds = b;
            }
        }

        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        /// <summary>
        /// Triangle indices are not checked against the vertex count here, unlike Unity, which
        /// rejects triangles that refer to vertices out of range and reports an error.
        /// </summary>
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }

        /// <summary>The box around the vertices, recomputed as they are set.</summary>
        public Bounds bounds { get; set; }

        /// <summary>Normals serve lighting only, which nothing does here.</summary>
        public void RecalculateNormals() { }

        /// <summary>Hands the mesh to the graphics card, which there is none of here.</summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public sealed class MaterialPropertyBlock
    {
        /// <summary>
        /// These setters keep nothing here, unlike Unity, where the block stores each value so that
        /// it can be read back with the matching getters and applied through a renderer.
        /// </summary>
        public void SetFloat(string name, float value) { }
        public void SetFloatArray(string name, float[] values) { }
        public void SetVectorArray(string name, Vector4[] values) { }
        public void SetTexture(string name, Texture value) { }
    }

    public static class Graphics
    {
        /// <summary>Draws a full-screen quad with the material into dest: here the material's colour fills it.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (dest != null) dest.Fill(mat != null ? mat.color : Color.white);
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size; a relative path is taken from the project folder (the
        /// parent of Application.dataPath), as the editor does.</summary>
        public static void CaptureScreenshot(string filename)
        {
            var path = Path.IsPathRooted(filename) ? filename : Path.Combine(Directory.GetParent(Application.dataPath).FullName, filename);
            // The file is written before this returns here, unlike Unity, where the capture is
            // taken and written only after the current frame has rendered.
            File.WriteAllBytes(path, BlankPng(Screen.width, Screen.height));
        }

        static byte[] BlankPng(int width, int height)
        {
            var raw = new byte[(width * 4 + 1) * height];
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Fastest)) z.Write(raw, 0, raw.Length);
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 6;   // 8 bits, RGBA
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            BigEndian(buf, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            data.CopyTo(buf, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            BigEndian(buf, 8 + data.Length, ~crc);
            s.Write(buf, 0, buf.Length);
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }

    public static class Gizmos
    {
        public static Color color { set { } }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
