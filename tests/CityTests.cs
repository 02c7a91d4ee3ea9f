/*
 * Drives the city game end to end through a GameSession. Each test builds a session, some with
 * their seed data edited by string replacement, logs in, runs scripted steps such as click, wait,
 * hold and drag, then checks UI texts, control lines, camera position and component states.
 * Helpers wrap the shared steps: Restart checks what survives quitting, Right and Wrong build name
 * checks from the database and client model, and Buy asks a question and buys a matching
 * equipment. The static StandInSettings.Handheld flag is the one engine setting a test changes,
 * and that test puts it back.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Model;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class CityTests
    {
        /// <summary>
        /// Logs in with the debug account; the HUD test shows this lands as user Debug in city
        /// Debugville.
        /// </summary>
        private static GameSession Login(GameSession game)
        {
            game.Login("debug@agence-paris.fr", "Debug123");
            return game;
        }

        /// <summary>
        /// Quits and starts the same session again, then logs in, so the asserts that follow see
        /// only what the game kept, such as the sound setting and collection dates.
        /// </summary>
        private static void Restart(GameSession game)
        {
            game.Player.Quit();
            game.Start();
            Login(game);
        }

        /// <summary>
        /// Compares within 0.05 units, since movement computed over frames may not land exactly on
        /// the expected point.
        /// </summary>
        private static void CameraAt(Vector3 expected)
        {
            var position = Camera.main.transform.position;
            Assert.True((position - expected).magnitude < 0.05f, "camera at " + position);
        }

        /// <summary>
        /// Reads the alpha of a cloud's material color. The camera test expects 0.2 while the
        /// camera is over that side and 1 once it leaves.
        /// </summary>
        private static float Alpha(string cloud)
        {
            return GameObject.Find(cloud).GetComponent<Renderer>().material.color.a;
        }

        /// <summary>
        /// Questions are counted from 1, so question 3 of client 1 reads Questions[2] and matches
        /// the short name of the equipment its EquipmentId points to.
        /// </summary>
        private static Func<string, bool> Right(int client, int question)
        {
            return name => name == Database.Instance.Equipments[Client.Get(client).Questions[question - 1].EquipmentId].ShortName;
        }

        /// <summary>
        /// True when the name matches none of the client's equipments' short names.
        /// </summary>
        private static Func<string, bool> Wrong(int client)
        {
            return name => Client.Get(client).Equipments.All(e => e.ShortName != name);
        }

        // asks the question, opens its equipment list (again while none fits: it is shuffled) and buys one that fits
        private static void Buy(GameSession game, int question, Func<string, bool> fits)
        {
            game.Run("click AskQuestion" + question, "click CloseReplyButton");
            for (var n = 0; n == 0;)
            {
                game.Run("click ProposeEquipment" + question);
                // n stays 0 while none of the four shown names fits, so the list is closed and
                // opened again. With a fit, n is that slot's 1-based index, and the loop ends
                // after clicking it.
                n = Enumerable.Range(1, 4).FirstOrDefault(i => fits(game.Text("Equipment" + i + "Text")));
                game.Run(n == 0 ? "click CloseEquipmentsButton" : "click Equipment" + n);
            }
            // The wait lets the purchase settle before callers read coins or satisfaction.
            game.Run("click BuyButton", "wait 3");
        }

        /// <summary>
        /// FindObjectOfType gives the first SelectedEquipmentBehaviour found, so the test relies on
        /// the details page holding just one.
        /// </summary>
        private static SelectedEquipmentState Slot()
        {
            return Object.FindObjectOfType<SelectedEquipmentBehaviour>().State;
        }

        [Fact]
        public void HudShowsPlayerAndCityAndKeepsSound()
        {
            using (var game = Login(new GameSession()))
            {
                Assert.Equal("AvatarMen01", GameObject.Find("HudAvatar").GetComponent<Image>().sprite.name);
                Assert.Equal("Debug", game.Text("HudUserName"));
                Assert.Equal("Debugville", game.Text("HudCityName"));
                // The seed data's 300 credits show as 250 after login. The too-few-coins test
                // relies on the same difference of 50: 58 credits give 8.
                Assert.Equal("250", game.Text("HudCoinsText"));
                Assert.Equal("741", game.Text("HudProgressValue"));
                Assert.Equal("Niveau 1", game.Text("CityLevel1"));

                // Turning sound off must survive Restart: the toggle comes back off and the
                // SoundManager stays muted.
                game.Run("click SoundToggle");
                Restart(game);
                Assert.Equal("SoundToggle [toggle off]", game.Line("SoundToggle"));
                Assert.Equal(SoundManagerState.Mute, SoundManager.Instance.State);
            }
        }

        [Fact]
        public void CameraMovesWithinBoundsThroughCloudsAndResets()
        {
            using (var game = new GameSession())
            {
                var cinematic = Object.FindObjectOfType<CinematicCamScript>().transform;
                // Before login, 70 seconds of frames carry the cinematic camera to (0, 20, -30),
                // checked within 0.1.
                game.Run("wait 70");
                Assert.True((cinematic.position - new Vector3(0, 20, -30)).magnitude < 0.1f, "cinematic at " + cinematic.position);

                Login(game);
                var start = new Vector3(0, 25, -20);
                CameraAt(start);
                // One second of holding moves the camera 20 units, from x 0 to 20, and fades the
                // east cloud to 0.2. Going back restores it to 1, and a further second west fades
                // the west cloud.
                game.Run("hold RightArrow 1");
                CameraAt(new Vector3(20, 25, -20));
                Assert.Equal(0.2f, Alpha("CloudEast"), 3);
                game.Run("hold LeftArrow 1");
                Assert.Equal(1f, Alpha("CloudEast"), 3);
                game.Run("hold LeftArrow 1");
                Assert.Equal(0.2f, Alpha("CloudWest"), 3);

                // Five seconds each way would cover 100 units, so these positions are the bounds:
                // x from -30 to 30, z from -30 to 0, height kept at 25.
                game.Run("hold RightArrow 5", "hold UpArrow 5");
                CameraAt(new Vector3(30, 25, 0));
                game.Run("hold LeftArrow 5", "hold DownArrow 5");
                CameraAt(new Vector3(-30, 25, -30));
                game.Run("click RecenterButton");
                CameraAt(start);

                // Dragging the pointer 240 px to the left moves the camera right of the recentered
                // start.
                game.Run("drag 640 100 400 100");
                Assert.True(Camera.main.transform.position.x > 0.1f);

                // on a handheld a 300 px swipe moves the camera about 4 units; the fling carries it on
                StandInSettings.Handheld = true;
                // The flag is static and read by every session, so finally puts it back even when
                // the steps throw.
                try { game.Run("click RecenterButton", "drag 600 100 900 100"); }
                finally { StandInSettings.Handheld = false; }
                Assert.True(Camera.main.transform.position.x < -10);
            }
        }

        [Fact]
        public void SelectingBuildingZoomsAndShowsClientCard()
        {
            using (var game = Login(new GameSession()))
            {
                var building = GameObject.Find("Building2").GetComponent<CityItemBehaviour>();
                game.Run("click Building2");
                // Selecting a building zooms to its position plus its CameraZoomInOffset, shows
                // its client's card and turns OptionsButton off.
                CameraAt(building.transform.position + building.CameraZoomInOffset);
                Assert.Equal("Paul Martin", game.Text("PreviewName"));
                Assert.Equal("OptionsButton [button, off]", game.Line("OptionsButton"));

                game.Run("click ExitButton");
                Assert.Null(game.Line("PreviewName"));
                Assert.Equal("OptionsButton [button]", game.Line("OptionsButton"));
                // Leaving the card keeps the view over the building, at the start view's offset
                // (0, 25, -20) from it.
                CameraAt(building.transform.position + new Vector3(0, 25, -20));
            }
        }

        [Fact]
        public void SatisfiedClientPaysOnceADay()
        {
            // client 1 has its three equipments
            using (var game = Login(new GameSession(editData: d => d.Replace("\"selectedEquipments\": [",
                "\"selectedEquipments\": [{ \"cityId\": 1, \"clientId\": 1, \"equipmentId\": 3 }, { \"cityId\": 1, \"clientId\": 1, \"equipmentId\": 6 },"))))
            {
                // Client 2 is not satisfied, so its card offers no collection.
                game.Run("click Building2");
                Assert.Null(game.Line("CollectButton"));
                game.Run("click ExitButton", "click Building1");
                // Client 1 pays 20 coins, which takes the HUD from 250 to 270 once collected.
                Assert.Equal("20", game.Text("CollectCount"));
                game.Run("click CollectButton", "wait 3");
                Assert.Equal("270", game.Text("HudCoinsText"));
                Assert.Null(game.Line("CollectButton"));

                Restart(game);
                game.Run("click Building1");
                // After Restart, the same day's collection is remembered: no button, and the coins
                // stay at 270.
                Assert.Null(game.Line("CollectButton"));
                Assert.Equal("270", game.Text("HudCoinsText"));

                // the next day
                PlayerPrefs.SetString("City1Client1LastCollectDate", DateTime.Now.AddDays(-1).ToString(CultureInfo.GetCultureInfo("en-US")));
                // The date written above, one day back and formatted in a fixed en-US culture,
                // makes client 1 due again; the card is reopened before checking.
                game.Run("click ExitButton", "click Building1");
                Assert.NotNull(game.Line("CollectButton"));
            }
        }

        [Fact]
        public void AskingQuestionPaysAndShowsReply()
        {
            using (var game = Login(new GameSession()))
            {
                game.Run("click Building1", "click DetailsButton");
                Assert.Equal("Comment sont remboursés vos soins ?", game.Text("Question2Text"));
                Assert.Equal("5", game.Text("Question2Price"));
                Assert.Equal("ProposeEquipment2 [button, off]", game.Line("ProposeEquipment2"));

                // Asking question 2 costs its shown price of 5, taking the details coins from 250
                // to 245. ProposeEquipment2 stays off until the question has been asked.
                game.Run("click AskQuestion2", "wait 3");
                Assert.Equal("245", game.Text("DetailsCoinsText"));
                Assert.Equal(game.Text("Question2Text"), game.Text("ReplyQuestion"));
                Assert.Equal("Mal, je n'ai que la sécurité sociale.", game.Text("ReplyText"));
                game.Run("click CloseReplyButton");
                Assert.Null(game.Line("ReplyText"));
                Assert.Equal("ProposeEquipment2 [button]", game.Line("ProposeEquipment2"));

                game.Run("click DescriptionButton");
                Assert.Equal(ClientDetailsState.Description, Object.FindObjectOfType<ClientDetailsBehaviour>().State);
                // Going back to the client page and leaving details returns to Building1's
                // preview, and the HUD agrees on 245.
                game.Run("click ClientPageButton", "click QuitDetailsButton", "wait 3");
                Assert.Equal("Marie Dupont", game.Text("PreviewName"));
                Assert.Equal("245", game.Text("HudCoinsText"));
            }
        }

        [Fact]
        public void BuyingRightEquipmentsSatisfiesClientAndGrowsCity()
        {
            using (var game = Login(new GameSession()))
            {
                game.Run("click Building1", "click DetailsButton");
                Assert.Equal("Assurance habitation", game.Text("EquipmentSlotText"));
                // Client 1's slot already holds its right equipment, so the state is Good before
                // anything is bought.
                Assert.Equal(SelectedEquipmentState.Good, Slot());

                game.Run("click AskQuestion2", "click CloseReplyButton", "click ProposeEquipment2");
                var shown = Enumerable.Range(1, 4).Select(i => game.Text("Equipment" + i + "Text")).ToList();
                Assert.Contains("Santé", shown);
                // Each shown name must be a short name among the Particulier equipments. The order
                // is not fixed, so the right one is clicked by its index.
                Assert.All(shown, name => Assert.Contains(Database.Instance.GetEquipments("Particulier").Values, e => e.ShortName == name));
                game.Run("click Equipment" + (shown.IndexOf("Santé") + 1));
                Assert.Equal("Complémentaire santé", game.Text("EquipmentName"));
                game.Run("click BuyButton", "wait 3");
                // The buy costs 10 (245 to 235). It takes satisfaction to 1482: two right
                // equipments at 741 each, counting the one already in the slot.
                Assert.Equal("1482", game.Text("SatisfactionValue"));
                Assert.Equal("Santé", game.Text("ProposeEquipment2Text"));
                Assert.Equal("235", game.Text("DetailsCoinsText"));

                // Question 3 and its right equipment cost 15 together, leaving 220, and completing
                // the client brings progress to 2223, three times 741.
                Buy(game, 3, Right(1, 3));
                game.Run("click QuitDetailsButton", "wait 5");
                Assert.Equal("2223", game.Text("HudProgressValue"));
                Assert.Equal("220", game.Text("HudCoinsText"));
                Assert.StartsWith("HudMessage \"Félicitations, Debugville se développe", game.Line("HudMessage"));
                Assert.Equal("Niveau 2", game.Text("CityLevel2"));
                Assert.Null(game.Line("CityLevel1"));

                // the camera stays still until the message is closed
                var position = Camera.main.transform.position;
                // After the message is closed, one second of holding must move the camera more
                // than a unit right.
                game.Run("hold RightArrow 1");
                CameraAt(position);
                game.Run("click CloseMessageButton", "hold RightArrow 1");
                Assert.True(Camera.main.transform.position.x > position.x + 1);
            }
        }

        [Fact]
        public void TooFewCoinsRefuseQuestionAndEquipment()
        {
            // 8 coins
            using (var game = Login(new GameSession(editData: d => d.Replace("\"credits\": 300", "\"credits\": 58"))))
            {
                // Question 1 leaves the 8 coins as they are, yet its reply still shows.
                game.Run("click Building1", "click DetailsButton", "click AskQuestion1", "wait 3");
                Assert.Equal("Dans une maison que nous venons d'acheter.", game.Text("ReplyText"));
                Assert.Equal("8", game.Text("DetailsCoinsText"));

                // Question 2 costs 5, leaving 3 coins, too few to buy, so BuyButton is off.
                game.Run("click CloseReplyButton", "click AskQuestion2", "click CloseReplyButton", "click ProposeEquipment2", "click Equipment1");
                Assert.Equal("BuyButton [button, off]", game.Line("BuyButton"));
                // With 3 coins, question 3 is refused: no reply, coins unchanged and
                // ProposeEquipment3 still off.
                game.Run("click CloseEquipmentsButton", "click AskQuestion3", "wait 3");
                Assert.Null(game.Line("ReplyText"));
                Assert.Equal("3", game.Text("DetailsCoinsText"));
                Assert.Equal("ProposeEquipment3 [button, off]", game.Line("ProposeEquipment3"));
            }
        }

        [Fact]
        public void WrongEquipmentShowsInSlotAndMovesAsideForRightOne()
        {
            using (var game = Login(new GameSession()))
            {
                game.Run("click Building2", "click DetailsButton");
                // A wrong buy for client 2's question 1 sets the slot state to Bad and leaves
                // satisfaction at 0.
                Buy(game, 1, Wrong(2));
                Assert.Equal(SelectedEquipmentState.Bad, Slot());
                Assert.Equal("0", game.Text("SatisfactionValue"));

                // question 1's equipment bought for question 2 goes to question 1; its wrong one moves to question 2
                var wrong = game.Text("ProposeEquipment1Text");
                // One right equipment raises satisfaction to 741; a second one doubles it to 1482
                // and turns the slot Good.
                Buy(game, 2, Right(2, 1));
                Assert.Equal(wrong, game.Text("ProposeEquipment2Text"));
                Assert.Equal("741", game.Text("SatisfactionValue"));
                Buy(game, 2, Right(2, 2));
                Assert.Equal("1482", game.Text("SatisfactionValue"));
                Assert.Equal(SelectedEquipmentState.Good, Slot());
                // 210 is what remains of 250 after three questions and three purchases.
                Assert.Equal("210", game.Text("DetailsCoinsText"));

                game.Run("click QuitDetailsButton", "click DetailsButton");
                // Reopening details keeps the bought equipments under their questions, while
                // untouched question 3 still shows its default label.
                Assert.Equal(new[] { "Voyage", "Vie", "Proposer une solution" }, new[] { 1, 2, 3 }.Select(i => game.Text("ProposeEquipment" + i + "Text")));
            }
        }
    }
}
