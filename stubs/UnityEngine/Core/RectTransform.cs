// Stand-in for the Unity engine: RectTransform, the Transform of UI objects. The rectangle is
// computed from the anchors, sizeDelta and pivot against the parent's rectangle; the position is
// kept as the local position, and anchoredPosition is measured from the anchor reference point.
namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { KeepAnchoredPosition(() => m_AnchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { KeepAnchoredPosition(() => m_AnchorMax = value); }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { KeepAnchoredPosition(() => m_Pivot = value); }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { KeepAnchoredPosition(() => m_SizeDelta = value); }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference();
                return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                m_LocalPosition = new Vector3(value.x + reference.x, value.y + reference.y, m_LocalPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector3(a.x, a.y, m_LocalPosition.z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                m_LocalPosition.z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 change = value - offsetMin;
                Vector2 position = anchoredPosition;
                m_SizeDelta -= change;
                anchoredPosition = position + Vector2.Scale(change, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 change = value - offsetMax;
                Vector2 position = anchoredPosition;
                m_SizeDelta += change;
                anchoredPosition = position + Vector2.Scale(change, m_Pivot);
            }
        }

        // The rectangle in local space: its size is the anchored share of the parent plus sizeDelta.
        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 parentSize = ParentSize();
            Vector2 delta = m_SizeDelta;
            delta[i] = size - parentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = delta;
        }

        // Corners in world space: bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal void CopyRect(RectTransform source)
        {
            m_AnchorMin = source.m_AnchorMin;
            m_AnchorMax = source.m_AnchorMax;
            m_Pivot = source.m_Pivot;
            m_SizeDelta = source.m_SizeDelta;
        }

        /// <summary>
        /// This stub does nothing here, because rect and the anchored values are computed on each
        /// read; in Unity the call forces the RectTransform's internal data to be recalculated.
        /// </summary>
        public void ForceUpdateRectTransforms()
        {
        }

        Vector2 ParentSize()
        {
            RectTransform parentRect = m_Parent as RectTransform;
            return parentRect != null ? parentRect.Size() : Vector2.zero;
        }

        Vector2 Size()
        {
            return Vector2.Scale(ParentSize(), m_AnchorMax - m_AnchorMin) + m_SizeDelta;
        }

        // The point of the parent's rectangle (in the parent's local space) that anchoredPosition
        // is measured from.
        Vector2 AnchorReference()
        {
            RectTransform parentRect = m_Parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect r = parentRect.rect;
            Vector2 anchor = new Vector2(
                Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return r.position + Vector2.Scale(r.size, anchor);
        }

        void KeepAnchoredPosition(System.Action change)
        {
            Vector2 position = anchoredPosition;
            change();
            anchoredPosition = position;
        }
    }
}
