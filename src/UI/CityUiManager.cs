using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The city's panels: one per CityUiState (Panels is indexed by the state), the selected client, and
    /// the HUD lock and camera moves that follow the state.
    /// </summary>
    public class CityUiManager : MonoBehaviour
    {
        public delegate void StateChangeAction(CityUiState oldState, CityUiState newState);

        public GameObject[] Panels;
        public HUDBehaviour HudBehaviour;
        public ClientDetailsBehaviour ClientDetailsBehaviour;
        public Sprite[] ClientSprites;

        public Client SelectedClient;

        private CityUiState _state;

        public event StateChangeAction StateChangeEvent;

        public CityUiState State
        {
            get { return this._state; }
            set
            {
                var oldState = this._state;
                Debug.Log("CityUiState: " + oldState + " > " + value);
                this._state = value;
                if (value == CityUiState.Navigation)
                {
                    // Back to navigation (e.g. after a level change) leaves the selected building too.
                    CameraBehaviour.Main.Unselect();
                }
                for (int i = 0; i < this.Panels.Length; i++)
                {
                    this.Panels[i].SetActive(i == (int)value);
                }
                CameraBehaviour.Main.Interactable = value == CityUiState.Navigation || value == CityUiState.ClientPreview;
                // The details screen has its own coins and progress; the HUD comes back (and animates) after it.
                this.HudBehaviour.gameObject.SetActive(value != CityUiState.ClientDetail);
                this.HudBehaviour.Locked = value != CityUiState.Navigation;
                if (this.StateChangeEvent != null)
                {
                    this.StateChangeEvent(oldState, value);
                }
            }
        }

        private void Awake()
        {
            foreach (Sprite sprite in this.ClientSprites)
            {
                int id = int.Parse(sprite.name.Substring(sprite.name.Length - 2, 2));
                Client.ClientSprites[id] = sprite;
            }
            CameraBehaviour.Main.SelectedItemChangeEvent += this.OnSelectedItemChange;
        }

        private void Start()
        {
            this.State = CityUiState.Navigation;
        }

        private void OnSelectedItemChange(CityItemBehaviour selected)
        {
            if (selected == null)
            {
                if (this.State == CityUiState.ClientPreview)
                {
                    this.State = CityUiState.Navigation;
                }
                return;
            }
            this.SelectedClient = Client.Get(selected.ClientId);
            this.State = CityUiState.ClientPreview;
        }
    }
}
