/*
 * Lists candidate equipments for one client question as toggle buttons, and shows the name,
 * description and buy button of the toggled one. FillEquipments draws a random set for the
 * client's type from the database and makes sure the question's own equipment is among them.
 * Toggling a button sets SelectedEquipment through the event system's selected object. Buying
 * hands the selection to the client details view, returns it to its normal page and plays a sound
 * telling whether the client's equipments contain the choice.
 */
using Assets.Scripts.Model;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class EquipmentListBehaviour : MonoBehaviour
    {
        public GameObject EquipmentDetailsGameObject;
        public Button BuyButton;
        public Text EquipmentNameText;
        public Text EquipmentDescText;

        public EquipmentButtonBehaviour[] EquipmentButtons;

        private Equipment _selectedEquipment;
        private CityUiManager _cityUiManager;

        private CityUiManager CityUiManager
        {
            get { return this._cityUiManager ?? (this._cityUiManager = FindObjectOfType<CityUiManager>()); }
        }

        public Equipment SelectedEquipment
        {
            get { return this._selectedEquipment; }
            set
            {
                Debug.Log("Selected equipment : " + value);
                this._selectedEquipment = value;
                if (this._selectedEquipment == null)
                {
                    this.EquipmentDetailsGameObject.SetActive(false);
                }
                else
                {
                    this.EquipmentDetailsGameObject.SetActive(true);
                    this.EquipmentNameText.text = this._selectedEquipment.Name;
                    this.EquipmentDescText.text = this._selectedEquipment.Description;
                    // Buy stays disabled while the player can't pay the equipment's price.
                    this.BuyButton.interactable = Player.Instance.Coins >= this._selectedEquipment.Price;
                }
            }
        }

        void Awake()
        {
            foreach (var button in EquipmentButtons)
            {
                button.onValueChanged.AddListener(this.OnEquipmentToggleValueChange);
            }
        }

        private void OnEquipmentToggleValueChange(bool value)
        {
            if (value == false)
            {
                // Turning a toggle off clears the selection, which hides the details panel.
                this.SelectedEquipment = null;
                return;
            }
            // The toggled button is found as the event system's currently selected object, so this
            // expects the change to come from a UI click.
            this.SelectedEquipment = EventSystem.current.currentSelectedGameObject.GetComponent<EquipmentButtonBehaviour>().Equipment;
        }

        void OnEnable()
        {
            if (this.CityUiManager.SelectedClient == null)
            {
                throw new Exception("No client to load");
            }
            // Each activation starts with no selection and the details hidden.
            this.SelectedEquipment = null;
        }

        public void FillEquipments(ClientQuestion clientQuestion)
        {
            Debug.Log("fill " + EquipmentButtons.Length + " equipments with equipment " + Database.Instance.Equipments[clientQuestion.EquipmentId]);
            var clientEquipments = Database.Instance.GetEquipments(Client.Get(clientQuestion.ClientId).Type);
            var rnd = new System.Random();
            // Ordering by a random number shuffles the keys, and Take keeps at most one key per
            // button.
            var keys =
                    clientEquipments.Keys.ToList()
                                    .OrderBy(x => rnd.Next())
                                    .Take(this.EquipmentButtons.Length)
                                    .ToArray();
            // If the shuffle left out the question's equipment, it overwrites a random position:
            // with 4 buttons and keys [2, 8, 5, 1] lacking id 6, index 3 might become 6.
            if (!keys.Contains(clientQuestion.EquipmentId))
            {
                rnd = new System.Random();
                var index = rnd.Next(0, EquipmentButtons.Length);
                keys[index] = clientQuestion.EquipmentId;
            }
            // Reads keys[i] for every button, so the client type needs at least as many equipments
            // as there are buttons.
            for (int i = 0; i < EquipmentButtons.Length; i++)
            {
                // Switching a toggle off here can clear the current selection through the
                // value-change listener.
                EquipmentButtons[i].isOn = false;
                EquipmentButtons[i].Equipment = Database.Instance.Equipments[keys[i]];
            }
        }

        public void BuySelectedEquipment()
        {
            Debug.Log("Buy " + this.SelectedEquipment);
            
            // SetEquipment runs before switching back to the client page, whose Normal state
            // animates the client's satisfaction and the player's coins.
            this.CityUiManager.ClientDetailsBehaviour.SetEquipment(SelectedEquipment);
            this.CityUiManager.ClientDetailsBehaviour.GoToClientPage();
            SoundManager.Instance.PlaySfx(this.CityUiManager.SelectedClient.Equipments.Contains(this.SelectedEquipment) ? "Valid" : "Wrong", 1, 1);
        }
    }
}
