// Stand-in for the Unity engine: InputField. It holds its text (shown by its text component,
// with the placeholder visible while the text is empty) and is focused while selected.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        public enum CharacterValidation
        {
            None = 0,
            Integer = 1,
            Decimal = 2,
            Alphanumeric = 3,
            Name = 4,
            EmailAddress = 5
        }

        string m_Text = "";
        [System.NonSerialized]
        bool m_AllowInput;

        public Text textComponent;

        public Graphic placeholder;

        public CharacterValidation characterValidation { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                // Unity filters the value through characterValidation and the character limit and
                // raises onValueChanged. This stub stores the value as given.
                m_Text = value ?? "";
                if (textComponent != null)
                {
                    textComponent.text = m_Text;
                }
                if (placeholder != null)
                {
                    placeholder.enabled = m_Text.Length == 0;
                }
            }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_AllowInput = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_AllowInput = false;
        }

        protected override void OnDisable()
        {
            m_AllowInput = false;
            base.OnDisable();
        }
    }
}
