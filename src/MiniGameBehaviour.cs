using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// The plainest mini-game: each click on the target during a round of fixed game time scores
    /// HitPoints; when the round ends the target hides and the end panel shows.
    /// </summary>
    public class MiniGameBehaviour : MonoBehaviour, IMiniGameController
    {
        public float RoundSeconds = 20f;
        public int HitPoints = 10;
        public Button TargetButton;
        public Text ScoreText;
        public GameObject EndPanel;

        private int _score;

        public int GetScore()
        {
            return this._score;
        }

        public void Hit()
        {
            this._score += this.HitPoints;
            this.ScoreText.text = "Score : " + this._score;
        }

        private IEnumerator Start()
        {
            Debug.Log("MiniGame: round of " + this.RoundSeconds + " s");
            yield return new WaitForSeconds(this.RoundSeconds);

            Debug.Log("MiniGame: round over, score " + this._score);
            this.TargetButton.gameObject.SetActive(false);
            this.EndPanel.SetActive(true);
        }
    }
}
