/*
 * On start, disables and destroys every object not tagged NeverDestroy, then a coroutine on
 * GameManager switches the game state to City.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts
{
    public class CleanSceneBehaviour : MonoBehaviour
    {
        private void Start()
        {
            GameObject[] gameObjects = FindObjectsOfType<GameObject>();

            foreach (var go in gameObjects)
            {
                if (go.tag != "NeverDestroy")
                {
                    Debug.Log("Destroy " + go);
                    go.SetActive(false);
                    Destroy(go);
                }
            }

            // The coroutine runs on GameManager because this component's own object may have just
            // been destroyed. With zero seconds it still yields once before changing state.
            GameManager.Instance.StartCoroutine(WaitBeforeQuit(0));

        }

        private static IEnumerator WaitBeforeQuit(int seconds)
        {
            Debug.Log("Wait " + seconds + " sec before quit...  " + Time.time);
            yield return new WaitForSeconds(seconds);
            Debug.Log("quit...  " + Time.time);
            GameManager.Instance.CurrentGameState = GameState.City;
        }
    }
}
