/*
 * Checks PasswordCheck.IsValidPassword against passwords that each break one of its rules.
 */
using Assets.Scripts.Tools;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void PasswordRules()
        {
            // as registration asks: 6 characters, 3 unique, a lower case letter, an upper case letter and a digit
            Assert.True(PasswordCheck.IsValidPassword("Secret12", 6, 3, false, true, true, true));
            // Sec12 has five characters, one under the minimum of 6.
            Assert.False(PasswordCheck.IsValidPassword("Sec12", 6, 3, false, true, true, true));
            Assert.False(PasswordCheck.IsValidPassword("secret12", 6, 3, false, true, true, true));
            Assert.False(PasswordCheck.IsValidPassword("SECRET12", 6, 3, false, true, true, true));
            // Secrets has no digit.
            Assert.False(PasswordCheck.IsValidPassword("Secrets", 6, 3, false, true, true, true));

            // With no character class required, aabbaa still fails because it has only two unique
            // characters, under the minimum of 3.
            Assert.False(PasswordCheck.IsValidPassword("aabbaa", 6, 3, false, false, false, false));
            // With the fourth argument on, Secret12 fails while Secret12! passes, so that flag
            // asks for a character like the !.
            Assert.False(PasswordCheck.IsValidPassword("Secret12", 6, 3, true, true, true, true));
            Assert.True(PasswordCheck.IsValidPassword("Secret12!", 6, 3, true, true, true, true));
        }
    }
}
