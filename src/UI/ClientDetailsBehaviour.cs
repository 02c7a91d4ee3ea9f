/*
 * Shows the details panel for the client selected in CityUiManager. Panel visibility follows a
 * small state machine: assigning State raises StateChangeEvent, and OnStateChangeEvent, subscribed
 * in Awake, hides every sub-panel and then shows the one for the new state. OnEnable loads the
 * client, spreads the client's selected equipments over the question slots and enters Normal. A
 * question click pays for a reply and opens the Reply state, and an equipment click opens the
 * equipment list. The list's buy action then calls SetEquipment and GoToClientPage, with
 * _currentQuestionBehaviour carrying the clicked slot between those calls.
 */
using System;
using System.Linq;
using Assets.Scripts.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ClientDetailsBehaviour : MonoBehaviour
    {

        /// <summary>
        /// Receives the state being left and the state being entered, in that order.
        /// </summary>
        public delegate void StateChangeAction(ClientDetailsState prevState, ClientDetailsState newState);

        public CoinCounterBehaviour CoinCounter;
        public Button QuitButton;

        [Header("Client panel")]
        public GameObject ClientPanel;
        public Image Avatar;
        public Text NameText;
        public Text JobText;
        public Text DescriptionText;
        public ProgressBarBehaviour ProgressBar;

        [Header("Questions panel")]
        public QuestionBehaviour[] Questions;

        [Header("Reply panel")]
        public GameObject ReplyPanel;
        public Text QuestionText;
        public Text ReplyText;

        [Header("EquipmentsPanel")]
        public EquipmentListBehaviour EquipmentList;

        private Client _client;
        /// <summary>
        /// Slot of the last question or equipment click; SetEquipment puts the bought equipment
        /// here when no other slot's question asks for it.
        /// </summary>
        private QuestionBehaviour _currentQuestionBehaviour;
        private float _satisfaction;
        private CityUiManager _cityUiManager;
        private ClientDetailsState _state;

        private CityUiManager CityUiManager
        {
            // Looked up with FindObjectOfType on first use and cached afterwards.
            get { return this._cityUiManager ?? (this._cityUiManager = FindObjectOfType<CityUiManager>()); }
        }

        void Awake()
        {
            // Panel visibility depends entirely on this subscription, and Awake runs before
            // OnEnable sets the first State.
            this.StateChangeEvent += OnStateChangeEvent;
            foreach (var questionBehaviour in Questions)
            {
                questionBehaviour.EquipmentClickEvent += OnEquipmentClick;
                questionBehaviour.QuestionClickEvent += OnQuestionClick;
            }
        }

        public event StateChangeAction StateChangeEvent;

        void OnEnable()
        {
            // CityUiManager.SelectedClient must be set before the panel is enabled, otherwise
            // activation throws.
            if (CityUiManager.SelectedClient == null)
            {
                throw new Exception("No client to load");
            }
            this.SetClient(this.CityUiManager.SelectedClient);
            this.CoinCounter.Value = Player.Instance.Coins;
            // Assigning Normal runs the Normal branch even when the state already was Normal, so
            // the progress and coin animations start on every opening.
            this.State = ClientDetailsState.Normal;
        }

        public ClientDetailsState State
        {
            get { return _state; }
            set
            {
                // The setter does not compare values, so assigning the current state still
                // notifies subscribers.
                var oldState = _state;
                Debug.Log("ClientDetailsState: " + oldState + " > " + value);
                _state = value;
                if (StateChangeEvent != null)
                {
                    StateChangeEvent(oldState, value);
                }
            }
        }

        private void OnStateChangeEvent(ClientDetailsState prevState, ClientDetailsState newState)
        {
            // The sub-panels and the quit button are hidden first, so each case only turns on what
            // its state shows.
            this.EquipmentList.gameObject.SetActive(false);
            this.ReplyPanel.SetActive(false);
            this.QuitButton.gameObject.SetActive(false);

            // Leaving Description plays the panel's return animation before the new state's own
            // animation, if any.
            if (prevState == ClientDetailsState.Description)
            {
                this.ClientPanel.GetComponent<Animator>().Play("ClientPanelFromDescription");
            }

            switch (newState)
            {
                case ClientDetailsState.Normal:
                    this.QuitButton.gameObject.SetActive(true);
                    // The bar animates toward the client's current satisfaction; once satisfaction
                    // reaches the maximum, its boolean result picks the stamping animation when
                    // true and the already-stamped pose otherwise.
                    var forward = this.ProgressBar.AnimateValueChange(this._client.Satisfaction);
                    if (this._client.Satisfaction >= this._client.SatisfactionMax)
                    {
                        this.ClientPanel.GetComponent<Animator>().Play(forward ? "ClientPanelToStamped" : "ClientPanelStamped");
                    }
                    this.CoinCounter.AnimateValueChange(Player.Instance.Coins);
                    break;
                case ClientDetailsState.Equipments:
                    this.EquipmentList.gameObject.SetActive(true);
                    break;
                case ClientDetailsState.Reply:
                    this.ReplyPanel.SetActive(true);
                    break;
                case ClientDetailsState.Description:
                    this.QuitButton.gameObject.SetActive(true);
                    this.ClientPanel.GetComponent<Animator>().Play("ClientPanelToDescription");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("newState", newState, null);
            }
        }

        private void FillQuestions()
        {
            // Slots are cleared first so that the second pass's null check only sees equipments
            // placed by this call.
            foreach (var questionBehaviour in this.Questions)
            {
                questionBehaviour.Equipment = null;
            }
            // Works on a copy, so matched equipments can be removed without touching the client's
            // selection.
            var remainings = this._client.SelectedEquipments.ToList();
            // Pass one gives slot i the selected equipment whose Id matches question i, and reads
            // _client.Questions[i] for each slot, so the client needs at least as many questions
            // as there are slots. Example: questions want ids 3, 7, 9 and the selection is [7, 4],
            // so slot 1 gets 7.
            for (int i = 0; i < this.Questions.Length; i++)
            {
                var questionBehaviour = this.Questions[i];
                var clientQuestion = this._client.Questions[i];
                questionBehaviour.ClientQuestion = clientQuestion;
                // Each match is removed, so a duplicated selection fills at most one slot per
                // copy.
                for (int j = remainings.Count - 1; j >= 0; j--)
                {
                    var equipment = remainings[j];
                    if (equipment.Id == clientQuestion.EquipmentId)
                    {
                        questionBehaviour.Equipment = equipment;
                        remainings.RemoveAt(j);
                        break;
                    }
                }
            }
            // Pass two puts the leftovers into empty slots in order: in the example, 4 goes to
            // slot 0 and slot 2 stays empty.
            for (int j = remainings.Count - 1; j >= 0; j--)
            {
                var remaining = remainings[j];
                foreach (var behaviour in this.Questions)
                {
                    if (behaviour.Equipment != null) continue;
                    behaviour.Equipment = remaining;
                    remainings.RemoveAt(j);
                    break;
                }
            }
            // Anything left here means there were more selected equipments than empty slots; it is
            // only logged.
            if (remainings.Count > 0)
            {
                Debug.LogError(remainings.Count + " remaining selected equipement(s)");
            }
        }

        private void OnQuestionClick(QuestionBehaviour questionBehaviour)
        {
            // When AskQuestion returns false, the coin counter plays its lack animation and the
            // state stays unchanged.
            if (!this._client.AskQuestion(questionBehaviour.ClientQuestion))
            {
                this.CoinCounter.PlayLackingCoins();
                return;
            }
            this.CoinCounter.AnimateValueChange(Player.Instance.Coins);
            this.QuestionText.text = questionBehaviour.ClientQuestion.Question;
            this.ReplyText.text = questionBehaviour.ClientQuestion.Reply;
            this._currentQuestionBehaviour = questionBehaviour;
            // The texts are filled before switching to Reply, which is the state that shows the
            // reply panel.
            this.State = ClientDetailsState.Reply;
        }

        private void OnEquipmentClick(QuestionBehaviour questionBehaviour)
        {
            // Filling the list resets its toggles, so the slot's equipment is set as the selection
            // afterwards.
            this.EquipmentList.FillEquipments(questionBehaviour.ClientQuestion);
            this.EquipmentList.SelectedEquipment = questionBehaviour.Equipment;
            this._currentQuestionBehaviour = questionBehaviour;
            this.State = ClientDetailsState.Equipments;
        }

        private void SetClient(Client client)
        {
            Debug.Log("ClientDetails.Client : " + client);
            this.Avatar.sprite = client.Avatar;
            this.NameText.text = client.Name;
            this.JobText.text = client.Job;
            this.DescriptionText.text = client.Description;
            this.ProgressBar.MaxValue = client.SatisfactionMax;
            this._satisfaction = client.Satisfaction;
            this.ProgressBar.Value = this._satisfaction;
            this._client = client;

            // FillQuestions reads _client, so it runs after the field is assigned.
            this.FillQuestions();
        }

        public void GoToClientPage()
        {
            this.State = ClientDetailsState.Normal;
        }

        public void GoToClientDescription()
        {
            this.State = ClientDetailsState.Description;
        }

        /// <summary>
        /// Called by the equipment list on buy, using the slot from the last equipment click.
        /// Example: current slot A holds X, and slot B's question wants id 5 and holds Y. Buying E
        /// with id 5 moves Y to A, passes X as the replaced equipment and puts E in B.
        /// </summary>
        public void SetEquipment(Equipment equipment)
        {
            Debug.Log("Set equipment " + equipment);
            foreach (var questionBehaviour in Questions)
            {
                // exclude current equipment
                if (questionBehaviour == this._currentQuestionBehaviour) continue;
                // exclude not matching question
                if (questionBehaviour.ClientQuestion.EquipmentId != equipment.Id) continue;
                // already in its slot: nothing to buy.
                if (equipment.Equals(questionBehaviour.Equipment)) return;
                // if other equipment is used,swap: it moves to the current slot, whose equipment
                // is the one replaced in the selection (nothing is replaced without a swap).
                var replaced = questionBehaviour.Equipment != null ? this._currentQuestionBehaviour.Equipment : null;
                if (questionBehaviour.Equipment != null)
                {
                    this._currentQuestionBehaviour.Equipment = questionBehaviour.Equipment;
                }
                this._client.SelectEquipment(equipment, replaced);
                questionBehaviour.Equipment = equipment;
                return;
            }
            // No other slot asks for this equipment, so it replaces whatever the current slot
            // held, possibly null.
            this._client.SelectEquipment(equipment,  this._currentQuestionBehaviour.Equipment);
            this._currentQuestionBehaviour.Equipment = equipment;
        }
    }
}
