/*
 * Setting Equipment writes the name, or DefaultText, into the child Text and pushes the resulting
 * state into the Animator's "state" integer. A non-null equipment counts as Good only when the
 * SelectedClient of the scene's CityUiManager contains it in Equipments; otherwise it counts as
 * Bad.
 */
using Assets.Scripts.Model;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// One slot for a proposed equipment; its state tells empty, bad or good.
    /// </summary>
    public class SelectedEquipmentBehaviour : MonoBehaviour
    {
        public string DefaultText = "Proposer un équipement";

        public int Index;

        private SelectedEquipmentState _state;

        private Equipment _equipment;

        public SelectedEquipmentState State
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
                // Needs an Animator on the same object. The enum is passed as its integer value.
                this.GetComponent<Animator>().SetInteger("state", (int)this._state);
            }
        }

        public Equipment Equipment
        {
            get
            {
                return this._equipment;
            }
            set
            {
                this._equipment = value;
                if (value != null)
                {
                    this.GetComponentInChildren<Text>().text = value.Name;
                    // Each assignment searches the scene, so a CityUiManager with a SelectedClient
                    // must exist at that moment.
                    this.State = (FindObjectOfType<CityUiManager>().SelectedClient.Equipments.Contains(value) ? SelectedEquipmentState.Good : SelectedEquipmentState.Bad);
                }
                else
                {
                    this.GetComponentInChildren<Text>().text = this.DefaultText;
                    this.State = SelectedEquipmentState.Empty;
                }
            }
        }

        public void OnClick()
        {
        }
    }
}
