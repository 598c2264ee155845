// Stand-in for Unity (UnityEngine): Transform and RectTransform, a parent/child hierarchy with
// local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds the object tree; world position, rotation and scale are derived by walking up the
    /// parents on each read.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_Children = new List<Transform>();
        Transform m_Parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Vector3 lossyScale => m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? localRotation : m_Parent.rotation * localRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// Scale is applied as one combined lossy scale before rotation, so a rotated child under a
        /// non-uniformly scaled parent is not skewed as Unity's matrix chain skews it.
        /// </summary>
        public Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(lossyScale, local);

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(rotation) * (world - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// Reparenting here sends no OnEnable or OnDisable when the object's active state in the
        /// hierarchy changes, as Unity does.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = newParent;
            newParent?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
            }
        }

        /// <summary>Finds a descendant by a slash-separated path of child names.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.m_Children.Find(c => c.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
                return;
            List<Transform> siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>UI components turn a plain Transform into a RectTransform in place.</summary>
        internal void ReplaceWith(Transform replacement)
        {
            replacement.gameObject = gameObject;
            replacement.localPosition = localPosition;
            replacement.localRotation = localRotation;
            replacement.localScale = localScale;
            replacement.m_Parent = m_Parent;
            if (m_Parent != null)
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = replacement;
            foreach (Transform child in m_Children)
            {
                child.m_Parent = replacement;
                replacement.m_Children.Add(child);
            }
            gameObject.m_Components[0] = replacement;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}
