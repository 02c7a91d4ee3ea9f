/*
 * Shows a value on two stacked sliders. BackSlider jumps straight to a new target, and FrontSlider
 * catches up over IncreaseDuration seconds. When an Animator is present, AnimateValueChange moves
 * to Show, OnShowAnimationEnd moves to Increase, Update moves to Hide once caught up, and
 * OnHideAnimationEnd returns to Normal and raises AnimationEndEvent. Without an Animator it goes
 * directly to Increase and then back to Normal. Every getter reads BackSlider, so it reports the
 * target rather than the displayed fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ProgressBarBehaviour : MonoBehaviour
    {
        public delegate void AnimationAction();

        public Slider FrontSlider;

        public Slider BackSlider;

        public Text NormalText;

        public Text ValueText;

        public float IncreaseDuration = 2f;

        private float _time;

        private float _startValue;

        private Animator _animator;

        private ProgressBarState _state;

        private Animator Animator
        {
            get
            {
                // Looked up once on first use and cached.
                return this._animator ?? (this._animator = this.GetComponent<Animator>());
            }
        }

        public ProgressBarState State
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
                // The Animator's integer is updated only while the object is active. The state
                // field itself is always updated.
                if(this.gameObject.activeInHierarchy && this.Animator != null)
                    Animator.SetInteger("state", (int)value);
                Debug.Log("ProgressBar state : " + this._state);
                if (value == ProgressBarState.Increase)
                {
                    // Plays every time Increase is assigned, including from OnShowAnimationEnd.
                    SoundManager.Instance.PlaySfx("increase", 0.3f, 1f);
                }
            }
        }

        public float MinValue
        {
            get
            {
                return this.BackSlider.minValue;
            }
            set
            {
                // Both sliders always share one range.
                this.BackSlider.minValue = value;
                this.FrontSlider.minValue = value;
            }
        }

        public float MaxValue
        {
            get
            {
                return this.BackSlider.maxValue;
            }
            set
            {
                this.BackSlider.maxValue = value;
                this.FrontSlider.maxValue = value;
            }
        }

        public float Value
        {
            get
            {
                return this.BackSlider.value;
            }
            // An instant set with no animation. It also forces Normal, which stops any Increase in
            // progress.
            set
            {
                this.BackSlider.value = value;
                this.FrontSlider.value = value;
                if (this.ValueText != null)
                {
                    // Rounded to the nearest whole number, for example 41.6 is shown as "42".
                    this.ValueText.text = string.Empty + Mathf.RoundToInt(value);
                }
                this.State = ProgressBarState.Normal;
            }
        }

        public event AnimationAction AnimationStartEvent;

        public event AnimationAction AnimationEndEvent;

        private void Awake()
        {
            this.State = ProgressBarState.Normal;
        }

        private void Update()
        {
            if (this.State == ProgressBarState.Increase)
            {
                // This also ends a decrease at once: if the new target is below the old value,
                // FrontSlider is already at or above it and snaps down.
                if (this.FrontSlider.value >= this.BackSlider.value)
                {
                    this.FrontSlider.value = this.BackSlider.value;
                    this.State = (Animator ? ProgressBarState.Hide : ProgressBarState.Normal);
                }
                else
                {
                    // _time goes from 0 toward 1. With IncreaseDuration 2 at 60 fps it grows by
                    // about 0.0083 per frame. Lerp clamps at 1, so after about 2 seconds
                    // FrontSlider equals the target and the next frame ends the rise.
                    this._time += Time.deltaTime / this.IncreaseDuration;
                    this.FrontSlider.value = Mathf.Lerp(this._startValue, this.BackSlider.value, this._time);
                    if (this.ValueText != null)
                    {
                        this.ValueText.text = string.Empty + Mathf.RoundToInt(this.FrontSlider.value);
                    }
                }
            }
        }

        private void OnShowAnimationEnd()
        {
            this.State = ProgressBarState.Increase;
        }

        private void OnHideAnimationEnd()
        {
            this.State = ProgressBarState.Normal;
            if (this.AnimationEndEvent != null)
            {
                this.AnimationEndEvent();
            }
        }

        /// <summary>
        /// Returns false and sets the value instantly when it is already approximately equal, for
        /// example 50 to 50. The start point is read from BackSlider, which holds the previous
        /// target, so a rise interrupted midway restarts from that target.
        /// </summary>
        public bool AnimateValueChange(float value)
        {
            if (Mathf.Approximately(this.Value, value))
            {
                this.Value = value;
                return false;
            }
            this._time = 0f;
            this._startValue = this.BackSlider.value;
            this.BackSlider.value = value;
            this.State = (Animator ? ProgressBarState.Show : ProgressBarState.Increase);
            if (this.AnimationStartEvent != null)
            {
                // AnimationStartEvent fires each time an animation starts, but AnimationEndEvent
                // is raised only by OnHideAnimationEnd.
                this.AnimationStartEvent();
            }
            return true;
        }
    }
}
