// Stand-in for the Unity engine: the UI controls (Selectable, Button, Toggle, ToggleGroup, InputField, Slider, ScrollRect).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        // Active and enabled selectables, in creation order.
        public static List<Selectable> allSelectables { get { return new List<Selectable>(FindObjectsOfType<Selectable>()); } }

        // Navigation: the previous (left, up) or next (right, down) interactable selectable in creation order.
        public Selectable FindSelectableOnLeft() { return Step(-1); }
        public Selectable FindSelectableOnUp() { return Step(-1); }
        public Selectable FindSelectableOnRight() { return Step(1); }
        public Selectable FindSelectableOnDown() { return Step(1); }

        Selectable Step(int step)
        {
            var all = allSelectables;
            for (int i = all.IndexOf(this) + step; i >= 0 && i < all.Count; i += step)
                if (all[i].interactable) return all[i];
            return null;
        }

        public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }

        internal override bool StandInClick()
        {
            EventSystem.current.StandInPointerOverUi();
            if (interactable && isActiveAndEnabled) Press();
            return true;
        }

        /// <summary>
        /// The base press does nothing, so a click on a Slider changes no value. In Unity, a click
        /// on a Slider moves its value to the pointer.
        /// </summary>
        internal virtual void Press() { }

        internal string Off() { return interactable ? "" : ", off"; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override void Press() { onClick.Invoke(); }
        internal override string StandInDescribe() { return enabled ? "[button" + Off() + "]" : null; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                // In a group that can't be switched off, the last toggle on stays on.
                if (on == value || !value && group && !group.allowSwitchOff && !group.OthersOn(this).Any()) return;
                on = value;
                if (on && group)
                    foreach (var other in group.OthersOn(this)) other.isOn = false;
                onValueChanged.Invoke(on);
            }
        }

        internal override void Press() { isOn = !isOn; }
        internal override string StandInDescribe() { return enabled ? "[toggle " + (on ? "on" : "off") + Off() + "]" : null; }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;

        internal IEnumerable<Toggle> OthersOn(Toggle toggle)
        {
            return FindObjectsOfType<Toggle>().Where(t => t.group == this && t != toggle && t.isOn).ToList();
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public ContentType contentType;
        public InputType inputType;
        string content = "";

        public string text
        {
            get { return content; }
            set
            {
                if (content == (value ?? "")) return;
                content = value ?? "";
                onValueChanged.Invoke(content);
            }
        }

        // Focused while it is the selected object.
        public bool isFocused { get { return EventSystem.current.currentSelectedGameObject == gameObject; } }

        internal override void Press() { Select(); }

        internal override bool StandInType(string typed)
        {
            if (!interactable || !isActiveAndEnabled) return false;
            Select();
            // Typed text is set whole, with no check against contentType. Unity filters each typed
            // character, so a letter typed into an IntegerNumber field would be dropped there.
            text = typed;
            onEndEdit.Invoke(content);
            return true;
        }

        internal override string StandInDescribe()
        {
            if (!enabled) return null;
            bool hidden = contentType == ContentType.Password || contentType == ContentType.Pin || inputType == InputType.Password;
            return "[field] \"" + (hidden ? new string('*', content.Length) : content) + "\"";
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float min, max = 1f, current;

        public float minValue { get { return min; } set { min = value; this.value = current; } }
        public float maxValue { get { return max; } set { max = value; this.value = current; } }

        public float value
        {
            get { return current; }
            set
            {
                float clamped = Mathf.Clamp(value, min, max);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }

        internal override string StandInDescribe() { return enabled ? "[slider " + current.ToString(CultureInfo.InvariantCulture) + "]" : null; }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
    }
}
