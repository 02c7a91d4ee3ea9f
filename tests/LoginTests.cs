/*
 * Drives the login, registration, recovery, avatar and debug screens with GameSession commands,
 * then checks what the screen prints, the field texts, the mails the server sent and the analytics
 * output. Each test builds its own session, which gives a new server and an emptied prefs file,
 * and disposes it through using. Player.Quit followed by Start plays a relaunch that keeps both
 * the prefs file and the server's data. Register only fills and submits the form, so callers first
 * open the registration panel and accept the disclaimer.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        /// <summary>
        /// An account the server knows from the start: logging in with Debug123 reaches the city
        /// Debugville, and registering this address again is refused.
        /// </summary>
        private const string DebugEmail = "debug@agence-paris.fr";

        [Fact]
        public void StartShowsLoginWithLastEmail()
        {
            using (var game = new GameSession())
            {
                // A new prefs file holds no remembered email, so the login panel shows with an
                // empty email field.
                Assert.NotNull(game.Line("LoginSubmit"));
                Assert.Equal("", game.Text("LoginEmail"));
                game.Login(DebugEmail, "Debug123");
                Assert.Equal("Debugville", game.Text("HudCityName"));
                // The relaunch keeps the same prefs file path, so the email from the last login is
                // filled in again.
                game.Player.Quit();
                game.Start();
                Assert.Equal(DebugEmail, game.Text("LoginEmail"));
            }
        }

        /// <summary>
        /// An empty referral is accepted. Callers pass it explicitly only to test a sponsor or an
        /// unknown code.
        /// </summary>
        private static void Register(GameSession game, string email, string password, string rePassword, string referral = "")
        {
            game.Run("type RegisterEmail " + email, "type RegisterReferral " + referral,
                "type RegisterPassword " + password, "type RegisterRePassword " + rePassword, "click RegisterSubmit");
        }

        [Fact]
        public void RegisterChecksFieldsDisclaimerAndServer()
        {
            using (var game = new GameSession())
            {
                // The first submit only brings up the disclaimer. Declining it returns to the
                // login, so the second pass accepts it before any field check runs.
                game.Run("click LoginToRegister", "click RegisterSubmit");
                Assert.NotNull(game.Line("DisclamerAccept"));
                game.Run("click DisclamerDecline");
                Assert.NotNull(game.Line("LoginSubmit"));

                game.Run("click LoginToRegister", "click RegisterSubmit", "click DisclamerAccept");
                // Each attempt after this one breaks a different rule: password strength,
                // mismatched passwords, an address that already has an account, an address outside
                // the agency domains, and an unknown referral code. None of these sends a mail.
                Assert.Equal("Tu dois renseigner ton adresse mail et mot de passe", game.Text("Message"));
                // The password secret has no upper case letter and no digit, so it fails the
                // strength rule that RuleTests checks.
                Register(game, "jean.dupont@agence-lyon.fr", "secret", "secret");
                Assert.StartsWith("Ton mot de passe doit contenir", game.Text("Message"));
                Register(game, "jean.dupont@agence-lyon.fr", "Secret12", "Secret13");
                Assert.Equal("Raté ! Les mots de passe ne sont pas les mêmes", game.Text("Message"));
                Register(game, DebugEmail, "Secret12", "Secret12");
                Assert.Equal("Cette adresse mail a déjà un compte", game.Text("Message"));
                Register(game, "jean.dupont@gmail.com", "Secret12", "Secret12");
                Assert.Equal("Utilise l'adresse mail de ton agence", game.Text("Message"));
                Register(game, "jean.dupont@agence-lyon.fr", "Secret12", "Secret12", "NOPE");
                Assert.Equal("Code de parrainage inconnu", game.Text("Message"));
                Assert.Empty(game.Mails);

                // the signup's analytics event names the sponsor the server answers
                var log = new StringWriter();
                // The analytics line is read from standard error. Console.Error is swapped for a
                // StringWriter around this one registration and put back in finally, even if
                // Register throws.
                var error = Console.Error;
                Console.SetError(log);
                try { Register(game, "jean.dupont@agence-lyon.fr", "Secret12", "Secret12", "DEBUG1"); }
                finally { Console.SetError(error); }
                // DEBUG1 is the debug player's referral code, so the sponsor named is Debug.
                // Success returns to the login with the new email filled in, and exactly one
                // confirmation mail is sent.
                Assert.Contains("referral_name=Debug", log.ToString());
                Assert.Equal("jean.dupont@agence-lyon.fr", game.Text("LoginEmail"));
                Assert.Contains("jean.dupont@agence-lyon.fr", game.Mails.Single());
            }
        }

        [Fact]
        public void LoginRefusesThenEntersOnceConfirmed()
        {
            using (var game = new GameSession())
            {
                game.Run("click LoginSubmit");
                Assert.Equal("Tu dois renseigner ton adresse mail et mot de passe", game.Text("Message"));
                // An unknown address and a wrong password each get their own message.
                game.Login("nobody@agence-paris.fr", "Secret12");
                Assert.Equal("Adresse mail inconnue", game.Text("Message"));
                game.Login(DebugEmail, "Wrong123");
                Assert.Equal("Mot de passe incorrect", game.Text("Message"));

                game.Run("click LoginToRegister", "click RegisterSubmit", "click DisclamerAccept");
                Register(game, "jean.dupont@agence-lyon.fr", "Secret12", "Secret12");
                // An unconfirmed account can't enter. The login offers LoginAskMail instead.
                game.Run("click LoginSubmit");
                Assert.NotNull(game.Line("LoginAskMail"));

                // the resend panel sends the confirmation mail again
                game.Run("click LoginAskMail", "click ResendSubmit");
                // The count is one mail from registration plus the resent one. Opening the later
                // link confirms the account on the server.
                Assert.Equal(2, game.Mails.Count);
                game.OpenLink(game.Mails.Last());

                // Tab moves from the email to the password field, Return submits
                game.Run("click LoginEmail", "key Tab");
                // Focus is checked on the event system's selected object, not on the screen print.
                Assert.Equal("LoginPassword", EventSystem.current.currentSelectedGameObject.name);
                game.Run("type LoginPassword Secret12", "key Return");
                // The first login of a confirmed account lands on the avatar screen.
                Assert.NotNull(game.Line("AvatarSubmit"));
            }
        }

        [Fact]
        public void RecoverSendsMail()
        {
            using (var game = new GameSession())
            {
                // Recovery mails the given address once and returns to the login panel.
                game.Run("click LoginToRecover", "type RecoverEmail " + DebugEmail, "click RecoverSubmit");
                Assert.Contains(DebugEmail, game.Mails.Single());
                Assert.NotNull(game.Line("LoginSubmit"));
            }
        }

        [Fact]
        public void FirstLoginPicksAvatarAndNamesCity()
        {
            using (var game = new GameSession())
            {
                game.Run("click LoginToRegister", "click RegisterSubmit", "click DisclamerAccept");
                Register(game, "jean.dupont@agence-lyon.fr", "Secret12", "Secret12");
                game.OpenLink(game.Mails.Single());
                game.Run("click LoginSubmit");
                // With no avatar and no city name, the submit button prints as off.
                Assert.EndsWith("[button, off]", game.Line("AvatarSubmit"));

                game.Run("click AvatarWomen1", "type CityName Ly");
                // Even with an avatar picked, a two-letter city name leaves the button off.
                Assert.EndsWith("[button, off]", game.Line("AvatarSubmit"));

                // a city the server can't be reached for sends the player back to the login, told so
                var host = GameManager.Host;
                // Nothing listens on loopback port 1, so creating the city fails. Host is restored
                // right after so the later steps reach the server.
                GameManager.Host = "http://127.0.0.1:1";
                game.Run("type CityName Lyonnaise", "click AvatarSubmit");
                GameManager.Host = host;
                Assert.Equal("Un problème est survenu durant la création de ta ville, essaie encore", game.Text("Message"));
                // Only the password is typed again before the avatar is picked a second time.
                game.Run("type LoginPassword Secret12", "click LoginSubmit", "click AvatarWomen1");

                game.Run("type CityName Lyonnaise", "click AvatarSubmit");
                // Once the city is created, the HUD shows the chosen city name and the account's
                // user name.
                Assert.Equal("Lyonnaise", game.Text("HudCityName"));
                Assert.Equal("Jean Dupont", game.Text("HudUserName"));
            }

            // a player with a city and no avatar goes to the avatar screen; who logs in after him sees his own city
            using (var game = new GameSession(editData: data => data
                .Replace("\"users\": [", "\"users\": [ { \"userId\": 2, \"userName\": \"Autre\", \"userEmail\": \"autre@agence-paris.fr\", \"userPass\": \"82fd6c1128ad545bd52ec4c26cb08351\", \"confirmed\": true, \"agencyId\": 1, \"referralCode\": \"AUTRE2\", \"tokenCode\": \"autre\" },")
                .Replace("\"cities\": [", "\"cities\": [ { \"cityId\": 2, \"cityName\": \"Autreville\", \"userId\": 2 },")
                .Replace("\"selectedEquipments\": [", "\"selectedEquipments\": [ { \"cityId\": 2, \"clientId\": 1, \"equipmentId\": 3 },")))
            {
                // The added user has a city but no avatar, so logging in opens the avatar screen.
                // Cancel leaves it so the debug account can log in next.
                game.Login("autre@agence-paris.fr", "Debug123");
                game.Run("click Cancel");
                game.Login(DebugEmail, "Debug123");
                game.Run("click Building1", "click DetailsButton");
                // The building details come from the debug player's own city, not from the city
                // loaded for the previous login.
                Assert.Equal("Habitation", game.Text("ProposeEquipment1Text"));
            }
        }

        [Fact]
        public void DebugPanelOnlyInDebugBuilds()
        {
            // Without a debug build the debug buttons aren't printed.
            using (var game = new GameSession())
                Assert.Null(game.Line("DebugSkipLogin"));

            using (var game = new GameSession(debugBuild: true))
            {
                // Each debug button gets its own session: DebugGotoChar jumps to the avatar
                // screen, and DebugSkipLogin enters the debug city without typing anything.
                game.Run("click DebugGotoChar");
                Assert.NotNull(game.Line("AvatarSubmit"));
            }

            using (var game = new GameSession(debugBuild: true))
            {
                game.Run("click DebugSkipLogin");
                Assert.Equal("Debugville", game.Text("HudCityName"));
            }
        }
    }
}
