/*
 * Coin counter states; Normal is value 0, so unset fields default to Normal.
 */
namespace Assets.Scripts.UI {
	public enum CoinCounterState {
		Normal,
		Increase,
		Decrease
	}
}
