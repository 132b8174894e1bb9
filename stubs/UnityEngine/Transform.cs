// Stand-in for Unity's transforms (UnityEngine): a parent chain with translation-only maths, and RectTransform layout.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform() { }

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        /// <summary>
        /// Only translations add up the parent chain: world position is the parent's world position
        /// plus localPosition. Parent rotation and scale are ignored, unlike Unity, which applies
        /// them.
        /// </summary>
        public Vector3 position
        {
            get => m_Parent is null ? localPosition : m_Parent.position + localPosition;
            set => localPosition = m_Parent is null ? value : value - m_Parent.position;
        }
        /// <summary>
        /// Here rotation is just localRotation. Unity combines it with the rotations of all
        /// parents.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 forward => rotation * Vector3.forward;
        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root => m_Parent is null ? this : m_Parent.root;
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform parent) => this == parent || !(m_Parent is null) && m_Parent.IsChildOf(parent);
        /// <summary>
        /// These only add or subtract this transform's world position. Unity also applies the
        /// transform's rotation and scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position) => this.position + position;
        public Vector3 InverseTransformPoint(Vector3 position) => position - this.position;

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
                if ((t = t.m_Children.Find(c => c.name == part)) is null) return null;
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
            if (parent) Link(parent);
            if (worldPositionStays) position = world;
            if (!was && gameObject.activeInHierarchy) gameObject.Wake();
        }

        internal void Link(Transform parent)
        {
            m_Parent = parent;
            parent.m_Children.Add(this);
        }
    }

    // Positions relative to the parent RectTransform's rect; a root or plain parent counts as a 0-size rect at its origin.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : default;
        static float At(float a, float b, float t) => a + (b - a) * t;

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Rect p = ParentRect;
                return new Vector3(p.x + p.width * At(anchorMin.x, anchorMax.x, pivot.x) + anchoredPosition.x,
                    p.y + p.height * At(anchorMin.y, anchorMax.y, pivot.y) + anchoredPosition.y, m_LocalPosition.z);
            }
            set
            {
                Vector3 now = localPosition;
                anchoredPosition += new Vector2(value.x - now.x, value.y - now.y);
                m_LocalPosition.z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }
}
