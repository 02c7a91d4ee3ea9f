/*
 * Two question states; default value 0 is Normal, not Asked.
 */
namespace Assets.Scripts.UI {
	public enum QuestionState {
		Normal,
		Asked
	}
}
