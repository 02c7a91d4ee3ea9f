/*
 * Shows the end-of-mini-game chest screen. OnEnable selects the chest button, asks Database for
 * the current mini-game's best score, and passes the score from the object tagged GameController
 * to SetScore. SetScore stores that score and picks the text, chest sprites and coin offset for
 * its end state. When Database raises its completion event, the handler compares the stored score
 * with the best one and plays ShowScores. EndGame hands the stored score back to GameManager.
 */
using System;
using Assets.Scripts.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class ChestScript : MonoBehaviour
    {
        public Button ChestButton; // to highlight on start
        public Button ContinueButton;
        public Image ChestClose;
        public Image ChestOpen;

        public Sprite[] Chests;


        public RectTransform CoinsContainer;

        public Text ChestText;
        public Text QuantityText;
        public Text ScoreText;
        public Text BestScoreText;
        public Text BestScoreNameText;

        private int _score;

        private void Awake()
        {
            // The event is reached through the type, so it is static. Subscribing in Awake and
            // removing in OnDestroy keeps the handler active while this object is disabled, and
            // stops the event holding a destroyed object.
            Database.DataCompleteEvent += OnDatabaseDataCompleteEvent;
        }

        private void OnDestroy()
        {
            Database.DataCompleteEvent -= OnDatabaseDataCompleteEvent;
        }


        private void OnEnable()
        {
            if (EventSystem.current != null && ChestButton != null)
            {
                EventSystem.current.SetSelectedGameObject(ChestButton.gameObject);
            }

            // Fetch the best score of the current mini-game
            Database.Instance.FetchMiniGameScore(GameManager.Instance.CurrentMiniGame);

            // Load last score 
            IMiniGameController gameController = GameObject.FindGameObjectWithTag("GameController").GetComponent<IMiniGameController>();
            SetScore(gameController.GetScore());
        }

        private void OnDatabaseDataCompleteEvent()
        {
            // The stored best is shown only when it beats this round's score. With a best of 120
            // and a score of 90, it shows "HIGH SCORE 120"; with a score of 120 or more, or no
            // entry, it shows the current player as the record holder.
            if (Database.Instance.BestMiniGameScores.TryGetValue(GameManager.Instance.CurrentMiniGame, out MiniGameScoreItem item) && _score < item.score)
            {
                BestScoreText.text = "HIGH SCORE " + item.score;
                BestScoreNameText.text = item.userName + " - " + item.agencyName;
            }
            else
            {
                BestScoreText.text = "HIGH SCORE " + _score;
                BestScoreNameText.text = Player.Instance.Name + " - " + Player.Instance.AgencyName;
            }

            GetComponent<Animator>().Play("ShowScores");
        }

        public void SetScore(int score)
        {
            _score = score;

            ScoreText.text = "SCORE " + score;

            MiniGameEndState endState = GameManager.Instance.GetMiniGameEndState(score);
            // Chests holds closed and open sprite pairs, so it needs at least six entries: 0/1 for
            // High, 2/3 for Medium and 4/5 for Low. Fail changes only the text and leaves the
            // sprites and coin position as they were.
            switch (endState)
            {
                case MiniGameEndState.Fail:
                    ChestText.text = RemoteSettings.GetString("MGEndTextFail", "Perdu");
                    break;
                case MiniGameEndState.Low:
                    ChestText.text = RemoteSettings.GetString("MGEndTextLow", "Tu peux faire mieux !");
                    // Chest
                    ChestClose.sprite = Chests[4];
                    ChestOpen.sprite = Chests[5];
                    CoinsContainer.anchoredPosition = Vector3.zero;
                    break;
                case MiniGameEndState.Medium:
                    ChestText.text = RemoteSettings.GetString("MGEndTextMedium", "Bien joué !");
                    // Chest
                    ChestClose.sprite = Chests[2];
                    ChestOpen.sprite = Chests[3];
                    CoinsContainer.anchoredPosition = new Vector3(0, -60, 0);
                    break;
                case MiniGameEndState.High:
                    ChestText.text = RemoteSettings.GetString("MGEndTextHigh", "Tu déchires !");
                    // Chest
                    ChestClose.sprite = Chests[0];
                    ChestOpen.sprite = Chests[1];
                    CoinsContainer.anchoredPosition = new Vector3(0, -60, 0);
                    break;
                default:
                    // Any end-state value outside the four named cases throws here, before the
                    // quantity text is set.
                    throw new ArgumentOutOfRangeException();
            }

            // The coin count shown is the end state's underlying integer value.
            QuantityText.text = "x" + (int) endState;
        }

        public void EndGame()
        {
            GameManager.Instance.EndMiniGame(_score);
        }

        #region Animations

        public void OpenChest()
        {
            GetComponent<Animator>().Play("OpenChest");
        }

        public void TakeGold()
        {
            GetComponent<Animator>().Play("TakeGold");
        }

        public void OnChestOpened()
        {
            Debug.Log("Open");
            ContinueButton.gameObject.SetActive(true);
        }

        public void PlaySfx(string clipName)
        {
            SoundManager.Instance.PlaySfx(clipName, 1f, 1f);
        }

        #endregion

    }
}
