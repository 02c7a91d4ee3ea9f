/*
 * Lets scene objects request a mini-game by index by forwarding the index to
 * GameManager.LoadMiniGame.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class MiniGameLauncherBehaviour : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
        }

        public void LoadMiniGame(int index)
        {
            GameManager.Instance.LoadMiniGame(index);
        }
    }
}
