/*
 * Ranks password strength from Blank (value 0) up to VeryStrong (value 5).
 */
namespace Assets.Scripts.Tools {
	public enum PasswordStrength {
		Blank,
		VeryWeak,
		Weak,
		Medium,
		Strong,
		VeryStrong
	}
}
