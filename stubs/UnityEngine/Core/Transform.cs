// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, sibling order and plain position/scale/rotation composition.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Positions, scales and Euler angles along a hierarchy are combined by plain addition and
    /// per-axis scaling, so unlike Unity a parent's rotation never turns a child's position.
    /// SetParent with worldPositionStays keeps world position and scale but not world rotation.
    /// Dividing by a zero parent scale leaves the value as if the scale were 1.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Vector3 localEuler;
        private Vector3 localScl = new Vector3(1f, 1f, 1f);

        public Transform parent { get => parentTransform; set => SetParent(value, true); }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Vector3 scale = lossyScale;
            Engine.Reparent(this, p);
            if (!worldPositionStays) return;
            position = pos;
            Vector3 ps = parentTransform == null ? new Vector3(1f, 1f, 1f) : parentTransform.lossyScale;
            localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }

        public void SetAsLastSibling() => MoveTo(int.MaxValue);

        public void SetAsFirstSibling() => MoveTo(0);

        public void SetSiblingIndex(int index) => MoveTo(index);

        private void MoveTo(int index)
        {
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(System.Math.Clamp(index, 0, list.Count), this);
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }

        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 localEulerAngles { get => localEuler; set => localEuler = value; }

        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.position + Vector3.Scale(localPos, parentTransform.lossyScale);
            set
            {
                if (parentTransform == null) { localPos = value; return; }
                Vector3 d = value - parentTransform.position;
                Vector3 s = parentTransform.lossyScale;
                localPos = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        public Vector3 eulerAngles
        {
            get => parentTransform == null ? localEuler : parentTransform.eulerAngles + localEuler;
            set => localEuler = parentTransform == null ? value : value - parentTransform.eulerAngles;
        }

        public Quaternion rotation
        {
            get { Vector3 e = eulerAngles; return Quaternion.Euler(e.x, e.y, e.z); }
            set => eulerAngles = value.eulerAngles;
        }

        public void Translate(Vector3 translation) => position = position + translation;

        /// <summary>
        /// Unlike Unity, which turns the transform about the given axis, this adds axis * angle
        /// straight to the local Euler angles.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) => localEuler = localEuler + axis * angle;

        private static float Div(float a, float b) => b == 0f ? a : a / b;
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 sizeDelta { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // Unlike Unity, anchoredPosition is just localPosition's x and y, with no offset for
            // the anchors or the pivot.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        private Vector2 ParentSize => parentTransform is RectTransform p ? p.Size() : new Vector2(Screen.width, Screen.height);

        private Vector2 Size()
        {
            if (!(parentTransform is RectTransform) && GetComponent<Canvas>() != null) return new Vector2(Screen.width, Screen.height);
            Vector2 parentSize = ParentSize;
            return new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * parentSize.x, sizeDelta.y + (anchorMax.y - anchorMin.y) * parentSize.y);
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Size();
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                sizeDelta = new Vector2(sizeDelta.x - d.x, sizeDelta.y - d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * (1f - pivot.x), anchoredPosition.y + d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                sizeDelta = new Vector2(sizeDelta.x + d.x, sizeDelta.y + d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * pivot.x, anchoredPosition.y + d.y * pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize;
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * parentSize.x, sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * parentSize.y);
        }
    }
}
