/*
 * Holds one client's question about one equipment, copied from a ClientEquipmentItem, along with a
 * price. Its Asked flag raises AskedChangeEvent with the new value each time it actually changes.
 */
using UnityEngine;

namespace Assets.Scripts.Model
{
    public class ClientQuestion
    {
        public readonly int ClientId;
        public readonly int EquipmentId;
        public string Question;
        public string Reply;

        public int Price = 5;

        private bool _asked;

        public ClientQuestion(ClientEquipmentItem item)
        {
            ClientId = item.clientId;
            EquipmentId = item.equipmentId;
            Question = item.question;
            Reply = item.reply;
        }

        public delegate void AskedChangeAction(bool asked);
        public event AskedChangeAction AskedChangeEvent;

        public bool Asked
        {
            get { return _asked; }
            set
            {
                // Assigning the current value again is ignored, so listeners hear only real
                // changes, such as a single false-to-true switch.
                if (_asked == value)
                    return;

                _asked = value;
                Debug.Log("Question asked: " + this + " > " + value);

                if (AskedChangeEvent != null)
                    AskedChangeEvent(value);
            }
        }

        public override string ToString()
        {
            return base.ToString() + " (" + ClientId + " > " + EquipmentId + " : " + Question + ")";
        }
    }
}
