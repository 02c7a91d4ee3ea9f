/*
 * Binds one question row to a ClientQuestion and an optional proposed Equipment. Setting
 * ClientQuestion fills the texts and subscribes to its AskedChangeEvent, so the row's Asked flag
 * and its "QuestionAsked" animator bool follow the model. Setting Equipment shows its short name
 * and sets "EquipmentSet" and "EquipmentOk" by comparing its Id with the question's EquipmentId.
 * Button clicks only re-raise QuestionClickEvent or EquipmentClickEvent with this row, and
 * subscribers decide what happens.
 */
using Assets.Scripts.Model;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class QuestionBehaviour : MonoBehaviour
    {
        public delegate void QuestionAction(QuestionBehaviour questionBehaviour);

        public string DefaultText = "Proposer une solution";

        public Text QuestionText;

        public Text EquipmentText;

        public Text PriceText;

        public Button QuestionButton;

        public Button EquipmentButton;

        private bool _asked;

        private ClientQuestion _clientQuestion;

        private Animator _animator;

        private Equipment _equipment;

        public bool Asked
        {
            get
            {
                return this._asked;
            }
            set
            {
                this._asked = value;
                // The equipment button is usable only after the question is asked and while no
                // equipment, or the wrong one, is chosen. For example, with EquipmentId 3,
                // equipment Id 5 leaves it usable and Id 3 locks it. ClientQuestion is read only
                // when Equipment is set.
                this.EquipmentButton.interactable = (_asked && (Equipment == null || ClientQuestion.EquipmentId != Equipment.Id));
                this.Animator.SetBool("QuestionAsked", value);
            }
        }

        public ClientQuestion ClientQuestion
        {
            get
            {
                return this._clientQuestion;
            }
            set
            {
                // Detaches from the previous question so the row follows just one. The value must
                // not be null, because its Question is read right away.
                if (this._clientQuestion != null)
                {
                    this._clientQuestion.AskedChangeEvent -= OnAskedChangeEvent;
                }
                this._clientQuestion = value;
                this.QuestionText.text = this._clientQuestion.Question;
                this.Asked = this._clientQuestion.Asked;
                this.PriceText.text = string.Empty + this._clientQuestion.Price;
                this._clientQuestion.AskedChangeEvent += OnAskedChangeEvent;
            }
        }

        private Animator Animator
        {
            get
            {
                return this._animator ?? (this._animator = this.GetComponent<Animator>());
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
                // Reassigning the same equipment does nothing, so the OK flag and button are not
                // recomputed even if ClientQuestion has changed since.
                if (object.Equals(value, this._equipment))
                {
                    return;
                }
                this._equipment = value;
                if (this._equipment == null)
                {
                    this.EquipmentText.text = this.DefaultText;
                    this.Animator.SetBool("EquipmentSet", false);
                    this.Animator.SetBool("EquipmentOk", false);
                    // With nothing chosen, the button simply follows Asked.
                    this.EquipmentButton.interactable = this.Asked;
                }
                else
                {
                    this.EquipmentText.text = this._equipment.ShortName;
                    this.Animator.SetBool("EquipmentSet", true);
                    this.Animator.SetBool("EquipmentOk", ClientQuestion.EquipmentId == this._equipment.Id);
                    this.EquipmentButton.interactable = (this.Asked && ClientQuestion.EquipmentId != this._equipment.Id);
                }
            }
        }

        public event QuestionAction QuestionClickEvent;

        public event QuestionAction EquipmentClickEvent;

        private void Awake()
        {
            this.EquipmentButton.onClick.AddListener(this.OnEquipmentButtonClick);
            this.QuestionButton.onClick.AddListener(this.OnQuestionButtonClick);
        }

        private void OnDestroy()
        {
            try
            {
                // The NullReferenceException is swallowed for a row that never received a
                // ClientQuestion.
                this._clientQuestion.AskedChangeEvent -= OnAskedChangeEvent;
            }
            catch (NullReferenceException)
            {
            }
        }

        private void OnEquipmentButtonClick()
        {
            if (this.EquipmentClickEvent != null)
            {
                this.EquipmentClickEvent(this);
            }
        }

        private void OnQuestionButtonClick()
        {
            if (this.QuestionClickEvent != null)
            {
                this.QuestionClickEvent(this);
            }
        }

        private void OnAskedChangeEvent(bool asked)
        {
            this.Asked = asked;
        }

        public override string ToString()
        {
            return base.ToString() + " : " + this.ClientQuestion;
        }
    }
}
