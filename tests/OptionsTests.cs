/*
 * Checks the scoreboard, the options panel, the tutorial video, progress saving and a refused
 * invitation, all on the debug account. Most checks read the screen print; some read the game's
 * objects directly: ScoreLineBehaviour rows, SoundManager.Instance and the OptionsBehaviour
 * colors. Several tests quit and Start again in the same session to show what outlives a relaunch.
 * Others point GameManager.Host at a closed loopback port for one step so a request fails.
 */
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Model;
using Assets.Scripts.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OptionsTests
    {
        private const string DebugEmail = "debug@agence-paris.fr";

        private static void Login(GameSession game)
        {
            game.Login(DebugEmail, "Debug123");
        }

        // The score rows shown, as "board: position name score highlighted".
        private static string[] Rows()
        {
            // The board name comes from the row's grandparent, the viewport that holds it. The
            // star marks a name drawn in the highlight color, which the test expects only on the
            // logged-in player's rows.
            return Object.FindObjectsOfType<ScoreLineBehaviour>().Select(l => l.transform.parent.parent.name + ": "
                + l.PositionText.text + l.NameText.text + " " + l.ScoreText.text + (l.NameText.color == l.HighlightColor ? " *" : "")).ToArray();
        }

        [Fact]
        public void ScoreboardRanksPlayersAndAgencyHighlightingOwnRows()
        {
            using (var game = new GameSession())
            {
                // a player of another agency, sponsored by the debug player, builds a city
                game.Run("click LoginToRegister", "click RegisterSubmit", "click DisclamerAccept",
                    "type RegisterEmail jean.dupont@agence-lyon.fr", "type RegisterReferral DEBUG1",
                    "type RegisterPassword Secret12", "type RegisterRePassword Secret12", "click RegisterSubmit");
                game.OpenLink(game.Mails.Single());
                game.Run("type LoginPassword Secret12", "click LoginSubmit", "click AvatarWomen1", "type CityName Lyonnaise", "click AvatarSubmit", "click ScoreButton");
                // The new player starts at 200 capital and, having sponsored no one, shows no
                // sponsored section.
                Assert.Null(game.Line("ScoreSponsoredTitle"));
                Assert.Equal("200", game.Text("ScoreCapital"));
                // Relaunch so the debug player logs in on a fresh game.
                game.Player.Quit();
                game.Start();

                Login(game);
                game.Run("click ScoreButton");
                Assert.Equal("Debug", game.Text("ScoreUserName"));
                Assert.Equal("Agence Paris", game.Text("ScoreAgency"));
                Assert.Equal("Debugville", game.Text("ScoreCityName"));
                Assert.NotNull(game.Line("ScoreSponsoredTitle"));
                // Having sponsored the new player, the debug player shows a sponsored value of
                // 100.
                Assert.Equal("100", game.Text("ScoreSponsored"));
                Assert.Equal("300", game.Text("ScoreCapital"));
                Assert.Equal("1,141 pts", game.Text("ScoreTotal"));
                Assert.Equal("741", game.Text("ScoreProgressValue"));
                // The expected order is FindObjectsOfType's order. The user board lists both
                // players with only the debug row starred, while the agency board holds only Debug
                // because the new player belongs to another agency.
                Assert.Equal(new[] { "UserScoreboardViewport: 1 - Debug 1,141 *", "AgencyScoreboardViewport: 1 - Debug 1,141 *",
                    "UserScoreboardViewport: 2 - Jean Dupont 200" }, Rows());
                game.Run("click CloseScoreButton", "click ScoreButton");
                // Closing and reopening the board adds no rows; there are still three.
                Assert.Equal(3, Rows().Length);
            }
        }

        [Fact]
        public void OptionsKeepSoundAndSendInviteAndOffers()
        {
            using (var game = new GameSession())
            {
                Login(game);
                game.Run("click OptionsButton", "click MusicToggle");
                // Turning music off leaves sound effects on, which is the SfxOnly state.
                Assert.Equal(SoundManagerState.SfxOnly, SoundManager.Instance.State);

                game.Run("click ReferralButton", "type ReferralEmail ami@exemple.fr", "click SendInvitationButton");
                Assert.Equal("Invitation envoyée à ami@exemple.fr", game.Text("OptionsResponse"));
                // The invitation mail carries the debug player's referral code.
                Assert.Contains("DEBUG1", game.Mails.Single(m => m.Contains("ami@exemple.fr")));
                game.Run("click SendOffersButton");
                Assert.Equal("Ta demande d'offres est envoyée", game.Text("OptionsResponse"));
                // After the request the offers button prints without the off flag.
                Assert.Equal("SendOffersButton [button]", game.Line("SendOffersButton"));
                Assert.Contains(DebugEmail, game.Mails.Last());
                // Two mails in all: the invitation and the offer request that names the debug
                // account.
                Assert.Equal(2, game.Mails.Count);

                game.Player.Quit();
                game.Start();
                Login(game);
                game.Run("click OptionsButton");
                // After the relaunch the toggles keep the saved choice, music off and effects on.
                // Turning effects off too gives Mute.
                Assert.EndsWith("[toggle off]", game.Line("MusicToggle"));
                Assert.EndsWith("[toggle on]", game.Line("SfxToggle"));
                game.Run("click SfxToggle");
                Assert.Equal(SoundManagerState.Mute, SoundManager.Instance.State);
            }
        }

        [Fact]
        public void TutorialPlaysWithoutMusicAndSkipsAfterFiveSeconds()
        {
            using (var game = new GameSession())
            {
                Login(game);
                // While the tutorial plays, music is off and effects stay on. The skip button
                // appears only after five seconds, so it is missing at 3 seconds and clickable at
                // 4.
                game.Run("click TutorialButton", "wait 3");
                Assert.False(SoundManager.Instance.MusicEnabled);
                Assert.True(SoundManager.Instance.SfxEnabled);
                Assert.Null(game.Line("SkipVideoButton"));
                game.Run("wait 1", "click SkipVideoButton");
                // Skipping brings back the tutorial button and the full sound state.
                Assert.Equal("TutorialButton [button]", game.Line("TutorialButton"));
                Assert.Equal(SoundManagerState.All, SoundManager.Instance.State);

                // played to its end
                game.Run("click TutorialButton", "wait 6");
                // At 6 seconds the video is still playing. By 11 it has ended on its own, which
                // hides the skip button and restores sound just as skipping does.
                Assert.NotNull(game.Line("SkipVideoButton"));
                game.Run("wait 5");
                Assert.Null(game.Line("SkipVideoButton"));
                Assert.Equal("TutorialButton [button]", game.Line("TutorialButton"));
                Assert.Equal(SoundManagerState.All, SoundManager.Instance.State);
            }
        }

        [Fact]
        public void ProgressSavedLeavingCityAndQuittingShowsAtNextLogin()
        {
            using (var game = new GameSession())
            {
                Login(game);
                game.Run("click Building1", "click DetailsButton", "click AskQuestion2", "click CloseReplyButton", "click QuitDetailsButton", "click ExitButton");
                game.Run("click MiniGamesButton", "click MiniGame1Button");
                game.Start(); // the game dies in the mini-game: no save at quitting
                Login(game);
                // Asking question 2 and then leaving the city saved progress: coins are 245, and
                // equipment 2 is now proposed.
                Assert.Equal("245", game.Text("HudCoinsText"));
                game.Run("click Building1", "click DetailsButton");
                Assert.Equal("ProposeEquipment2 [button]", game.Line("ProposeEquipment2"));

                // This time Quit saves, so the next login shows the 5 coins that question 3 cost,
                // 240 in all, and equipment 3 proposed.
                game.Run("click AskQuestion3");
                game.Player.Quit();
                game.Start();
                Login(game);
                Assert.Equal("240", game.Text("HudCoinsText"));
                game.Run("click Building1", "click DetailsButton");
                Assert.Equal("ProposeEquipment3 [button]", game.Line("ProposeEquipment3"));
            }
        }

        [Fact]
        public void TutorialErrorRestoresSoundThePlayerHad()
        {
            using (var game = new GameSession())
            {
                Login(game);
                // Music is turned off before the tutorial, so the state to restore is SfxOnly, not
                // All.
                game.Run("click OptionsButton", "click MusicToggle", "click CloseOptionsButton");
                var host = GameManager.Host;
                // With no server on loopback port 1, the tutorial's request fails. Host is then
                // restored.
                GameManager.Host = "http://127.0.0.1:1";
                game.Run("click TutorialButton");
                GameManager.Host = host;
                Assert.Equal("TutorialButton [button]", game.Line("TutorialButton"));
                // The failure puts back the player's own sound state rather than turning
                // everything on.
                Assert.Equal(SoundManagerState.SfxOnly, SoundManager.Instance.State);
            }
        }

        [Fact]
        public void RefusedInviteShowsErrorThenPanelAcceptsAnother()
        {
            using (var game = new GameSession())
            {
                Login(game);
                game.Run("click OptionsButton");
                // The panel is kept so the response text's color can be compared with its
                // ErrorColor and SuccessColor.
                var options = Object.FindObjectOfType<OptionsBehaviour>();
                game.Run("click ReferralButton", "type ReferralEmail ami@", "click SendInvitationButton");
                // An address with nothing after the @ is refused, and no mail goes out.
                Assert.Equal("Adresse mail invalide", game.Text("OptionsResponse"));
                Assert.Equal(options.ErrorColor, options.ResponseText.color);
                Assert.Empty(game.Mails);

                game.Run("click ReferralButton");
                // Reopening the referral panel clears what the refused attempt left in the field.
                Assert.Equal("ReferralEmail [field] \"\"", game.Line("ReferralEmail"));
                game.Run("type ReferralEmail ami@exemple.fr", "click SendInvitationButton");
                Assert.Equal(options.SuccessColor, options.ResponseText.color);
                Assert.Single(game.Mails);
            }
        }
    }
}
