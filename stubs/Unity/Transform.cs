// Stand-in for UnityEngine.Transform and UnityEngine.RectTransform: the object tree (parent, children, sibling
// order) and positions in local and world space. Every object carries a RectTransform here, so UI code that
// casts its transform finds one.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal Transform() { }

        public Transform parent
        {
            get { return _parent; }
            // No warning is logged here, while Unity logs one when a RectTransform's parent is set
            // through this property.
            set { SetParent(value, true); }
        }

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            var scene = go.scene.data;
            SetParentSilently(p);
            if (p == null)
            {
                go.sceneData = scene;
                scene?.roots.Add(go);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = _parent != null ? _parent.lossyScale : Vector3.one;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool now = go.activeInHierarchy;
            if (!was && now) go.RunActivation();
            else if (was && !now) go.RunDeactivation();
        }

        static float Div(float a, float b) => b == 0 ? a : a / b;

        internal void SetParentSilently(Transform p)
        {
            if (_parent == null) gameObject.sceneData?.roots.Remove(gameObject);
            DetachFromParent();
            _parent = p;
            p?.children.Add(this);
        }

        internal void DetachFromParent()
        {
            _parent?.children.Remove(this);
            _parent = null;
        }

        internal void CopyLocalTo(Transform t)
        {
            t._localPosition = _localPosition;
            t._localRotation = _localRotation;
            t._localScale = _localScale;
            if (this is RectTransform a && t is RectTransform b) a.CopyRectTo(b);
        }

        /// <summary>
        /// A root object gets 0 here, whereas Unity returns its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : 0;

        public void SetSiblingIndex(int index)
        {
            // Root objects keep their order here; Unity's SetSiblingIndex also reorders a scene's
            // root objects.
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        // ---- space ----

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// The anchors stay at the parent's centre, because this stub has no anchorMin or anchorMax
        /// for callers to set, as Unity's RectTransform does.
        /// </summary>
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100, 100);

        internal RectTransform() { }

        internal void CopyRectTo(RectTransform t)
        {
            t._anchorMin = _anchorMin;
            t._anchorMax = _anchorMax;
            t._pivot = _pivot;
            t._sizeDelta = _sizeDelta;
        }

        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }
        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        /// <summary>The point in the parent that the anchors and the pivot refer to.</summary>
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot);
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }

        public Rect rect
        {
            get
            {
                var size = _sizeDelta + Vector2.Scale(ParentRect.size, _anchorMax - _anchorMin);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set { localPosition = new Vector3(value.x + AnchorReference.x, value.y + AnchorReference.y, localPosition.z); }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
