// Stand-in for the Unity engine: Slider, Scrollbar and ScrollRect. Values are clamped (and
// rounded for whole-number sliders); a change raises onValueChanged. A ScrollRect moves its
// content when its vertical scrollbar's value changes, and sets that value from the content's
// place in its LateUpdate.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Slider : Selectable
    {
        [Serializable]
        public partial class SliderEvent : UnityEvent<float>
        {
        }

        float m_MinValue;
        float m_MaxValue = 1f;
        bool m_WholeNumbers;
        float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                m_WholeNumbers = value;
                Set(m_Value);
            }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        void Set(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    public partial class Scrollbar : Selectable
    {
        [Serializable]
        public partial class ScrollEvent : UnityEvent<float>
        {
        }

        float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Mathf.Clamp01(value);
                if (m_Value == newValue)
                {
                    return;
                }
                m_Value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }
    }

    public partial class ScrollRect : UIBehaviour
    {
        Scrollbar m_VerticalScrollbar;

        public RectTransform content;

        public RectTransform viewport;

        public Vector2 velocity { get; set; }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar != null && isActiveAndEnabled)
                {
                    m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                }
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null && isActiveAndEnabled)
                {
                    m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
                }
            }
        }

        RectTransform viewRect
        {
            get { return viewport != null ? viewport : (RectTransform)transform; }
        }

        // 0 with the content's bottom at the view's bottom, 1 with its top at the view's top.
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden;
                float contentMin;
                float viewMin;
                Measure(out hidden, out contentMin, out viewMin);
                if (hidden <= 0f)
                {
                    return viewMin > contentMin ? 1f : 0f;
                }
                return (viewMin - contentMin) / hidden;
            }
            set { SetVerticalNormalizedPosition(value); }
        }

        protected override void OnEnable()
        {
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected override void OnDisable()
        {
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            }
            velocity = Vector2.zero;
        }

        // The scrollbar follows the content, as the engine updates it each frame.
        protected virtual void LateUpdate()
        {
            // The velocity is only ever cleared and never used to move anything, so the content
            // moves only through the scrollbar or verticalNormalizedPosition. In Unity, LateUpdate
            // also keeps the content moving by inertia and pulls it back by elasticity.
            if (m_VerticalScrollbar != null && content != null)
            {
                m_VerticalScrollbar.value = verticalNormalizedPosition;
            }
        }

        public virtual void StopMovement()
        {
            velocity = Vector2.zero;
        }

        void SetVerticalNormalizedPosition(float value)
        {
            if (content == null)
            {
                return;
            }
            float hidden;
            float contentMin;
            float viewMin;
            Measure(out hidden, out contentMin, out viewMin);
            float offset = viewMin - value * hidden - contentMin;
            if (hidden > 0f && Mathf.Abs(offset) > 0.01f)
            {
                RectTransform view = viewRect;
                content.position += view.TransformPoint(new Vector3(0f, offset, 0f)) - view.TransformPoint(Vector3.zero);
                velocity = new Vector2(velocity.x, 0f);
            }
        }

        // Vertical extents of the content and the view, in the view's space.
        void Measure(out float hidden, out float contentMin, out float viewMin)
        {
            RectTransform view = viewRect;
            Rect viewBounds = view.rect;
            Vector3[] corners = new Vector3[4];
            float contentMax = 0f;
            contentMin = 0f;
            if (content != null)
            {
                content.GetWorldCorners(corners);
                contentMin = float.PositiveInfinity;
                contentMax = float.NegativeInfinity;
                foreach (Vector3 corner in corners)
                {
                    float y = view.InverseTransformPoint(corner).y;
                    contentMin = Mathf.Min(contentMin, y);
                    contentMax = Mathf.Max(contentMax, y);
                }
            }
            viewMin = viewBounds.yMin;
            hidden = (contentMax - contentMin) - viewBounds.height;
        }
    }
}
