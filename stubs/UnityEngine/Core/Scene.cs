// Stand-in for the Unity engine: scenes. There are no scene files and the game loads none.
namespace UnityEngine.SceneManagement
{
    // The game imports this namespace (for nothing it calls); it needs a type to exist.
    internal static class SceneManagementNamespace { }
}
