/*
 * Builds the whole city screen in code under one inactive root, then activates it. The camera is
 * built first and given its movement settings. One clickable building per client is laid out on a
 * grid, and two trigger clouds are placed beside the camera's start. A canvas holds the
 * CityUiManager with its HUD and one panel per CityUiState. Buttons switch screens by setting the
 * manager's State. Small helpers build the repeated widgets: coin counters, progress bars,
 * question rows and scoreboards.
 */
using System;
using System.Linq;
using Assets.Scripts.Model;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// Builds the city screen as its scene would hold it: the camera over one building per client and the
    /// clouds, the city levels, the HUD and one panel per CityUiState.
    /// </summary>
    public static class CityScreen
    {
        public static void Build()
        {
            // Built inactive so that Awake finds every field set.
            var root = UiFactory.Node("City", null, false);
            // Without an event system the canvas buttons, toggles and fields would receive no
            // clicks.
            UiFactory.Node("EventSystem", root.transform).AddComponent<EventSystem>();

            // The camera comes first: the HUD resets its position when it wakes.
            var cameraObject = UiFactory.Node("MainCamera", root.transform);
            cameraObject.tag = "MainCamera";
            // Starts 25 up and 20 back, tilted 50 degrees down toward the buildings near the
            // origin.
            cameraObject.transform.position = new Vector3(0, 25, -20);
            cameraObject.transform.rotation = Quaternion.Euler(50, 0, 0);
            cameraObject.AddComponent<Camera>();
            // A box inside the near plane (clicks go past it) and a kinematic body, for the clouds' triggers.
            cameraObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            cameraObject.AddComponent<Rigidbody>().isKinematic = true;
            var camera = cameraObject.AddComponent<CameraBehaviour>();
            camera.MouseHorizontalLeft = 0.05f;
            camera.MouseHorizontalRight = 0.95f;
            camera.MouseVerticalUp = 0.05f;
            camera.MouseVerticalDown = 0.95f;
            camera.Speed = 10;
            camera.ResetSpeed = 2;
            camera.ResetPosTime = 1;
            camera.EdgeDstActivated = true;
            camera.InvertControl = true;
            camera.LeftBound = -30;
            camera.RightBound = 30;
            camera.DownBound = -30;
            camera.UpBound = 0;

            var buildings = UiFactory.Node("Buildings", root.transform);
            int i = 0;
            // Sorting by clientId gives each client the same grid slot on every build, whatever
            // order the dictionary holds them in.
            foreach (var client in Database.Instance.Clients.Values.OrderBy(c => c.clientId))
            {
                var building = UiFactory.Node("Building" + client.clientId, buildings.transform);
                // Places five buildings per row, 8 apart from x = -16 to 16, with each row 8
                // further along z. The z term increments i only after the x term has read it. For
                // example, the seventh client (i = 6) lands at (-8, 0, 8).
                building.transform.position = new Vector3(-16 + i % 5 * 8, 0, i++ / 5 * 8);
                var box = building.AddComponent<BoxCollider>();
                // The 4 by 6 by 4 box is raised by half its height, so it spans y from 0 to 6 and
                // stands on the ground.
                box.center = new Vector3(0, 3, 0);
                box.size = new Vector3(4, 6, 4);
                building.AddComponent<CityItemBehaviour>().ClientId = client.clientId;
                UiFactory.Label("Building" + client.clientId + "Name", building.transform, client.clientName);
            }

            // Both clouds sit at the camera's starting height and depth, 20 to either side, so
            // each 8-unit box spans x from 16 to 24 or from -24 to -16 at that height and depth.
            foreach (var position in new[] { new Vector3(20, 25, -20), new Vector3(-20, 25, -20) })
            {
                // Named by side: a positive x is East.
                var cloud = UiFactory.Node("Cloud" + (position.x > 0 ? "East" : "West"), root.transform);
                cloud.tag = "Cloud";
                cloud.transform.position = position;
                var box = cloud.AddComponent<BoxCollider>();
                box.size = new Vector3(8, 8, 8);
                // As triggers, the clouds let the camera's kinematic body pass through them
                // instead of colliding.
                box.isTrigger = true;
                // CloudsBehavior reads the Renderer's material when it wakes, so the renderer has
                // to be added before it.
                cloud.AddComponent<MeshRenderer>();
                cloud.AddComponent<CloudsBehavior>();
            }

            var levels = UiFactory.Node("CityLevels", root.transform).AddComponent<CityLevelManager>();

            var ui = UiFactory.Node("CityUi", root.transform);
            ui.AddComponent<Canvas>();
            var manager = ui.AddComponent<CityUiManager>();
            // Shared by the close buttons below that return to plain navigation.
            UnityAction toNavigation = () => manager.State = CityUiState.Navigation;
            // Creates one sprite per distinct avatar number, named with two digits; avatar 7, for
            // example, gives ClientAvatar07. Clients sharing an avatar share one sprite.
            manager.ClientSprites = Database.Instance.Clients.Values.Select(c => c.clientAvatar).Distinct()
                .Select(avatar => UiFactory.BlankSprite("ClientAvatar" + avatar.ToString("00"))).ToArray();

            // HUD
            var hudObject = UiFactory.Node("Hud", ui.transform);
            var hudPanel = hudObject.transform;
            // For the stand-in only (the animation assets are missing): the level change animation loads the level.
            hudObject.AddComponent<Animator>().SetStateEvents("HUDCanvasChangeLevel", "LoadLevel");
            // The chained assignment hands the same HUD to the manager and to the local used
            // below.
            var hud = manager.HudBehaviour = hudObject.AddComponent<HUDBehaviour>();
            hud.AvatarImage = UiFactory.Picture("HudAvatar", hudPanel, UiFactory.BlankSprite("DefaultAvatar"));
            hud.UsernameText = UiFactory.Label("HudUserName", hudPanel);
            hud.CityNameText = UiFactory.Label("HudCityName", hudPanel);
            hud.CoinCounter = CoinCounter("HudCoins", hudPanel);
            hud.ProgressBar = ProgressBar("HudProgress", hudPanel);
            hud.CityLevelManager = levels;
            // Each level pairs a decor node under CityLevels with a HUD label. Any level other
            // than 1 or 2 falls into the Level3 field.
            foreach (var level in new[] { 1, 2, 3 })
            {
                var levelObjects = new[] { UiFactory.Node("Level" + level + "Decor", levels.transform), UiFactory.Label("CityLevel" + level, hudPanel, "Niveau " + level).gameObject };
                if (level == 1) levels.Level1GameObjects = levelObjects;
                else if (level == 2) levels.Level2GameObjects = levelObjects;
                else levels.Level3GameObjects = levelObjects;
            }
            hud.SoundToggle = UiFactory.Toggle("SoundToggle", hudPanel, true);
            hud.MessageText = UiFactory.Label("HudMessage", hudPanel);
            UiFactory.Button("CloseMessageButton", hudPanel, hud.CloseMessage);
            hud.LockableButtons = new[]
            {
                UiFactory.Button("OptionsButton", hudPanel, () => manager.State = CityUiState.Options),
                UiFactory.Button("ScoreButton", hudPanel, () => manager.State = CityUiState.Score),
                UiFactory.Button("TutorialButton", hudPanel, () => manager.State = CityUiState.Tutorial),
                UiFactory.Button("MiniGamesButton", hudPanel, () => manager.State = CityUiState.MiniGameLauncher)
            };

            // Panels are created in the order of the enum's names and looked up below by casting a
            // state to int. That lookup relies on the states numbering from zero without gaps.
            // Each panel starts inactive.
            manager.Panels = Enum.GetNames(typeof(CityUiState)).Select(state => UiFactory.Node(state + "Panel", ui.transform, false)).ToArray();

            // Client card
            var panel = manager.Panels[(int)CityUiState.ClientPreview].transform;
            var preview = panel.gameObject.AddComponent<ClientPreviewBehaviour>();
            preview.Avatar = UiFactory.Picture("PreviewAvatar", panel);
            preview.NameText = UiFactory.Label("PreviewName", panel);
            preview.JobText = UiFactory.Label("PreviewJob", panel);
            preview.DetailsButton = UiFactory.Button("DetailsButton", panel);
            preview.ExitButton = UiFactory.Button("ExitButton", panel, camera.Unselect);
            preview.CollectGameObject = UiFactory.Node("CollectBadge", panel);
            preview.CollectNumText = UiFactory.Label("CollectCount", preview.CollectGameObject.transform);
            // The collect button is a child of the badge, so hiding CollectGameObject hides the
            // button with it.
            UiFactory.Button("CollectButton", preview.CollectGameObject.transform, preview.Collect);

            // Client details
            panel = manager.Panels[(int)CityUiState.ClientDetail].transform;
            var details = manager.ClientDetailsBehaviour = panel.gameObject.AddComponent<ClientDetailsBehaviour>();
            details.CoinCounter = CoinCounter("DetailsCoins", panel);
            // Leaving the details returns to the client card, not to navigation.
            details.QuitButton = UiFactory.Button("QuitDetailsButton", panel, () => manager.State = CityUiState.ClientPreview);
            details.ClientPanel = UiFactory.Node("ClientPanel", panel);
            details.ClientPanel.AddComponent<Animator>();
            var clientPanel = details.ClientPanel.transform;
            details.Avatar = UiFactory.Picture("DetailsAvatar", clientPanel);
            details.NameText = UiFactory.Label("DetailsName", clientPanel);
            details.JobText = UiFactory.Label("DetailsJob", clientPanel);
            details.DescriptionText = UiFactory.Label("DetailsDescription", clientPanel);
            details.ProgressBar = ProgressBar("Satisfaction", clientPanel);
            UiFactory.Button("DescriptionButton", clientPanel, details.GoToClientDescription);
            UiFactory.Button("ClientPageButton", clientPanel, details.GoToClientPage);
            var slotObject = UiFactory.Node("EquipmentSlot", clientPanel);
            slotObject.AddComponent<Animator>();
            var slot = slotObject.AddComponent<SelectedEquipmentBehaviour>();
            UiFactory.Label("EquipmentSlotText", slotObject.transform, slot.DefaultText);
            // The slot shows the client's equipment at its index whenever the details change.
            details.StateChangeEvent += (oldState, newState) => slot.Equipment = manager.SelectedClient.SelectedEquipments.ElementAtOrDefault(slot.Index);
            // Three question rows, Question1 to Question3, all under the details panel.
            details.Questions = new[] { 1, 2, 3 }.Select(n => Question(n, panel)).ToArray();
            details.ReplyPanel = UiFactory.Node("ReplyPanel", panel);
            details.QuestionText = UiFactory.Label("ReplyQuestion", details.ReplyPanel.transform);
            details.ReplyText = UiFactory.Label("ReplyText", details.ReplyPanel.transform);
            UiFactory.Button("CloseReplyButton", details.ReplyPanel.transform, details.GoToClientPage);
            var list = details.EquipmentList = UiFactory.Node("EquipmentList", panel).AddComponent<EquipmentListBehaviour>();
            var group = list.gameObject.AddComponent<ToggleGroup>();
            // With switch-off allowed, clicking the selected toggle again leaves no toggle on.
            group.allowSwitchOff = true;
            // The four toggles share one group, so at most one equipment is selected at a time.
            list.EquipmentButtons = new[] { 1, 2, 3, 4 }.Select(n =>
            {
                var toggle = UiFactory.Node("Equipment" + n, list.transform).AddComponent<EquipmentButtonBehaviour>();
                toggle.group = group;
                UiFactory.Label("Equipment" + n + "Text", toggle.transform);
                return toggle;
            }).ToArray();
            list.EquipmentDetailsGameObject = UiFactory.Node("EquipmentDetails", list.transform);
            list.EquipmentNameText = UiFactory.Label("EquipmentName", list.EquipmentDetailsGameObject.transform);
            list.EquipmentDescText = UiFactory.Label("EquipmentDescription", list.EquipmentDetailsGameObject.transform);
            list.BuyButton = UiFactory.Button("BuyButton", list.EquipmentDetailsGameObject.transform, list.BuySelectedEquipment);
            UiFactory.Button("CloseEquipmentsButton", list.transform, details.GoToClientPage);

            // Mini-games
            panel = manager.Panels[(int)CityUiState.MiniGameLauncher].transform;
            var launcher = panel.gameObject.AddComponent<MiniGameLauncherBehaviour>();
            // Only mini-game 1 gets a button here; its index is passed on to the launcher.
            UiFactory.Button("MiniGame1Button", panel, () => launcher.LoadMiniGame(1));
            UiFactory.Button("CloseMiniGamesButton", panel, toNavigation);

            // The recenter button sits on the Navigation panel, so it is hidden whenever that
            // panel is inactive.
            UiFactory.Button("RecenterButton", manager.Panels[(int)CityUiState.Navigation].transform, camera.ResetPosition);

            // Options
            panel = manager.Panels[(int)CityUiState.Options].transform;
            var options = panel.gameObject.AddComponent<OptionsBehaviour>();
            options.MainPanel = UiFactory.Node("OptionsMain", panel);
            var mainPanel = options.MainPanel.transform;
            options.MusicToggle = UiFactory.Toggle("MusicToggle", mainPanel, true);
            options.SfxToogle = UiFactory.Toggle("SfxToggle", mainPanel, true);
            UiFactory.Button("ReferralButton", mainPanel, options.GotoReferral);
            options.OffersSendButton = UiFactory.Button("SendOffersButton", mainPanel, options.SendOffers);
            options.OffersSendButton.gameObject.AddComponent<Animator>();
            options.ReferralPanel = UiFactory.Node("ReferralPanel", panel);
            var referralPanel = options.ReferralPanel.transform;
            options.ReferralMailInputField = UiFactory.Field("ReferralEmail", referralPanel, InputField.ContentType.EmailAddress);
            options.ReferralSendButton = UiFactory.Button("SendInvitationButton", referralPanel, options.SendInvitation);
            UiFactory.Button("BackToOptionsButton", referralPanel, options.GotoMain);
            options.ResponseText = UiFactory.Label("OptionsResponse", panel);
            UiFactory.Button("CloseOptionsButton", panel, toNavigation);

            // Tutorial: the video's image and stream wake before the tutorial plays it.
            panel = manager.Panels[(int)CityUiState.Tutorial].transform;
            panel.gameObject.AddComponent<RawImage>();
            var video = panel.gameObject.AddComponent<VideoStream>();
            video.LoadingGameObject = UiFactory.Label("VideoLoading", panel, "Chargement de la vidéo...").gameObject;
            video.SkipButton = UiFactory.Button("SkipVideoButton", panel);
            panel.gameObject.AddComponent<TutorialBehaviour>().VideoStream = video;

            // Scores
            panel = manager.Panels[(int)CityUiState.Score].transform;
            var scoring = panel.gameObject.AddComponent<ScoringBehaviour>();
            scoring.UserNameText = UiFactory.Label("ScoreUserName", panel);
            scoring.AgencyText = UiFactory.Label("ScoreAgency", panel);
            scoring.CityNameText = UiFactory.Label("ScoreCityName", panel);
            scoring.CapitalText = UiFactory.Label("ScoreCapital", panel);
            scoring.SponsoredText = UiFactory.Label("ScoreSponsored", panel);
            scoring.SponsoredGameObjects = new[] { UiFactory.Label("ScoreSponsoredTitle", panel, "Parrainages").gameObject, scoring.SponsoredText.gameObject };
            scoring.TotalText = UiFactory.Label("ScoreTotal", panel);
            scoring.ProgressBar = ProgressBar("ScoreProgress", panel);
            scoring.UserScoreboardScrollRect = Scoreboard("UserScoreboard", panel);
            scoring.AgencyScoreboardScrollRect = Scoreboard("AgencyScoreboard", panel);
            // The score line sits under a Templates node created inactive, so it never shows or
            // wakes itself. ScoringBehaviour receives it as its ScoreLinePrefab.
            var line = UiFactory.Node("ScoreLine", UiFactory.Node("Templates", root.transform, false).transform).AddComponent<ScoreLineBehaviour>();
            line.PositionText = UiFactory.Label("ScorePosition", line.transform);
            line.NameText = UiFactory.Label("ScoreName", line.transform);
            line.ScoreText = UiFactory.Label("ScoreValue", line.transform);
            line.NormalColor = Color.white;
            line.HighlightColor = Color.yellow;
            scoring.ScoreLinePrefab = line;
            UiFactory.Button("CloseScoreButton", panel, toNavigation);

            // Activating the root does not reach the panels or the Templates node, which stay
            // inactive because they were created that way.
            root.SetActive(true);
        }

        /// <summary>
        /// Builds an animated coin counter with two labels named after it; HudCoins, for example,
        /// gives HudCoinsText and HudCoinsBonus.
        /// </summary>
        private static CoinCounterBehaviour CoinCounter(string name, Transform parent)
        {
            var go = UiFactory.Node(name, parent);
            go.AddComponent<Animator>();
            var counter = go.AddComponent<CoinCounterBehaviour>();
            counter.NormalText = UiFactory.Label(name + "Text", go.transform);
            counter.BonusText = UiFactory.Label(name + "Bonus", go.transform);
            counter.ValueChangeDuration = 1;
            return counter;
        }

        private static ProgressBarBehaviour ProgressBar(string name, Transform parent)
        {
            var go = UiFactory.Node(name, parent);
            // The animator's events are keyed by the numeric ProgressBarState, so each state must
            // keep its number for the show and hide ends to fire.
            var animator = go.AddComponent<Animator>();
            // For the stand-in only (the animation assets are missing): the show and hide animations end with these events.
            animator.SetStateEvents("state=" + (int)ProgressBarState.Show, "OnShowAnimationEnd");
            animator.SetStateEvents("state=" + (int)ProgressBarState.Hide, "OnHideAnimationEnd");
            var bar = go.AddComponent<ProgressBarBehaviour>();
            // The back and front sliders share the bar's object as parent and differ only in name.
            bar.BackSlider = UiFactory.Node(name + "Back", go.transform).AddComponent<Slider>();
            bar.FrontSlider = UiFactory.Node(name + "Front", go.transform).AddComponent<Slider>();
            bar.ValueText = UiFactory.Label(name + "Value", go.transform);
            return bar;
        }

        private static QuestionBehaviour Question(int n, Transform parent)
        {
            var go = UiFactory.Node("Question" + n, parent);
            go.AddComponent<Animator>();
            var question = go.AddComponent<QuestionBehaviour>();
            question.QuestionText = UiFactory.Label("Question" + n + "Text", go.transform);
            question.PriceText = UiFactory.Label("Question" + n + "Price", go.transform);
            question.QuestionButton = UiFactory.Button("AskQuestion" + n, go.transform);
            question.EquipmentButton = UiFactory.Button("ProposeEquipment" + n, go.transform);
            // The propose-equipment label is a child of its button and starts with the row's
            // DefaultText.
            question.EquipmentText = UiFactory.Label("ProposeEquipment" + n + "Text", question.EquipmentButton.transform, question.DefaultText);
            return question;
        }

        private static ScrollRect Scoreboard(string name, Transform parent)
        {
            var scroll = UiFactory.Node(name, parent).AddComponent<ScrollRect>();
            scroll.viewport = UiFactory.Node(name + "Viewport", scroll.transform).AddComponent<RectTransform>();
            // Content is parented to the viewport, the arrangement a ScrollRect uses to scroll
            // content within the viewport's bounds.
            scroll.content = UiFactory.Node(name + "Content", scroll.viewport).AddComponent<RectTransform>();
            return scroll;
        }
    }
}
