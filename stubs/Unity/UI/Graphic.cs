// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, VertexHelper, Image and Text. Nothing is
// drawn; colours, sprites, fills and texts are kept, and a graphic made dirty rebuilds its mesh (OnPopulateMesh
// into a VertexHelper, which keeps nothing) after LateUpdate, where Unity rebuilds canvases before rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static readonly HashSet<Graphic> dirty = new HashSet<Graphic>();
        static Material defaultMaterial;

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        internal readonly VertexHelper mesh = new VertexHelper();

        static Graphic()
        {
            StandIn.PlayerLoop.lateTick += RebuildDirty;
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>The material set, else the canvas's default UI material.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default"))); }
            set
            {
                m_Material = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// This is null here, while Unity's Graphic returns a white texture and Unity's Image
        /// returns its sprite's texture.
        /// </summary>
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>
        /// The rect is never snapped to pixels here, while Unity adjusts it on a pixel-perfect
        /// screen-space canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        /// <summary>
        /// Only the mesh is marked dirty here; Unity's SetAllDirty also marks the layout and the
        /// material dirty.
        /// </summary>
        public virtual void SetAllDirty() => SetVerticesDirty();

        public virtual void SetVerticesDirty()
        {
            if (IsActive()) dirty.Add(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        /// <summary>
        /// The mesh is empty by default here, where Unity's Graphic fills its rectangle with four
        /// vertices and two triangles.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        static void RebuildDirty()
        {
            if (dirty.Count == 0) return;
            var graphics = dirty.ToList();
            dirty.Clear();
            foreach (var g in graphics)
            {
                if (!g || !g.IsActive()) continue;
                try { g.OnPopulateMesh(g.mesh); }
                catch (Exception e) { Debug.LogException(e, g); }
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class VertexHelper
    {
        public void Clear() { }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { }

        public void AddTriangle(int idx0, int idx1, int idx2) { }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                value = Mathf.Clamp01(value);
                if (m_FillAmount == value) return;
                m_FillAmount = value;
                SetVerticesDirty();
            }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }
    }
}
