// Stand-in for UnityEngine.UI's layout and scrolling components: LayoutElement, the layout groups,
// ContentSizeFitter, CanvasScaler and ScrollRect. Sizes are kept, not laid out (nothing is drawn); a ScrollRect's
// normalized position is read from and written to its content's place in the viewport, as Unity's is.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Setting a size here only stores it and marks nothing for a layout rebuild, unlike Unity's
    /// LayoutElement, which sets its layout dirty when a value changes.
    /// </summary>
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_MinWidth = -1;
        [SerializeField] float m_PreferredWidth = -1;

        public virtual float minWidth
        {
            get { return m_MinWidth; }
            set { m_MinWidth = value; }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { m_PreferredWidth = value; }
        }
    }

    /// <summary>
    /// The layout groups and ContentSizeFitter have empty bodies in this stub, so they never move
    /// or resize anything, unlike Unity, where the groups arrange their children and the fitter
    /// sizes its rectangle to the preferred size.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour { }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class ContentSizeFitter : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        /// <summary>The content's rectangle in the viewport's space (min and size).</summary>
        void ContentBounds(out Vector2 min, out Vector2 size)
        {
            min = size = Vector2.zero;
            if (m_Content == null) return;
            var r = m_Content.rect;
            Vector2 a = ViewRect.InverseTransformPoint(m_Content.TransformPoint(r.min));
            Vector2 b = ViewRect.InverseTransformPoint(m_Content.TransformPoint(r.max));
            min = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
            size = new Vector2(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }

        float GetNormalizedPosition(int axis)
        {
            var view = ViewRect.rect;
            ContentBounds(out var min, out var size);
            if (size[axis] <= view.size[axis]) return view.min[axis] > min[axis] ? 1 : 0;
            return (view.min[axis] - min[axis]) / (size[axis] - view.size[axis]);
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var view = ViewRect.rect;
            ContentBounds(out var min, out var size);
            float hidden = size[axis] - view.size[axis];
            float offset = view.min[axis] - value * hidden - min[axis];
            if (Mathf.Abs(offset) <= 0.01f) return;
            var local = m_Content.localPosition;
            if (axis == 0) local.x += offset;
            else local.y += offset;
            m_Content.localPosition = local;
        }
    }
}
