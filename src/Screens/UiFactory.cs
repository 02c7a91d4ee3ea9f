/*
 * Static helpers that build UI GameObjects in code. Node creates a named GameObject, parents it
 * and sets its active flag, and every other builder starts from Node and then adds its components.
 * Button and Field add an Image before their selectable component, Toggle adds no graphic, and
 * BlankSprite returns a one-pixel sprite that is not attached to any object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// Builds the plain UI objects that a scene would hold, for the screens built in code.
    /// </summary>
    public static class UiFactory
    {
        public static GameObject Node(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            // A null parent leaves the object at the scene root. Passing false to SetParent keeps
            // the object's local position, rotation and scale rather than its world placement.
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static Text Label(string name, Transform parent, string text = "")
        {
            var label = Node(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            var go = Node(name, parent);
            // The Image is added first to give the object a visible graphic that receives
            // raycasts. The Button's targetGraphic is not assigned here.
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        public static InputField Field(string name, Transform parent, InputField.ContentType contentType = InputField.ContentType.Standard)
        {
            var go = Node(name, parent);
            go.AddComponent<Image>();
            var field = go.AddComponent<InputField>();
            field.contentType = contentType;
            return field;
        }

        public static Toggle Toggle(string name, Transform parent, bool isOn = false)
        {
            var go = Node(name, parent);
            var toggle = go.AddComponent<Toggle>();
            toggle.isOn = isOn;
            return toggle;
        }

        public static Image Picture(string name, Transform parent, Sprite sprite = null)
        {
            var image = Node(name, parent).AddComponent<Image>();
            image.sprite = sprite;
            return image;
        }

        /// <summary>
        /// A blank placeholder for missing art, named as the code needs.
        /// </summary>
        public static Sprite BlankSprite(string name)
        {
            // The sprite's rect covers the whole new 1x1 texture, and its pivot is the bottom-left
            // corner (Vector2.zero). The texture's pixel is never set here.
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }
    }
}
