// Stand-in for the Unity engine: textures and sprites (blank placeholders with a name),
// renderers with their material's color, and the Canvas.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material own;

        // One material per renderer, made on first use.
        public Material material { get { return own ? own : (own = new Material { name = name }); } set { own = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Canvas : Behaviour
    {
        // Layout is not computed by the stand-in: nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }
}
