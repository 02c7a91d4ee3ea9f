/*
 * Fills a scoring screen with the player's summary and two leaderboards, one for the whole city
 * and one for the player's agency. On enable it refreshes right away if GameManager is ready, or
 * else waits for GameManager.DataReadyEvent. Refresh writes the summary, subscribes to
 * Database.DataCompleteEvent and asks Database to fetch all city scores. The completion handler
 * rebuilds both lists from Database.Instance.UserCityScores and sets a flag so that Update later
 * scrolls each list to the player's own line.
 */
using Assets.Scripts.Model;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ScoringBehaviour : MonoBehaviour
    {
        [Header("User score details")]
        public Text UserNameText;

        public Text AgencyText;

        public Text CityNameText;

        public Text CapitalText;

        public Text SponsoredText;

        public Text TotalText;

        public GameObject[] SponsoredGameObjects;

        public ProgressBarBehaviour ProgressBar;

        [Header("Scoreboards")]
        public ScrollRect UserScoreboardScrollRect;

        public ScrollRect AgencyScoreboardScrollRect;

        public ScoreLineBehaviour ScoreLinePrefab;

        private ScoreLineBehaviour _selfUserScoreLineBehaviour;

        private ScoreLineBehaviour _selfAgencyScoreLineBehaviour;

        private bool _needReset;

        /// <summary>
        /// Forces a layout pass so that newly added lines have real positions before they are read.
        /// The content is moved by the negative sum of the viewport and target offsets, which
        /// brings the target to the viewport origin. For example, a viewport at (0,0) and a target
        /// at (0,-350) give a content y of 350.
        /// </summary>
        private static void SnapTo(ScrollRect scrollRect, RectTransform target)
        {
            if (target == null)
            {
                return;
            }
            Canvas.ForceUpdateCanvases();
            Vector2 viewportPosition = scrollRect.viewport.localPosition;
            Vector2 targetPosition = target.localPosition;
            scrollRect.content.localPosition = new Vector2(-(viewportPosition.x + targetPosition.x), -(viewportPosition.y + targetPosition.y));
        }

        private void OnEnable()
        {
            if (GameManager.IsReady)
            {
                Refresh();
            }
            else
            {
                GameManager.DataReadyEvent += Refresh;
            }
        }

        /// <summary>
        /// The snap runs in Update instead of directly after the rebuild, because Destroy only
        /// removes the old lines at the end of the frame.
        /// </summary>
        private void Update()
        {
            if (_needReset)
            {
                ResetPosition();
            }
        }

        private void Refresh()
        {
            this.UserNameText.text = Player.Instance.Name;
            this.AgencyText.text = Player.Instance.AgencyName;
            this.CityNameText.text = Player.Instance.CityName;

            // Sponsorship bonus: for example, 3 sponsored players with the default of 100 give
            // 300. The remote setting overrides 100 when it is defined.
            var cityPoints = Player.Instance.NumSponsored * RemoteSettings.GetInt("CityReferralBonusPoints", 100);
            // The text is written only when the bonus is positive. At zero, the sponsored objects
            // are hidden and the text keeps its previous value.
            if (cityPoints > 0)
            {
                this.SponsoredText.text = cityPoints.ToString("N0", CultureInfo.InvariantCulture);
            }
            foreach (var go in SponsoredGameObjects)
            {
                go.SetActive(cityPoints > 0);
            }

            // Capital is the city credits minus the bonus, for example 5,000 − 300 = "4,700". The
            // total adds the player's points to the full credits, for example 5,000 + 1,200 =
            // "6,200 pts".
            this.CapitalText.text = (Database.Instance.City.credits - cityPoints).ToString("N0", CultureInfo.InvariantCulture);
            // Maximum is set before the value so the slider does not clamp the new value to the
            // old range.
            this.ProgressBar.MaxValue = Player.Instance.MaximumPoints;
            this.ProgressBar.Value = Player.Instance.Points;
            this.TotalText.text = (Database.Instance.City.credits + Player.Instance.Points).ToString("N0", CultureInfo.InvariantCulture) + " pts";

            // Subscribed before the fetch so that a completion raised during the call is still
            // caught. The handler unsubscribes itself, so each Refresh leads to one rebuild.
            Database.DataCompleteEvent += OnDataCompleteEvent;
            Database.Instance.FetchAllCityScores();
        }

        private void OnDataCompleteEvent()
        {
            Database.DataCompleteEvent -= OnDataCompleteEvent;

            foreach (Transform child in this.UserScoreboardScrollRect.content)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in this.AgencyScoreboardScrollRect.content)
            {
                Destroy(child.gameObject);
            }

            // Agency ranks count only lines from the player's agency, in list order. For example,
            // if list entries 1 and 4 share the agency, they become agency positions 1 and 2.
            int agencyPosition = 1;
            for (int i = 0; i < Database.Instance.UserCityScores.Count; i++)
            {
                var s = Database.Instance.UserCityScores[i];
                var scoreLine=Instantiate(ScoreLinePrefab);
                scoreLine.Name = s.userName;
                scoreLine.Position = i+1;
                scoreLine.Score = s.score;
                scoreLine.transform.SetParent(this.UserScoreboardScrollRect.content);
                // Resets the scale that SetParent can change while keeping the world transform.
                scoreLine.transform.localScale = Vector3.one;

                if (s.userId == Player.Instance.Id)
                {
                    scoreLine.Highlighted = true;
                    _selfUserScoreLineBehaviour = scoreLine;
                }

                if (s.agencyId == Player.Instance.AgencyId)
                {
                    var agencyScoreLine = Instantiate(ScoreLinePrefab);
                    agencyScoreLine.Name = s.userName;
                    agencyScoreLine.Position = agencyPosition;
                    agencyScoreLine.Score = s.score;
                    agencyScoreLine.transform.SetParent(this.AgencyScoreboardScrollRect.content);
                    agencyScoreLine.transform.localScale = Vector3.one;

                    if (s.userId == Player.Instance.Id)
                    {
                        agencyScoreLine.Highlighted = true;
                        _selfAgencyScoreLineBehaviour = agencyScoreLine;
                    }

                    agencyPosition++;
                }
            }

            _needReset = true;
        }

        public void ResetPosition()
        {
            // Unity's implicit bool is false for a destroyed line as well as a missing one, so a
            // line left over from an earlier rebuild is skipped.
            if (_selfUserScoreLineBehaviour)
                SnapTo(this.UserScoreboardScrollRect, _selfUserScoreLineBehaviour.GetComponent<RectTransform>());
            if (_selfAgencyScoreLineBehaviour)
                SnapTo(this.AgencyScoreboardScrollRect, _selfAgencyScoreLineBehaviour.GetComponent<RectTransform>());
            _needReset = false;
        }
    }
}
