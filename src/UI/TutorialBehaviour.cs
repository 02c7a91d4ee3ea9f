/*
 * When enabled, switches sound to effects only and streams the tutorial movie from the host. When
 * the stream reports a stop, whether from the clip ending, a skip or an error, Exit restores the
 * previous sound state, restarts the music and returns the city UI to Navigation.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class TutorialBehaviour : MonoBehaviour
    {
        public VideoStream VideoStream;

        private void Awake()
        {
            this.VideoStream.VideoStopped += Exit;
        }

        private void Start()
        {
        }

        private void OnEnable()
        {
            SoundManager.Instance.State = SoundManagerState.SfxOnly;
            this.VideoStream.Play(GameManager.Host + "/movies/tutorial.mp4");
        }

        public void Exit()
        {
            SoundManager.Instance.ResetLastState();
            SoundManager.Instance.PlayMusic();
            FindObjectOfType<CityUiManager>().State = CityUiState.Navigation;
        }
    }
}
