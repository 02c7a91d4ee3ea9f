/*
 * Holds the single live GameManager, which survives every screen change and drives those changes.
 * Setting CurrentGameState destroys every object not tagged NeverDestroy and builds the login,
 * city or mini-game screen. LoadMiniGame saves progress, stores the index and enters the game
 * state. EndMiniGame maps the score to an end state, stores it, pays coins and builds the clean
 * screen. Entering the city sets IsDataReady, which raises DataReadyEvent on each change to true.
 * FakeLogin posts debug credentials through the shared RemoteServer, whose listeners handle the
 * reply.
 */
using System;
using Assets.Scripts.Model;
using Assets.Scripts.UI;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Kept across screens (tagged NeverDestroy): the game's state, the mini-game flow and the saving of the city.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Read once, when the class is first used; a GAME_HOST environment variable takes
        /// precedence over the local default.
        /// </summary>
        public static string Host = Environment.GetEnvironmentVariable("GAME_HOST") ?? "http://127.0.0.1:8765";

        private const string DebugEmail = "debug@agence-paris.fr";
        private const string DebugPasswordMd5 = "82a05c60fb2531d07aba7197077e2fcd"; // md5 of "Debug123"

        /// <summary>
        /// Set in Awake, so the most recently woken GameManager is the one every static member
        /// reads.
        /// </summary>
        public static GameManager Instance { get; private set; }

        public static bool IsDebug
        {
            get { return Debug.isDebugBuild; }
        }

        public static bool IsReady
        {
            get { return Instance != null && Instance.IsDataReady; }
        }

        public delegate void DataReadyAction();
        public static event DataReadyAction DataReadyEvent;

        public RemoteServer RemoteServer { get; private set; }

        public int CurrentMiniGame { get; private set; }

        private bool _isDataReady;
        public bool IsDataReady
        {
            get { return _isDataReady; }
            set
            {
                // A repeated assignment of the same value returns early, so DataReadyEvent fires
                // once per change to true and not on every set.
                if (_isDataReady == value)
                    return;

                _isDataReady = value;
                Debug.Log("IsDataReady: " + value);

                if (value && DataReadyEvent != null)
                    DataReadyEvent();
            }
        }

        private GameState _currentGameState;
        public GameState CurrentGameState
        {
            get { return _currentGameState; }
            set
            {
                if (_currentGameState == value)
                    return;

                var oldState = _currentGameState;
                Debug.Log("GameState: " + oldState + " > " + value);
                _currentGameState = value;

                // the login screen of the start already stands
                if (oldState == GameState.Void)
                    return;

                // The clear runs before the switch, so each new screen is built into an emptied
                // scene; a state outside the three cases leaves the scene empty.
                ClearScreen();
                switch (value)
                {
                    case GameState.Start:
                        LoginScreen.Build();
                        break;

                    case GameState.City:
                        // The flag is set before the city is built, so DataReadyEvent listeners
                        // run before any city object exists.
                        IsDataReady = true;
                        CityScreen.Build();
                        break;

                    case GameState.Game:
                        MiniGameScreen.Build(CurrentMiniGame);
                        break;
                }
            }
        }

        private void Awake()
        {
            Instance = this;
            // This keeps the manager across scene loads, while ClearScreen spares it separately
            // through its NeverDestroy tag.
            DontDestroyOnLoad(gameObject);
            RemoteServer = new RemoteServer();
        }

        private void OnApplicationQuit()
        {
            // Quitting saves city progress that no mini-game launch has saved yet.
            Database.Instance.SaveCityProgress();
        }

        /// <summary>
        /// Every object not tagged NeverDestroy is deactivated at once and destroyed at the end of the frame.
        /// </summary>
        private static void ClearScreen()
        {
            // A child tagged NeverDestroy still goes when its untagged parent is destroyed.
            foreach (var go in FindObjectsOfType<GameObject>())
            {
                if (go.tag != "NeverDestroy")
                {
                    go.SetActive(false);
                    Destroy(go);
                }
            }
        }

        public void LoadMiniGame(int index)
        {
            Debug.Log("Load mini game " + index);
            CurrentMiniGame = index;
            // The save runs while the city objects still exist, because the state change below
            // destroys them.
            Database.Instance.SaveCityProgress();
            CurrentGameState = GameState.Game;
        }

        public MiniGameEndState GetMiniGameEndState(int score)
        {
            // Keeps the last enum value the score reaches, and Enum.GetValues returns values in
            // ascending order, so the result is the highest threshold met. A score below every
            // value stays Fail. For example, with values 0, 50 and 100, a score of 70 gives the 50
            // value.
            var endState = MiniGameEndState.Fail;
            foreach (MiniGameEndState state in Enum.GetValues(typeof(MiniGameEndState)))
            {
                if (score >= (int) state)
                    endState = state;
            }

            return endState;
        }

        public void EndMiniGame(int score)
        {
            var endState = GetMiniGameEndState(score);
            Debug.Log("End mini game " + CurrentMiniGame + " : " + score + " > " + endState);

            Database.Instance.AddMiniGameScore(CurrentMiniGame, score, (int) endState);
            // The end state's number is also the coin reward.
            Player.Instance.Coins += (int) endState;

            // the clean screen goes back to the city
            CleanScreen.Build();
        }

        /// <summary>
        /// Signs in as the debug player: the login form is posted with its credentials, and the login screen reads the answer.
        /// </summary>
        public void FakeLogin()
        {
            Debug.Log("Fake login as " + DebugEmail);
            FindObjectOfType<LoginMenuController>().LoginMenuState = LoginMenuController.State.Login;

            var form = new WWWForm();
            form.AddField("btn-login", "1");
            form.AddField("userEmail", DebugEmail);
            form.AddField("userPass", DebugPasswordMd5);
            form.AddField("encrypted-password", "1");

            // The coroutine runs on this persistent object, so ClearScreen does not stop it, and
            // the reply goes to whatever is listening on RemoteServer.ServerResponded.
            StartCoroutine(RemoteServer.SendFormCoroutine(Host + "/php/index.php", form));
        }
    }
}
