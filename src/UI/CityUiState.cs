/*
 * Seven city interface states; an unset field defaults to ClientPreview, value 0.
 */
namespace Assets.Scripts.UI {
	public enum CityUiState {
		ClientPreview,
		ClientDetail,
		MiniGameLauncher,
		Navigation,
		Options,
		Tutorial,
		Score
	}
}
