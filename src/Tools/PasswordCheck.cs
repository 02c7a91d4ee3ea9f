/*
 * Returns false at the first rule the password breaks and true when it passes all of them. The
 * checks run in order: null or empty, shorter than requiredLength, fewer distinct characters than
 * requiredUniqueChars, then each required kind of character. Example: "aaaa" with
 * requiredUniqueChars 2 fails, since it has one distinct character.
 */
using System.Linq;

namespace Assets.Scripts.Tools {
	/// <summary>
	/// Checks a password against length, unique characters and required kinds of characters.
	/// </summary>
	public static class PasswordCheck {
		public static bool IsValidPassword(string password, int requiredLength, int requiredUniqueChars, bool requireNonAlphanumeric, bool requireLowercase, bool requireUppercase, bool requireDigit) {
			if (string.IsNullOrEmpty(password) || password.Length < requiredLength)
				return false;
			if (password.Distinct().Count() < requiredUniqueChars)
				return false;
			if (requireNonAlphanumeric && password.All(char.IsLetterOrDigit))
				return false;
			if (requireLowercase && !password.Any(char.IsLower))
				return false;
			if (requireUppercase && !password.Any(char.IsUpper))
				return false;
			if (requireDigit && !password.Any(char.IsDigit))
				return false;
			return true;
		}
	}
}
