// Stand-in for the Unity engine: UnityEngine.EventSystems — UIBehaviour, the EventSystem (current
// selection and raycasts against the UI) and the event data passed to handlers.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    // Base of the UI components.
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public partial class BaseEventData
    {
        readonly EventSystem m_EventSystem;
        bool m_Used;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public bool used
        {
            get { return m_Used; }
        }

        public void Use()
        {
            m_Used = true;
        }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }

        public GameObject pointerEnter { get; set; }

        public int clickCount { get; set; }

        public Camera pressEventCamera { get; set; }

        public bool useDragThreshold { get; set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public float distance;

        public Vector2 screenPosition;

        public Vector3 worldPosition;
    }

    public partial class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Nothing here ticks input modules each frame, unlike Unity, whose EventSystem.Update
        /// drives the current input module that sends pointer and navigation events.
        /// </summary>
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [System.NonSerialized]
        GameObject m_CurrentSelected;
        [System.NonSerialized]
        bool m_SelectionGuard;

        // The first enabled event system.
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(system => system == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                int index = s_Systems.IndexOf(value);
                if (index > 0)
                {
                    s_Systems.RemoveAt(index);
                    s_Systems.Insert(0, value);
                }
            }
        }

        public int pixelDragThreshold { get; set; } = 10;

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        protected override void OnEnable()
        {
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        // Sends OnDeselect to the old selection and OnSelect to the new one.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        // The UI graphics under the pointer, top-most first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Only UI graphics are hit, through Graphic.RaycastAll; distance is 0 and
            // worldPosition is the graphic's pivot. Unity instead asks every raycaster, physics
            // ones included, and gives the real hit point and distance.
            foreach (Graphic graphic in Graphic.RaycastAll(eventData.position))
            {
                RaycastResult result = new RaycastResult();
                result.gameObject = graphic.gameObject;
                result.screenPosition = eventData.position;
                result.worldPosition = graphic.transform.position;
                result.distance = 0f;
                raycastResults.Add(result);
            }
        }
    }
}
