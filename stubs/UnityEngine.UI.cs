// Stand-in for Unity's uGUI components (UnityEngine.UI): graphics, text, and the selectables the game presses.
// Setting isOn, value or text to a new value fires onValueChanged, as Unity does.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
    }

    [RequireComponent(typeof(Image))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors;

        public Image image { get { return GetComponent<Image>(); } }

        internal bool CanPress { get { return interactable && enabled && gameObject.activeInHierarchy; } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click as Unity's event system delivers it: an exception in a handler is logged and the game goes on.</summary>
        internal void Press()
        {
            if (!CanPress) return;
            try { onClick.Invoke(); }
            catch (System.Exception e) { Debug.LogException(e); }
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool isOnValue;

        public bool isOn
        {
            get { return isOnValue; }
            set { if (isOnValue == value) return; isOnValue = value; onValueChanged.Invoke(value); }
        }
    }

    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        private int valueField;

        public int value
        {
            get { return valueField; }
            // Unity's Dropdown clamps a new value to its option range and ignores changes when it
            // has no options, but this stub has no options and stores any int.
            set { if (valueField == value) return; valueField = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        private string textValue = string.Empty;

        public string text
        {
            get { return textValue; }
            set { value = value ?? string.Empty; if (textValue == value) return; textValue = value; onValueChanged.Invoke(value); }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;

        /// <summary>
        /// Unity's ScrollRect.StopMovement zeroes the scroll velocity, but this stub's body is
        /// empty, so calling it has no effect.
        /// </summary>
        public void StopMovement() { }
    }
}
