using Assets.Scripts.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// EquipmentButtons are toggle buttons that exports an equipment
    /// Its text will be changed to the equipment's ShortName field
    /// </summary>
    public class EquipmentButtonBehaviour : Toggle
    {
        /// <summary>
        /// Null is never stored: setting null shows "-" and disables the toggle but keeps the
        /// previous equipment.
        /// </summary>
        private Equipment _equipment;

        public Equipment Equipment
        {
            get { return this._equipment; }
            set
            {
                // A null button stays non-interactable until something sets interactable again;
                // setting an equipment does not.
                if (value == null)
                {
                    gameObject.GetComponentInChildren<Text>(true).text = "-";
                    interactable = false;
                }
                else
                {
                    this._equipment = value;
                    gameObject.GetComponentInChildren<Text>(true).text = this._equipment.ShortName;
                }
            }
        }
    }
}
