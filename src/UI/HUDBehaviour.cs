/*
 * Runs the city HUD: avatar, player and city names, coin counter, points progress bar and sound
 * toggle. Setup waits for GameManager data: Initialize runs at once if the data is ready,
 * otherwise on DataReadyEvent. It then fills the HUD, subscribes to coin changes and loads the
 * city level the player has reached. When the progress bar finishes animating, a new level or a
 * full score shows a message, switches the city UI to Navigation and disables the camera until
 * CloseMessage restores it.
 */
using System;
using Assets.Scripts.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class HUDBehaviour : MonoBehaviour
    {
        public Button[] LockableButtons;

        [Header("UI refs")]
        public Image AvatarImage;
        public Text UsernameText;
        public Text CityNameText;
        public Text MessageText;
        public CoinCounterBehaviour CoinCounter;
        public ProgressBarBehaviour ProgressBar;

        public CityLevelManager CityLevelManager;

        public Toggle SoundToggle;
        
        private Animator _animator;
        private bool _locked;

        public Animator Animator
        {
            get { return this._animator ?? (this._animator = GetComponent<Animator>()); }
        }

        public bool Locked
        {
            get { return this._locked; }
            set
            {
                this._locked = value;
                foreach (var button in LockableButtons)
                {
                    // The buttons follow the flag on every assignment, even while the HUD is
                    // inactive.
                    button.interactable = !this._locked;
                }
                // The animator's locked flag is only updated while the HUD is active in the
                // hierarchy.
                if (this.Animator != null && gameObject.activeInHierarchy)
                {
                    this.Animator.SetBool("locked", this._locked);
                }
            }
        }

        void Awake()
        {
            if (GameManager.IsReady)
            {
                this.Initialize();
            }
            else
            {
                GameManager.DataReadyEvent += this.Initialize;
            }
            // Stays hidden until Initialize or OnEnable shows it for a positive score.
            this.ProgressBar.gameObject.SetActive(false);

            this.ProgressBar.AnimationEndEvent += this.OnProgressBarAnimationEndEvent;
            this.ProgressBar.AnimationStartEvent += this.OnProgressBarAnimationStartEvent;

            SoundToggle.onValueChanged.AddListener((value) =>
            {
                // On means all sound and off means mute, and the choice is saved to player prefs
                // right away.
                SoundManager.Instance.State = value ? SoundManagerState.All : SoundManagerState.Mute;
                SoundManager.Instance.SavePlayerPref();
            });
        }

        void Start()
        {
            // Syncs the toggle with the sound state; if this flips the toggle, the listener added
            // in Awake fires and saves the state again.
            SoundToggle.isOn = SoundManager.Instance.State != SoundManagerState.Mute;
        }

        void OnDestroy()
        {
            // Any exception from removing the handler is ignored, so destruction goes on.
            try
            {
                Player.Instance.CoinsChangeEvent -= this.OnCoinsChangeEvent;
            }
            catch (Exception)
            {
            }
        }

        void OnEnable()
        {
            if (GameManager.IsReady)
            {
                // Each re-enable after the data is ready animates the bar to the current points.
                this.ProgressBar.gameObject.SetActive(Player.Instance.Points > 0);
                this.ProgressBar.AnimateValueChange(Player.Instance.Points);
            }
        }

        private void Initialize()
        {
            AvatarImage.sprite = Player.Instance.GetAvatarSprite(AvatarImage.sprite);
            UsernameText.text = Player.Instance.Name;
            this.CoinCounter.Value = Player.Instance.Coins;
            this.CityNameText.text = Player.Instance.CityName;
            // Subscribed only once the data is ready; OnDestroy removes it.
            Player.Instance.CoinsChangeEvent += this.OnCoinsChangeEvent;
            this.ProgressBar.MaxValue = Player.Instance.MaximumPoints;
            this.ProgressBar.Value = Player.Instance.Points;
            this.ProgressBar.gameObject.SetActive(Player.Instance.Points > 0);
            this.LoadLevel();
        }

        private void LoadLevel()
        {
            // The camera is reset after loading so it starts from its default position.
            this.CityLevelManager.LoadLevel(Player.Instance.GetLevelToLoad());
            CameraBehaviour.Main.ResetPosition();
        }

        private void OnCoinsChangeEvent(int oldValue, int newValue)
        {
            // Update does not run on inactive objects, so an inactive counter takes the new value
            // directly instead of animating.
            if (this.CoinCounter.gameObject.activeInHierarchy)
            {
                this.CoinCounter.AnimateValueChange(newValue);
            }
            else
            {
                this.CoinCounter.Value = newValue;
            }
        }

        private void OnProgressBarAnimationStartEvent()
        {
            var level = Player.Instance.GetLevelToLoad();
            // The camera is locked at animation start only when a level change is pending.
            if (this.CityLevelManager.CurrentLevel == level) return;
            CameraBehaviour.Main.Interactable = false;
        }

        private void OnProgressBarAnimationEndEvent()
        {
            // end of game
            if (Player.Instance.Points >= Player.Instance.MaximumPoints)
            {
                // A full score shows the final message and plays the change-level animation, but
                // the method goes on to the level check, which overwrites this text when a new
                // level is also due.
                this.MessageText.text = "Bravo ! Tous les habitants de " + Player.Instance.CityName + " sont satisfaits";
                FindObjectOfType<CityUiManager>().State = CityUiState.Navigation;
                this.GetComponent<Animator>().Play("HUDCanvasChangeLevel");
            }
            var level = Player.Instance.GetLevelToLoad();
            // With no level change there is no further message, apart from the final one set
            // above.
            if (this.CityLevelManager.CurrentLevel == level) return;
            Debug.Log("Level " + level + " will be loaded");
            // Level 2 gets its own text announcing level 3, and any other new level gets a generic
            // one.
            if (level == 2)
            {
                this.MessageText.text =
                        "Félicitations, " + Player.Instance.CityName + " se développe à vue d'oeil. \nDe nouveaux clients ont besoin de ton aide. \nContinue pour atteindre le niveau 3"
                        ;
            }
            else
            {
                this.MessageText.text = "Bravo, " + Player.Instance.CityName + " grandit encore. \nContinue comme ça !";
            }
            FindObjectOfType<CityUiManager>().State = CityUiState.Navigation;
            // The camera stays locked until CloseMessage, which also returns the HUD animator to
            // its normal clip.
            CameraBehaviour.Main.Interactable = false;
            this.GetComponent<Animator>().Play("HUDCanvasChangeLevel");
        }

        public void CloseMessage()
        {
            this.GetComponent<Animator>().Play("HUDCanvas");
            CameraBehaviour.Main.Interactable = true;
        }
    }
}
