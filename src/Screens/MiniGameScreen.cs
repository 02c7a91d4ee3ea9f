/*
 * Builds the mini-game screen's objects in code: a MiniGameBehaviour on a root tagged
 * GameController, with a title, a score label and a target button whose clicks call Hit. An
 * inactive end panel holds the ChestScript with its labels, chest pictures and sprites, coin
 * container and continue button. Every field is assigned while the root is inactive, and the root
 * is activated only at the end.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// Builds the mini-game screen as its scene would hold it: the game on the object tagged
    /// GameController, and its end panel with the chest, shown when the round ends.
    /// </summary>
    public static class MiniGameScreen
    {
        public static void Build(int miniGameIndex)
        {
            UiFactory.Node("EventSystem", null).AddComponent<EventSystem>();

            // Built inactive so that Awake finds every field set.
            var root = UiFactory.Node("MiniGame", null, false);
            root.tag = "GameController";
            root.AddComponent<Canvas>();
            var game = root.AddComponent<MiniGameBehaviour>();
            // RoundSeconds is read from the fresh component, so the title states its default of 20
            // seconds.
            UiFactory.Label("MiniGameTitle", root.transform, "Mini-jeu " + miniGameIndex + " : clique sur la cible le plus de fois possible en " + game.RoundSeconds + " secondes !");
            game.ScoreText = UiFactory.Label("MiniGameScore", root.transform, "Score : 0");
            game.TargetButton = UiFactory.Button("MiniGameTarget", root.transform, game.Hit);

            // Stays inactive until MiniGameBehaviour's Start, after RoundSeconds of game time,
            // hides the target and shows this panel.
            game.EndPanel = UiFactory.Node("MiniGameEnd", root.transform, false);
            var panel = game.EndPanel.transform;
            var chest = game.EndPanel.AddComponent<ChestScript>();
            // For the stand-in only (the animation assets are missing): the opening sends OnChestOpened.
            game.EndPanel.AddComponent<Animator>().SetStateEvents("OpenChest", "OnChestOpened");
            chest.ScoreText = UiFactory.Label("EndScore", panel);
            chest.BestScoreText = UiFactory.Label("EndBestScore", panel);
            chest.BestScoreNameText = UiFactory.Label("EndBestScoreName", panel);
            chest.ChestText = UiFactory.Label("EndChestText", panel);
            chest.ChestButton = UiFactory.Button("Chest", panel, chest.OpenChest);
            chest.ChestClose = UiFactory.Picture("ChestClose", chest.ChestButton.transform);
            chest.ChestOpen = UiFactory.Picture("ChestOpen", chest.ChestButton.transform);
            chest.Chests = new[]
            {
                UiFactory.BlankSprite("ChestHighClose"), UiFactory.BlankSprite("ChestHighOpen"),
                UiFactory.BlankSprite("ChestMediumClose"), UiFactory.BlankSprite("ChestMediumOpen"),
                UiFactory.BlankSprite("ChestLowClose"), UiFactory.BlankSprite("ChestLowOpen")
            };
            var coins = UiFactory.Node("ChestCoins", panel);
            chest.CoinsContainer = coins.AddComponent<RectTransform>();
            chest.QuantityText = UiFactory.Label("ChestQuantity", coins.transform);
            // Listeners run in the order they were added, so TakeGold runs before EndGame.
            chest.ContinueButton = UiFactory.Button("EndContinue", panel, chest.TakeGold);
            chest.ContinueButton.onClick.AddListener(chest.EndGame);
            chest.ContinueButton.gameObject.SetActive(false);

            // Activation comes last so the components wake with their references already in place,
            // and Start then begins the round.
            root.SetActive(true);
        }
    }
}
