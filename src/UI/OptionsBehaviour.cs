/*
 * Drives an options screen where two sound toggles write directly to the SoundManager singleton
 * and save preferences, and two buttons post mail forms to the remote server. A private state
 * picks which panels are shown. Each State assignment raises StateChangeEvent, and the handler
 * added in Awake rebuilds the panels from the new state. Every reply from the remote server sends
 * the screen back to Normal and shows the message in green or red. Awake must run before the first
 * State assignment in OnEnable, or the panels are never rebuilt.
 */
using Assets.Scripts.Model;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class OptionsBehaviour : MonoBehaviour
    {
        public delegate void StateChangeAction(OptionsState prevState, OptionsState newState);

        [Header("Sound")]
        public Toggle MusicToggle;

        public Toggle SfxToogle;

        [Header("Referral")]
        public GameObject ReferralPanel;

        public Button ReferralSendButton;

        public InputField ReferralMailInputField;

        public Text ResponseText;

        /// <summary>
        /// Path appended to GameManager.Host by both SendInvitation and SendOffers.
        /// </summary>
        public string SendMailScriptUrl = "/php/sendmail.php";

        [Header("Offers")]
        public Button OffersSendButton;

        public GameObject MainPanel;

        public Color SuccessColor = Color.green;

        public Color ErrorColor = Color.red;

        private OptionsState _state;

        public OptionsState State
        {
            get
            {
                return this._state;
            }
            // The event fires even when the new value equals the old one, so assigning Normal
            // again still rebuilds the panels and clears the message.
            set
            {
                OptionsState oldState = this._state;
                Debug.Log("OptionsState: " + oldState + " > " + value);
                this._state = value;
                if (this.StateChangeEvent != null)
                {
                    this.StateChangeEvent(oldState, value);
                }
            }
        }

        public event StateChangeAction StateChangeEvent;

        private void Awake()
        {
            // Each change is saved at once. OnEnable also sets isOn, which invokes these listeners
            // whenever the stored value differs from the toggle.
            this.MusicToggle.onValueChanged.AddListener(delegate(bool value)
            {
                SoundManager.Instance.MusicEnabled = value;
                SoundManager.Instance.SavePlayerPref();
            });
            this.SfxToogle.onValueChanged.AddListener(delegate(bool value)
            {
                SoundManager.Instance.SfxEnabled = value;
                SoundManager.Instance.SavePlayerPref();
            });
            // Subscribed in Awake and removed only in OnDestroy, so the screen still reacts to
            // replies while it is disabled.
            GameManager.Instance.RemoteServer.ServerResponded += OnServerResponse;
            this.StateChangeEvent += delegate(OptionsState oldState, OptionsState newState)
            {
                // Both panels are hidden first, and each case turns back on only what it needs.
                // The send button's animation is reset only while it is active in the hierarchy.
                MainPanel.SetActive(false);
                ReferralPanel.SetActive(false);
                if (OffersSendButton.gameObject.activeInHierarchy)
                    OffersSendButton.GetComponent<Animator>().Play("SendButton");
                switch (newState)
                {
                    case OptionsState.Normal:
                        this.ResponseText.text = string.Empty;
                        this.MainPanel.SetActive(true);
                        this.OffersSendButton.interactable = true;
                        return;
                    case OptionsState.SendReferralInvite:
                        this.ReferralPanel.SetActive(true);
                        this.ReferralSendButton.interactable = true;
                        this.ReferralMailInputField.interactable = true;
                        this.ReferralMailInputField.text = string.Empty;
                        return;
                    case OptionsState.SendOffers:
                        this.MainPanel.SetActive(true);
                        this.OffersSendButton.interactable = false;
                        if(this.OffersSendButton.gameObject.activeInHierarchy)
                            this.OffersSendButton.GetComponent<Animator>().Play("SendButtonLoading");
                        return;
                }
                // Reached only for a value that is not one of the three handled states, because
                // each handled case returns.
                throw new ArgumentOutOfRangeException("newState", newState, null);
            };
        }

        private void OnEnable()
        {
            // Each time the screen is shown it opens on the main panel with the sound toggles
            // synced to the current settings.
            this.State = OptionsState.Normal;
            this.MusicToggle.isOn = SoundManager.Instance.MusicEnabled;
            this.SfxToogle.isOn = SoundManager.Instance.SfxEnabled;
        }

        private void OnDestroy()
        {
            if(GameManager.Instance != null)
                GameManager.Instance.RemoteServer.ServerResponded -= OnServerResponse;
        }

        private void OnServerResponse(ServerResponse response)
        {
            // State must be set before the text, because entering Normal clears ResponseText.
            this.State = OptionsState.Normal;
            this.ResponseText.text = response.message;
            // Only Ok gets SuccessColor. Every other code, including the negative SendingDataError
            // and NullResponse, gets ErrorColor.
            this.ResponseText.color = ((response.code != ServerResponseCode.Ok) ? this.ErrorColor : this.SuccessColor);
        }

        public void GotoMain()
        {
            this.State = OptionsState.Normal;
        }

        public void GotoReferral()
        {
            this.State = OptionsState.SendReferralInvite;
        }

        /// <summary>
        /// Posts the typed address as a referral invite. State is left unchanged, so the referral
        /// panel stays open with its inputs locked until the reply switches back to Normal.
        /// </summary>
        public void SendInvitation()
        {
            string url = GameManager.Host + this.SendMailScriptUrl;
            string email = this.ReferralMailInputField.text;
            WWWForm form = new WWWForm();
            form.AddField("btn-send-invite", "1");
            form.AddField("tokenCode", Player.Instance.TokenCode);
            form.AddField("userId", Player.Instance.Id);
            form.AddField("email", email);

            StartCoroutine(GameManager.Instance.RemoteServer.SendFormCoroutine(url, form));
            this.ReferralSendButton.interactable = false;
            this.ReferralMailInputField.interactable = false;
        }

        /// <summary>
        /// Posts the player's own stored email. Switching to SendOffers disables the button and
        /// plays its loading animation until a reply arrives.
        /// </summary>
        public void SendOffers()
        {
            string url = GameManager.Host + this.SendMailScriptUrl;
            WWWForm form = new WWWForm();
            form.AddField("btn-send-offers", "1");
            form.AddField("tokenCode", Player.Instance.TokenCode);
            form.AddField("userId", Player.Instance.Id);
            form.AddField("email", Player.Instance.Email);

            StartCoroutine(GameManager.Instance.RemoteServer.SendFormCoroutine(url, form));
            this.State = OptionsState.SendOffers;
        }
    }
}
