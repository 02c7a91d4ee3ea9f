// Stand-in for the Unity engine: the UI graphics (Text, Image, RawImage) and their effects.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";

        internal override string StandInDescribe() { return enabled ? "\"" + text + "\"" : null; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Shadow : MonoBehaviour
    {
    }

    public class Outline : Shadow
    {
    }
}
