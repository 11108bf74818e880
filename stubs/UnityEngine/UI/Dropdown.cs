// Stand-in for the Unity engine: Dropdown. Show (on click or submit) builds the list the way the
// engine does: a copy of the template named "Dropdown List" placed after it under the same
// parent, with one copy of the template's item (the child holding a Toggle) per option, after
// the disabled item template. Choosing an item sets value, which raises onValueChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public partial class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int>
        {
        }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        [NonSerialized]
        GameObject m_DropdownList;

        public RectTransform template;

        public Text captionText;

        public Text itemText;

        public Image itemImage;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>
        /// Only the caption text is set. Unity also sets captionImage and can show a placeholder
        /// for value -1, and this stub has neither.
        /// </summary>
        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_DropdownList != null)
            {
                return;
            }
            if (template == null)
            {
                Debug.LogError("The dropdown template is not assigned. The template needs to be assigned and must have a child GameObject with a Toggle component serving as the item.");
                return;
            }
            Toggle itemToggle = template.GetComponentInChildren<Toggle>(true);
            if (itemToggle == null || itemToggle.transform == template)
            {
                Debug.LogError("The dropdown template is not valid. The template must have a child GameObject with a Toggle component serving as the item.");
                return;
            }
            List<int> itemPath = PathBelow(template, itemToggle.transform);
            List<int> textPath = itemText == null ? null : PathBelow(itemToggle.transform, itemText.transform);
            List<int> imagePath = itemImage == null ? null : PathBelow(itemToggle.transform, itemImage.transform);

            // No Blocker, list canvas, sorting override, navigation, list resizing or fade-in is
            // set up, unlike Unity, which adds a full-screen Blocker object that hides the list
            // when clicked outside it.
            m_DropdownList = Instantiate(template.gameObject, template.parent, false);
            m_DropdownList.name = "Dropdown List";
            m_DropdownList.SetActive(true);
            Transform itemTemplate = Follow(m_DropdownList.transform, itemPath);
            for (int i = 0; i < m_Options.Count; i++)
            {
                OptionData data = m_Options[i];
                GameObject item = Instantiate(itemTemplate.gameObject, itemTemplate.parent, false);
                item.SetActive(true);
                item.name = "Item " + i + (data.text != null ? ": " + data.text : "");
                Text text = textPath == null ? null : Follow(item.transform, textPath).GetComponent<Text>();
                if (text != null)
                {
                    text.text = data.text ?? "";
                }
                Image image = imagePath == null ? null : Follow(item.transform, imagePath).GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = data.image;
                    image.enabled = data.image != null;
                }
                Toggle toggle = item.GetComponent<Toggle>();
                toggle.isOn = m_Value == i;
                toggle.onValueChanged.AddListener(x => OnSelectItem(toggle));
                if (toggle.isOn)
                {
                    toggle.Select();
                }
            }
            itemTemplate.gameObject.SetActive(false);
        }

        // The list stays for the engine's fade-out time (0.15 s, real time) before it is destroyed.
        public void Hide()
        {
            // Only the list is destroyed after the delay, with no alpha fade-out and no Blocker to
            // remove, unlike Unity, which fades the list and destroys its Blocker as well.
            if (m_DropdownList != null)
            {
                if (IsActive())
                {
                    StartCoroutine(DelayedDestroyDropdownList(0.15f));
                }
                else
                {
                    DestroyDropdownList();
                }
            }
            Select();
        }

        IEnumerator DelayedDestroyDropdownList(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            DestroyDropdownList();
        }

        void DestroyDropdownList()
        {
            if (m_DropdownList != null)
            {
                Destroy(m_DropdownList);
            }
            m_DropdownList = null;
        }

        // The chosen item's index is its place among the items, after the item template.
        void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn)
            {
                toggle.isOn = true;
            }
            int selectedIndex = toggle.transform.GetSiblingIndex() - 1;
            if (selectedIndex < 0)
            {
                return;
            }
            value = selectedIndex;
            Hide();
        }

        // Sibling indices leading from root down to descendant; null when it is not below root.
        static List<int> PathBelow(Transform root, Transform descendant)
        {
            List<int> path = new List<int>();
            for (Transform t = descendant; t != root; t = t.parent)
            {
                if (t == null)
                {
                    return null;
                }
                path.Insert(0, t.GetSiblingIndex());
            }
            return path;
        }

        static Transform Follow(Transform root, List<int> path)
        {
            Transform t = root;
            foreach (int index in path)
            {
                t = t.GetChild(index);
            }
            return t;
        }
    }
}
