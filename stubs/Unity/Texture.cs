// Stand-in for Unity's textures, sprites, materials and shaders (Texture, Texture2D, RenderTexture, Sprite,
// Material, Shader). Nothing is drawn here: they keep their values; a Texture2D keeps its pixels, and art that
// the project does not ship is a blank placeholder.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        internal Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        /// <summary>Copies a rectangle of the active render target into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active RenderTexture Unity reads the screen, where this stub writes clear
            // pixels; pixels past this texture's edge are skipped.
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    pixels[(destY + y) * width + destX + x] = from == null ? Color.clear : from.GetPixel((int)source.x + x, (int)source.y + y);
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub does nothing.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        Color[] pixels;

        public static RenderTexture active { get; set; }

        internal RenderTexture()
        {
            width = 256;
            height = 256;
            pixels = new Color[width * height];
        }

        internal Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? pixels[y * width + x] : Color.clear;

        internal void Fill(Color c)
        {
            for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        }

        public void DiscardContents() => Fill(Color.clear);
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }

        public Texture2D texture { get; internal set; } = new Texture2D(1, 1);
        public Vector2 pivot { get; internal set; } = new Vector2(0.5f, 0.5f);
    }

    public class Shader : Object
    {
        internal Shader() { }

        /// <summary>
        /// Never null here, unlike Unity, which returns null for a shader name it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> properties = new System.Collections.Generic.Dictionary<string, object>();

        internal Material()
        {
            shader = new Shader();
            mainTexture = new Texture2D(1, 1);
        }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new System.Collections.Generic.Dictionary<string, object>(source.properties);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return properties.TryGetValue("_MainTex", out var t) ? (Texture)t : null; }
            set { properties["_MainTex"] = value; }
        }

        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out var c) ? (Color)c : Color.white;
        public void SetFloat(string name, float value) => properties[name] = value;
    }
}
