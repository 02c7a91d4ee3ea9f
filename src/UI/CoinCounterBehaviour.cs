/*
 * Displays the player's coin count and animates it from the shown value to a target.
 * AnimateValueChange records the start and the target, shows the difference in the bonus text,
 * plays a sound and switches State to Increase or Decrease. Update then interpolates Value each
 * frame until the target is reached and State returns to Normal. Each State assignment plays the
 * matching animator clip when an Animator is present.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class CoinCounterBehaviour : MonoBehaviour
    {
        public Text NormalText;
        public Text BonusText;
        /// <summary>
        /// Seconds a full change takes; each frame the interpolation factor grows by deltaTime
        /// divided by this value.
        /// </summary>
        public float ValueChangeDuration = 10;

        /// <summary>
        /// Interpolation factor, running from 0 at the start value to 1 at the target.
        /// </summary>
        private float _time;
        private float _startValue;
        private float _targetValue;
        private CoinCounterState _state;
        private float _value;
        private float _bonusValue;
        private Animator _animator;

        public CoinCounterState State
        {
            get { return this._state; }
            set
            {
                this._state = value;
                if (this.Animator)
                {
                    switch (value)
                    {
                        case CoinCounterState.Increase:
                            this.Animator.Play("CoinSlotIncrease");
                            break;
                        case CoinCounterState.Decrease:
                            this.Animator.Play("CoinSlotDecrease");
                            break;
                        case CoinCounterState.Normal:
                            this.Animator.Play("CoinSlot");
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException("value", value, null);
                    }
                }
            }
        }

        public float Value
        {
            get { return this._value; }
            set
            {
                // Shown rounded to the nearest integer, while the float keeps fractions during the
                // animation.
                this.NormalText.text = string.Empty + Mathf.RoundToInt(value);
                this._value = value;
            }
        }

        public float BonusValue
        {
            get { return this._bonusValue; }
            set
            {
                // Non-negative bonuses get a plus sign, and negative ones keep their own minus
                // sign: 50 shows +50, -20 shows -20.
                this.BonusText.text = (value < 0 ? string.Empty : "+") + Mathf.RoundToInt(value);
                this._bonusValue = value;
            }
        }

        private Animator Animator
        {
            get { return this._animator ?? (this._animator = this.GetComponent<Animator>()); }
        }

        private void Awake()
        {
            this.State = CoinCounterState.Normal;
        }

        private void Update()
        {
            if (this.State == CoinCounterState.Increase)
            {
                // Checked before stepping, so the frame after the factor reaches 1 snaps exactly
                // to the target and returns to Normal.
                if (this.Value >= this._targetValue)
                {
                    this.Value = this._targetValue;
                    this.State = CoinCounterState.Normal;
                    return;
                }
                // Example: from 100 to 150 with a duration of 10, the factor is 0.5 after 5
                // seconds and Value is 125.
                this._time += Time.deltaTime / this.ValueChangeDuration;
                this.Value = Mathf.Lerp(this._startValue, this._targetValue, this._time);
            }
            else if (this.State == CoinCounterState.Decrease)
            {
                if (this.Value <= this._targetValue)
                {
                    this.Value = this._targetValue;
                    this.State = CoinCounterState.Normal;
                    return;
                }
                this._time += Time.deltaTime / this.ValueChangeDuration;
                this.Value = Mathf.Lerp(this._startValue, this._targetValue, this._time);
            }
        }

        public void AnimateValueChange(int value)
        {
            // A target nearly equal to the shown value skips the sound and animation and only
            // snaps the value.
            if (Mathf.Approximately(this.Value, value))
            {
                this.Value = value;
                this.State = CoinCounterState.Normal;
                return;
            }
            // A call in the middle of an animation restarts from the value currently shown.
            _time = 0f;
            _startValue = this.Value;
            _targetValue = value;
            this.BonusValue = _targetValue - _startValue;
            SoundManager.Instance.PlaySfx("coin", 1, 1);
            this.State = this.BonusValue < 0 ? CoinCounterState.Decrease : CoinCounterState.Increase;
        }

        public void PlayLackingCoins()
        {
            if (this.Animator)
                this.Animator.Play("CoinSlotLack");
        }
    }
}
