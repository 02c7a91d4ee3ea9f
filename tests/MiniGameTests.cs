/*
 * Plays the first mini-game from the menu: it clicks the target a set number of times, waits out
 * the round, then checks the score, the chest grade, the coins added to the HUD and the best score
 * with its holder.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class MiniGameTests
    {
        /// <summary>
        /// Waiting 20 runs the clock past the end of the round, so the end screen is showing when
        /// Run returns.
        /// </summary>
        private static void PlayRound(GameSession game, int hits)
        {
            game.Run("click MiniGamesButton", "click MiniGame1Button");
            game.Run(Enumerable.Repeat("click MiniGameTarget", hits).Concat(new[] { "wait 20" }).ToArray());
        }

        [Fact]
        public void PlayPaysGradeCoinsAndRecordsBestScore()
        {
            using (var game = new GameSession())
            {
                game.Login("debug@agence-paris.fr", "Debug123");
                var coins = int.Parse(game.Text("HudCoinsText"));
                PlayRound(game, 4);
                // Each hit is worth 10 points. Four hits score 40 and pay 40 coins, below the best
                // score of 80 already stored.
                Assert.Equal("SCORE 40", game.Text("EndScore"));
                Assert.Equal("Bien joué !", game.Text("EndChestText"));
                Assert.Equal("x40", game.Text("ChestQuantity"));
                Assert.Equal("HIGH SCORE 80", game.Text("EndBestScore"));
                // Continue stays hidden until the chest is opened.
                Assert.Null(game.Line("EndContinue"));

                game.Run("click Chest", "click EndContinue");
                Assert.Equal(coins + 40, int.Parse(game.Text("HudCoinsText")));

                PlayRound(game, 9);
                // Nine hits, or 90 points, earn the top grade and pay 60 more, which puts the
                // coins 100 above the start.
                Assert.Equal("Tu déchires !", game.Text("EndChestText"));
                game.Run("click Chest", "click EndContinue");
                Assert.Equal(coins + 100, int.Parse(game.Text("HudCoinsText")));

                PlayRound(game, 0);
                // A round with no hits is lost. The 90 from the round before is now the best
                // score, shown with the player's name and agency.
                Assert.Equal("Perdu", game.Text("EndChestText"));
                Assert.Equal("HIGH SCORE 90", game.Text("EndBestScore"));
                Assert.Equal("Debug - Agence Paris", game.Text("EndBestScoreName"));
            }
        }
    }
}
