/*
 * Shows a compact card for the client selected in CityUiManager, with avatar, name, job and a
 * collect badge, and its details button switches the city UI to ClientDetail. The badge is
 * refreshed whenever the UI returns from ClientDetail to ClientPreview. Collect adds the client's
 * yield to the player's coins. The card also hides its exit button while the HUD progress bar
 * animates toward a new city level, and shows it again when that animation ends.
 */
using Assets.Scripts.Model;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ClientPreviewBehaviour : MonoBehaviour
    {
        public Image Avatar;
        public Text NameText;
        public Text JobText;
        public Button DetailsButton;
        public Button ExitButton;
        public GameObject CollectGameObject;
        public Text CollectNumText;

        private Client _client;
        private CityUiManager _cityUiManager;

        private CityUiManager CityUiManager
        {
            get { return this._cityUiManager ?? (this._cityUiManager = FindObjectOfType<CityUiManager>()); }
        }

        private void Awake()
        {
            // Uses _client, which OnEnable sets before the UI can return here from ClientDetail.
            this.CityUiManager.StateChangeEvent += (oldState, newState) =>
            {
                if (oldState == CityUiState.ClientDetail && newState == CityUiState.ClientPreview)
                {
                    this.CollectGameObject.SetActive(this._client.HasCollect);
                }
            };
            this.DetailsButton.onClick.AddListener(
                    () =>
                    {
                        this.CityUiManager.State = CityUiState.ClientDetail;
                    });
            this.CityUiManager.HudBehaviour.ProgressBar.AnimationStartEvent += () =>
            {
                // Locks exit and camera only when a new level will load; AnimationEndEvent
                // restores the exit, the HUD's CloseMessage the camera.
                if (Player.Instance.GetLevelToLoad() > this.CityUiManager.HudBehaviour.CityLevelManager.CurrentLevel)
                {
                    this.ExitButton.gameObject.SetActive(false);
                    CameraBehaviour.Main.Interactable = false;
                }
            };
            this.CityUiManager.HudBehaviour.ProgressBar.AnimationEndEvent += () =>
            {
                this.ExitButton.gameObject.SetActive(true);
            };
        }

        private void OnEnable()
        {
            if (this.CityUiManager.SelectedClient == null)
            {
                throw new Exception("No client to load");
            }
            this.SetClient(this.CityUiManager.SelectedClient);
        }

        private void SetClient(Client client)
        {
            this._client = client;
            this.Avatar.sprite = this._client.Avatar;
            this.NameText.text = this._client.Name;
            this.JobText.text = this._client.Job;
            this.CollectGameObject.SetActive(this._client.HasCollect);
            // Concatenating with an empty string turns the count into text.
            this.CollectNumText.text = string.Empty + this._client.CollectCount;
        }

        public void Collect()
        {
            var amount = this._client.Collect();
            // A zero or negative yield leaves the coins and the badge unchanged.
            if (amount <= 0) return;
            Player.Instance.Coins += amount;
            this.CollectGameObject.SetActive(false);
        }
    }
}
