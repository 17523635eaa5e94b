// Stands in for Unity's Transform and RectTransform: the hierarchy, local and world placement, and
// the anchored layout of UI rects, worked out from their parents as Unity does.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 storedLocalPosition;
        private Quaternion storedLocalRotation = Quaternion.identity;
        private Vector3 storedLocalScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!(t.parentTransform is null)) t = t.parentTransform;
                return t;
            }
        }

        public int childCount => children.Count;

        public virtual Vector3 localPosition
        {
            get => storedLocalPosition;
            set => storedLocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => storedLocalRotation;
            set => storedLocalRotation = value;
        }

        public Vector3 localScale
        {
            get => storedLocalScale;
            set => storedLocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Multiplies the scales along the parent chain component by component and ignores
        /// rotation, so under a rotated parent with non-uniform scale this can differ from Unity's
        /// lossyScale, which is read from the world matrix.
        /// </summary>
        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentTransform is null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentTransform)) return;
            Vector3 p = position;
            Quaternion r = rotation;
            Vector3 s = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (newParent is null) gameObject.sceneData = World.ActiveSceneData;
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                Vector3 ps = newParent is null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
            }
            World.ActiveChanged(gameObject, wasActive);
        }

        private static float Div(float a, float b) => b == 0f ? a : a / b;

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                    if (!c.destroyed && c.name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentTransform is null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform is null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Mathf.Clamp(index, 0, parentTransform.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; !(t is null); t = t.parentTransform)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        /// <summary>
        /// Enumerates a copy of the children taken when the loop starts, so reparenting or
        /// reordering children inside a foreach doesn't change what is visited, unlike Unity, whose
        /// enumerator walks the live child indices.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public enum Space
    {
        World,
        Self
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 storedAnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 storedAnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 storedPivot = new Vector2(0.5f, 0.5f);
        private Vector2 storedSizeDelta = new Vector2(100f, 100f);
        private Vector2 storedAnchoredPosition;
        private float z;

        // A root overlay canvas is driven by the screen: its rect is the screen, centred on it.
        private bool ScreenDriven
        {
            get
            {
                if (!(parentTransform is null)) return false;
                var canvas = GetComponent<Canvas>();
                return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay;
            }
        }

        public Vector2 anchorMin
        {
            get => ScreenDriven ? new Vector2(0.5f, 0.5f) : storedAnchorMin;
            set => storedAnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => ScreenDriven ? new Vector2(0.5f, 0.5f) : storedAnchorMax;
            set => storedAnchorMax = value;
        }

        public Vector2 pivot
        {
            get => ScreenDriven ? new Vector2(0.5f, 0.5f) : storedPivot;
            set => storedPivot = value;
        }

        public Vector2 sizeDelta
        {
            get => ScreenDriven ? new Vector2(Screen.width, Screen.height) : storedSizeDelta;
            set => storedSizeDelta = value;
        }

        public Vector2 anchoredPosition
        {
            get => ScreenDriven ? new Vector2(Screen.width / 2f, Screen.height / 2f) : storedAnchoredPosition;
            set => storedAnchoredPosition = value;
        }

        private Rect ParentRect => parentTransform is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = Vector2.Scale(pr.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        // The pivot sits at the anchors' reference point, moved by anchoredPosition.
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference + anchoredPosition;
                return new Vector3(p.x, p.y, z);
            }
            set
            {
                anchoredPosition = (Vector2)value - AnchorReference;
                z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            Vector2 d = sizeDelta;
            float parentSize = axis == Axis.Horizontal ? ParentRect.width * (anchorMax.x - anchorMin.x) : ParentRect.height * (anchorMax.y - anchorMin.y);
            if (axis == Axis.Horizontal) d.x = size - parentSize;
            else d.y = size - parentSize;
            sizeDelta = d;
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition;
            localRotation = t.localRotation;
            localScale = t.localScale;
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }
    }
}
