// Stand-in for the Unity engine: Selectable (the base of interactive UI controls) and Button.
// A press on a Left pointer-down selects the control; a click or a submit runs Button.onClick.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct ColorBlock
    {
        public Color disabledColor;
    }

    public partial class Selectable : UIBehaviour, IPointerDownHandler
    {
        internal static readonly List<Selectable> s_Selectables = new List<Selectable>();

        bool m_Interactable = true;
        ColorBlock m_Colors = new ColorBlock { disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };

        // A control that stops being interactable while selected loses the selection.
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public virtual bool IsInteractable()
        {
            // Unity also gives false when a parent CanvasGroup forbids interaction. Here only the
            // control's own flag counts.
            return m_Interactable;
        }

        protected override void OnEnable()
        {
            s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && EventSystem.current != null)
            {
                // Unity also skips the selection when the control's navigation mode is None. This
                // stub has no navigation setting.
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        // The enabled, interactable selectable whose centre lies most nearly in the direction
        // from this one's centre and closest: the largest dot(direction, offset) / |offset|².
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Unity measures from the point where dir leaves this control's rectangle and skips
            // controls whose navigation mode is None. This stub measures offsets from the centre.
            Vector3 from = Centre(this);
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            s_Selectables.RemoveAll(selectable => selectable == null);
            foreach (Selectable other in s_Selectables)
            {
                if (other == this || !other.isActiveAndEnabled || !other.IsInteractable())
                {
                    continue;
                }
                Vector3 offset = Centre(other) - from;
                float dot = Vector3.Dot(dir, offset);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }

        static Vector3 Centre(Selectable selectable)
        {
            RectTransform rect = selectable.transform as RectTransform;
            return rect == null ? selectable.transform.position : rect.TransformPoint(rect.rect.center);
        }
    }

    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }
}
