/*
 * Progress bar states; Normal is value 0, so new fields default to Normal.
 */
namespace Assets.Scripts.UI {
	public enum ProgressBarState {
		Normal,
		Show,
		Increase,
		Hide
	}
}
