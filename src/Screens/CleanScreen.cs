using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Builds the clean screen as its scene would hold it: one object with CleanSceneBehaviour.
    /// </summary>
    public static class CleanScreen
    {
        public static void Build()
        {
            UiFactory.Node("Clean", null).AddComponent<CleanSceneBehaviour>();
        }
    }
}
