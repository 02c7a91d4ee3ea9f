// Stand-in for the Unity engine: scenes (there are no scene files; loading one unloads all but kept objects).
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Main" };
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { World.sceneToLoad = sceneName; }
        public static void LoadScene(int sceneBuildIndex) { LoadScene("Scene" + sceneBuildIndex); }

        internal static void Loaded(string name)
        {
            active = new Scene { name = name };
            Debug.Log("Scene loaded: " + name);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset() { sceneLoaded = null; active = new Scene { name = "Main" }; }
    }
}
