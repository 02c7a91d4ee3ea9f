/*
 * Options panel states; Normal is value 0 and the default for unset fields.
 */
namespace Assets.Scripts.UI {
	public enum OptionsState {
		Normal,
		SendReferralInvite,
		SendOffers
	}
}
