/*
 * Drives the login screen as a state machine over panels for disclaimer, login, register, recover,
 * resend and avatar/city choice. Setting LoginMenuState fires StateChangeAction, whose handler
 * hides every panel, shows the one for the new state, carries typed email and password across, and
 * rewires the Cancel, Accept, Decline and register submit buttons. Submit methods validate input,
 * post a WWWForm through RemoteServer and set Locked until OnServerResponse unlocks, updates
 * Player, shows the reply and moves state. A good login starts a database fetch, and the
 * data-complete event either opens the avatar panel or switches the game to City. From the avatar
 * panel, CharacterSubmit pushes the city, and the pushed event decides between City and Login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Assets.Scripts.Model;
using Assets.Scripts.Tools;


namespace Assets.Scripts.UI
{
    public class LoginMenuController : MonoBehaviour
    {
        /// <summary>
        /// Each value matches one panel that OnStateChangeAction shows; Avatar is reached only from
        /// OnDatabaseDataCompleteEvent, not from a button.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Reached from the register submit while the disclaimer is not accepted; Accept goes
            /// back to Register and submits at once.
            /// </summary>
            Disclamer,
            Login,
            Register,
            Recover,
            Resend,
            Avatar
        }

        /// <summary>
        /// These paths are appended to GameManager.Host to build each request URL; ResendEmail also
        /// posts to RegisterScriptUrl.
        /// </summary>
        [Header("url")]
        public string LoginScriptUrl = "/php/index.php";
        public string RegisterScriptUrl = "/php/signup.php";
        public string RecoverScriptUrl = "/php/fpass.php";

        [Header("login")]
        public GameObject LoginPanel;
        public InputField LoginEmailInput;
        public InputField LoginPasswordInput;

        public Button LoginToRegisterButton;
        public Button LoginToRecoverButton;

        public Button LoginSubmitButton;
        public Button LoginAskMailButton;

        [Header("register")]
        public GameObject RegisterPanel;
        public InputField RegisterEmailInput;
        public InputField RegisterUsernameInput;
        public InputField RegisterReferralInput;        // existing user referral code
        public InputField RegisterPasswordInput;
        public InputField RegisterRePasswordInput;

        public Button RegisterToLoginButton;
        public Button RegisterSubmitButton;

        [Header("disclamer")]
        private bool _disclamerAccepted;
        public GameObject DiclamerPanel;
        public Button AcceptButton;
        public Button DeclineButton;

        [Header("recover")]
        public GameObject RecoverPanel;
        public InputField RecoverEmailInput;

        public Button RecoverSubmitButton;

        [Header("resend")]
        public GameObject ResendPanel;
        public InputField ResendEmailInput;

        public Button ResendSubmitButton;

        [Header("avatar & city")]
        public int CityNameMinimumLenght = 3;

        public GameObject AvatarPanel;

        public Text UsernameText;
        public InputField CityNameInput;
        public Image AvatarImage;

        /// <summary>
        /// Each time the Avatar state is entered, buttons get shuffled sprites from the matching
        /// array; a button beyond the sprite count keeps its previous sprite but still gets the
        /// click listener.
        /// </summary>
        public Button[] AvatarMenButtons;
        public Button[] AvatarWomenButtons;

        /// <summary>
        /// Sprite names must end with two digits, which become the avatar id, e.g. a name ending in
        /// 07 gives id 7; int.Parse throws otherwise.
        /// </summary>
        public Sprite[] AvatarMenSprites;
        public Sprite[] AvatarWomenSprites;

        public Button AvatarSubmitButton;

        [Header("misc")]
        public Button CancelButton;
        public GameObject DebugPanel;
        public Text MessageText;
        public Color SuccessColor;
        public Color ErrorColor;
        public Color WarningColor;

        /// <summary>
        /// Invoked by the LoginMenuState setter with the old and new state; Awake attaches
        /// OnStateChangeAction, so a state change before Awake would invoke a null delegate and
        /// throw.
        /// </summary>
        public UnityAction<State, State> StateChangeAction;

        /// <summary>
        /// Only assigned in Awake, so an email saved or deleted later in PlayerPrefs takes effect
        /// on the next load of this component.
        /// </summary>
        private string _lastEmail;
        private bool _locked;

        /// <summary>
        /// Set by the debug entry points; they take priority over the normal flow in
        /// OnDatabaseDataCompleteEvent.
        /// </summary>
        private bool _debugSkipLogin;
        private bool _debugGotoChars;

        private EventSystem _eventSystem;
        /// <summary>
        /// Starts at the first enum value, Disclamer, so the assignment to Login in Start counts as
        /// a change and builds the login panel.
        /// </summary>
        private State _loginMenuState;

        /// <summary>
        /// True while a form request is pending; the setter returns early when unchanged and
        /// otherwise toggles the navigation and submit buttons, leaving Cancel, Accept, Decline and
        /// the avatar choice buttons as they are.
        /// </summary>
        public bool Locked
        {
            get { return _locked; }
            set
            {
                if (_locked == value) return;

                _locked = value;

                LoginToRegisterButton.interactable = !_locked;
                LoginToRecoverButton.interactable = !_locked;
                RegisterToLoginButton.interactable = !_locked;

                LoginSubmitButton.interactable = !_locked;
                RegisterSubmitButton.interactable = !_locked;
                RecoverSubmitButton.interactable = !_locked;
                ResendSubmitButton.interactable = !_locked;

                LoginAskMailButton.interactable = !_locked;
                AvatarSubmitButton.interactable = !_locked;
            }
        }

        public State LoginMenuState
        {
            get { return _loginMenuState; }
            set
            {
                // Assigning the current state again neither rebuilds the panel nor clears the
                // message.
                if (_loginMenuState == value)
                    return;

                var oldState = _loginMenuState;

                Debug.Log("LoginMenuState: " + oldState + " > " + value);

                _loginMenuState = value;

                // Handlers run synchronously inside the setter, so code after an assignment
                // already sees the new panel set up and the message cleared.
                StateChangeAction.Invoke(oldState, value);
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and writes two lowercase hex digits per byte, e.g. byte 10 gives
        /// "a" padded to "0a"; 16 bytes give 32 characters, so the final PadLeft leaves the length
        /// unchanged.
        /// </summary>
        private static string Md5Sum(string strToEncrypt)
        {
            var ue = new UTF8Encoding();
            var bytes = ue.GetBytes(strToEncrypt);
            
            var md5 = new MD5CryptoServiceProvider();
            var hashBytes = md5.ComputeHash(bytes);
            
            var hashString = string.Empty;
            
            foreach (var t in hashBytes)
            {
                hashString += Convert.ToString(t, 16).PadLeft(2, '0');
            }

            return hashString.PadLeft(32, '0');
        }


        private void Awake()
        {
            DebugPanel.SetActive(GameManager.IsDebug);

            // Unity returns an empty string for a missing key, which the Login branch of
            // OnStateChangeAction treats as no saved email.
            _lastEmail = PlayerPrefs.GetString("LastEmail");

            // These buttons only change state; all panel work happens in OnStateChangeAction.
            LoginToRegisterButton.onClick.AddListener(() => LoginMenuState = State.Register);
            RegisterToLoginButton.onClick.AddListener(() => LoginMenuState = State.Login);
            LoginToRecoverButton.onClick.AddListener(() => LoginMenuState = State.Recover);
            LoginAskMailButton.onClick.AddListener(() => LoginMenuState = State.Resend);

            // autofill username from email
            RegisterEmailInput.onValueChanged.AddListener(OnRegisterEmailInputValueChanged);
            CityNameInput.onValueChanged.AddListener(OnCityNameInputValueChanged);

            // database event
            Database.DataCompleteEvent += OnDatabaseDataCompleteEvent;
            // Static events; OnDestroy removes both handlers.
            Database.DataPushedEvent += OnDatabaseDataPushedEvent;

            // Must be attached before Start sets the first state.
            StateChangeAction += OnStateChangeAction;
            
            foreach (Sprite sprite in AvatarMenSprites)
            {
                // The last two characters of the sprite name are parsed as the id under which
                // Player keeps this sprite.
                int id = int.Parse(sprite.name.Substring(sprite.name.Length - 2, 2));
                Player.Instance.AddAvatarSprite(id, sprite);
            }

            foreach (Sprite sprite in AvatarWomenSprites)
            {
                int id = int.Parse(sprite.name.Substring(sprite.name.Length - 2, 2));
                Player.Instance.AddAvatarSprite(id, sprite);
            }
        }

        private void Start()
        {
            // Only a game still in Void is moved to Start; any other state is left alone.
            if (GameManager.Instance.CurrentGameState == GameState.Void)
                GameManager.Instance.CurrentGameState = GameState.Start;

            _eventSystem = EventSystem.current;

            LoginMenuState = State.Login;

            // OnDestroy unsubscribes, guarded against GameManager.Instance being null.
            GameManager.Instance.RemoteServer.ServerResponded += OnServerResponse;
        }

        private void Update()
        {
            // Enter invokes the visible panel's submit listeners directly; Disclamer has no case,
            // so Enter does nothing there.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                switch (LoginMenuState)
                {
                    case State.Login:
                        LoginSubmitButton.onClick.Invoke();
                        break;

                    case State.Register:
                        RegisterSubmitButton.onClick.Invoke();
                        break;

                    case State.Recover:
                        RecoverSubmitButton.onClick.Invoke();
                        break;

                    case State.Resend:
                        ResendSubmitButton.onClick.Invoke();
                        break;

                    case State.Avatar:
                        AvatarSubmitButton.onClick.Invoke();
                        break;
                }
            }
            
            // Shift+Tab tries left then up and Tab tries right then down along Unity's navigation
            // links; with nothing active selected, the first entry of Selectable.allSelectables is
            // chosen.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                Selectable next = null;
                Selectable current = null;

                if (_eventSystem.currentSelectedGameObject != null && _eventSystem.currentSelectedGameObject.activeInHierarchy)
                {
                    // Get the current selected object
                    current = _eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
                }

                if (current != null)
                {
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        // Go to our selectable to the left if we are pressing shift
                        next = current.FindSelectableOnLeft();

                        // If we couldn't find a selectable to the left, go up
                        if (next == null)
                        {
                            next = current.FindSelectableOnUp();
                        }
                    }
                    else
                    {
                        // Got to our selectable to the right by default
                        next = current.FindSelectableOnRight();

                        // If we couldn't find a selectable to the right, go to the down
                        if (next == null)
                        {
                            next = current.FindSelectableOnDown();
                        }
                    }
                }
                else
                {
                    if (Selectable.allSelectables.Count > 0)
                    {
                        //If there is nothing set to be  selected, set what ever Selectable we have in the scene
                        next = Selectable.allSelectables[0];
                    }
                }

                if (next != null)
                {
                    next.Select();
                }
            }

            // Rewritten every frame while the register password field has focus, replacing any
            // earlier message.
            if (LoginMenuState == State.Register && RegisterPasswordInput.isFocused)
            {
                DisplayMessage("Attention, n'utilise pas tes mots de passe professionnels", WarningColor);
            }
        }

        private void OnDestroy()
        {
            if (GameManager.Instance != null)
                GameManager.Instance.RemoteServer.ServerResponded -= OnServerResponse;

            // database events
            Database.DataCompleteEvent -= OnDatabaseDataCompleteEvent;
            Database.DataPushedEvent -= OnDatabaseDataPushedEvent;
        }

        private void DisplayMessage(string message, Color color)
        {
            MessageText.color = color;
            MessageText.text = message;
        }

        /// <summary>
        /// Checks in order non-empty email and password, password strength, and matching
        /// confirmation; the first failure shows a message and returns without locking. Username
        /// and referral code may be empty. The reply is read by the Register branch of
        /// OnServerResponse.
        /// </summary>
        private void Register()
        {
            string email = RegisterEmailInput.text;
            string username = RegisterUsernameInput.text;
            string referralCode = RegisterReferralInput.text;
            string password = RegisterPasswordInput.text;
            string rePassword = RegisterRePasswordInput.text;

            if (email.Length <= 0 || password.Length <= 0)
            {
                DisplayMessage("Tu dois renseigner ton adresse mail et mot de passe", ErrorColor);
                return;
            }

            if (!PasswordCheck.IsValidPassword(password, 6, 3, false, true, true, true))
            {
                DisplayMessage("Ton mot de passe doit contenir au moins 6 charactères dont au moins une majuscule et un chiffre", ErrorColor);
                return;
            }

            if (password != rePassword)
            {
                DisplayMessage("Raté ! Les mots de passe ne sont pas les mêmes", ErrorColor);
                return;
            }

            var scriptUrl = GameManager.Host + RegisterScriptUrl;
            var passwordMd5 = Md5Sum(password);

            Debug.Log("Register '" + scriptUrl + "' (" + email + " / " + username + ")");
            WWWForm form = new WWWForm();
            form.AddField("btn-signup", "1");
            form.AddField("userName", username);
            form.AddField("referralCode", referralCode);
            form.AddField("userEmail", email);
            form.AddField("userPass", passwordMd5);
            form.AddField("encrypted-password", "1");

            // The coroutine runs on this component, so deactivating or destroying the menu stops
            // the request.
            StartCoroutine(GameManager.Instance.RemoteServer.SendFormCoroutine(scriptUrl, form));

            Locked = true;
        }


        /// <summary>
        /// Takes the clicked button from EventSystem's current selection, copies its child image's
        /// sprite to the preview, and stores the id parsed from the sprite name's last two digits.
        /// Buttons in both arrays are compared by GameObject name, so only the clicked name is
        /// disabled and every other button is re-enabled.
        /// </summary>
        private void OnAvatarButtonClick()
        {
            GameObject currentButton = EventSystem.current.currentSelectedGameObject;

            AvatarImage.sprite = currentButton.transform.GetChild(0).GetComponent<Image>().sprite;
            AvatarImage.color = Color.white;
            AvatarImage.GetComponent<Outline>().enabled = false;

            int id = int.Parse(AvatarImage.sprite.name.Substring(AvatarImage.sprite.name.Length - 2, 2));
            Player.Instance.Avatar = id;

            // enable / disable button
            foreach (Button button in AvatarMenButtons)
                button.interactable = button.name != currentButton.name;

            foreach (Button button in AvatarWomenButtons)
                button.interactable = button.name != currentButton.name;

            // The avatar was just set, so only the trimmed city length decides whether submit is
            // enabled.
            AvatarSubmitButton.interactable = CityNameInput.text.Trim().Length >= CityNameMinimumLenght;
        }

        private void OnCityNameInputValueChanged(string value)
        {
            // Avatar > 0 follows the same rule as OnDatabaseDataCompleteEvent, where 0 or below
            // opens this panel.
            AvatarSubmitButton.interactable = Player.Instance.Avatar > 0 && CityNameInput.text.Trim().Length >= CityNameMinimumLenght;
        }

        private void OnRegisterEmailInputValueChanged(string value)
        {
            value = value.Split('@')[0].Replace(".", " ");
            value = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(value.ToLower());

            if (value != RegisterEmailInput.text)
                RegisterUsernameInput.text = value;
        }

        /// <summary>
        /// Debug flags win; otherwise it acts only while still in Login, so a fetch that ends after
        /// the player leaves Login is ignored.
        /// </summary>
        private void OnDatabaseDataCompleteEvent()
        {
            if (_debugSkipLogin)
            {
                GameManager.Instance.CurrentGameState = GameState.City;

            } else if (_debugGotoChars)
            {
                LoginMenuState = State.Avatar;
                
            } else if (LoginMenuState == State.Login)
            {
                // An avatar of 0 or less means none is chosen yet, so the avatar and city panel
                // opens instead of the game.
                if (Player.Instance.Avatar <= 0)
                {
                    LoginMenuState = State.Avatar;

                } else
                {
                    Debug.Log("Successfully fetch database, start game...");
                    GameManager.Instance.IsDataReady = true;
                    GameManager.Instance.CurrentGameState = GameState.City;
                }

            }
        }

        /// <summary>
        /// Only reacts in the Avatar state, where CharacterSubmit pushed the city. On failure the
        /// state changes first, because the change clears the message and would erase the error
        /// shown after it.
        /// </summary>
        private void OnDatabaseDataPushedEvent(bool success)
        {
            if (LoginMenuState == State.Avatar)
            {
                if (success)
                {
                    GameManager.Instance.IsDataReady = true;
                    GameManager.Instance.CurrentGameState = GameState.City;

                } else
                {
                    LoginMenuState = State.Login;
                    DisplayMessage("Un problème est survenu durant la création de ta ville, essaie encore", ErrorColor);
                }
            }
        }

        /// <summary>
        /// Clears the message and hides every panel and Cancel, then enables only what the new
        /// state needs. Listeners on Cancel, Accept, Decline and register submit are removed before
        /// being added, so repeated visits do not stack handlers.
        /// </summary>
        private void OnStateChangeAction(State oldState, State newState)
        {
            MessageText.text = string.Empty;

            DiclamerPanel.SetActive(false);
            RegisterPanel.SetActive(false);
            LoginPanel.SetActive(false);
            RecoverPanel.SetActive(false);
            ResendPanel.SetActive(false);
            
            AvatarPanel.SetActive(false);

            CancelButton.gameObject.SetActive(false);

            switch (newState)
            {
                case State.Login:
                    // The password is cleared on every entry to Login and refilled only when
                    // coming from Register without a saved email.
                    LoginPasswordInput.text = null;

                    if (!string.IsNullOrEmpty(_lastEmail))
                    {
                        LoginEmailInput.text = _lastEmail;

                    } else if (oldState == State.Register && RegisterEmailInput.text.Length > 0)
                    {
                        LoginEmailInput.text = RegisterEmailInput.text;
                        LoginPasswordInput.text = RegisterPasswordInput.text;
                    }

                    LoginPanel.SetActive(true);
                    LoginAskMailButton.gameObject.SetActive(false);
                    break;
                
                case State.Register:
                    // Passwords are kept only when returning from the disclaimer, so Accept
                    // submits what was typed.
                    if (oldState != State.Disclamer)
                    {
                        RegisterPasswordInput.text = null;
                        RegisterRePasswordInput.text = null;
                    }

                    // Email and password typed on Login carry over into the empty register fields.
                    if (oldState == State.Login && LoginEmailInput.text.Length > 0)
                    {
                        RegisterEmailInput.text = LoginEmailInput.text;
                        RegisterPasswordInput.text = LoginPasswordInput.text;
                    }

                    RegisterPanel.SetActive(true);
                    RegisterSubmitButton.onClick.RemoveAllListeners();
                    // Until the disclaimer is accepted, submit opens it; Accept then returns here
                    // and calls Register.
                    RegisterSubmitButton.onClick.AddListener(() =>
                    {
                        if (_disclamerAccepted) Register();
                        else LoginMenuState = State.Disclamer;
                    });

                    break;
                
                case State.Recover:
                    RecoverEmailInput.text = LoginEmailInput.text;

                    RecoverPanel.SetActive(true);

                    CancelButton.gameObject.SetActive(true);
                    CancelButton.onClick.RemoveAllListeners();
                    CancelButton.onClick.AddListener(() => LoginMenuState = State.Login);

                    break;
                
                case State.Resend:
                    ResendEmailInput.text = LoginEmailInput.text;

                    ResendPanel.SetActive(true);

                    CancelButton.gameObject.SetActive(true);
                    CancelButton.onClick.RemoveAllListeners();
                    CancelButton.onClick.AddListener(() => LoginMenuState = State.Login);

                    break;

                case State.Disclamer:
                    DiclamerPanel.SetActive(true);

                    AcceptButton.onClick.RemoveAllListeners();
                    // Register is entered before calling Register(), so the panel is restored with
                    // its passwords, because the old state is Disclamer, and the reply is handled
                    // by the Register branch.
                    AcceptButton.onClick.AddListener(() => { _disclamerAccepted = true; LoginMenuState = State.Register; Register(); });
                    DeclineButton.onClick.RemoveAllListeners();
                    DeclineButton.onClick.AddListener(() => { _disclamerAccepted = false; LoginMenuState = State.Login; });
                    break;

                case State.Avatar:
                    AvatarPanel.SetActive(true);

                    UsernameText.text = Player.Instance.Name;

                    // Stays disabled until an avatar is picked and the city name is long enough;
                    // LoadAvatarButtons reshuffles the choices on every visit.
                    AvatarSubmitButton.interactable = false;
                    
                    CancelButton.gameObject.SetActive(true);
                    CancelButton.onClick.RemoveAllListeners();
                    CancelButton.onClick.AddListener(() => LoginMenuState = State.Login);

                    LoadAvatarButtons();
                    break;
            }
        }

        /// <summary>
        /// Replies are routed by the state current when they arrive. After the switch, any non-Ok
        /// reply deletes the saved email, the message is shown in error or success colour, and the
        /// UI unlocks.
        /// </summary>
        private void OnServerResponse(ServerResponse response)
        {
            switch (LoginMenuState)
            {
                case State.Login:
                    switch (response.code)
                    {
                        case ServerResponseCode.Ok:
                            // update player variables
                            Player.Instance.Id = int.Parse(response.Data["userId"]);
                            Player.Instance.Name = response.Data["userName"];
                            Player.Instance.Email = response.Data["userEmail"];
                            Player.Instance.Avatar = int.Parse(response.Data["userAvatar"]);

                            Player.Instance.AgencyId = int.Parse(response.Data["agencyId"]);
                            Player.Instance.AgencyName = response.Data["agencyName"];

                            // TryParse writes into the field, and the value is kept only on
                            // success; a non-numeric referralId leaves 0.
                            Player.Instance.ReferralId = int.TryParse(response.Data["referralId"], out Player.Instance.ReferralId) ? Player.Instance.ReferralId : 0;
                            Player.Instance.ReferralCode = response.Data["referralCode"];

                            Player.Instance.TokenCode = response.Data["tokenCode"];
                            Player.Instance.NumSponsored = int.Parse(response.Data["numSponsored"]);
                            
                            // save last used email
                            PlayerPrefs.SetString("LastEmail", Player.Instance.Email);

                            // fetch all data for the logged user
                            Database.Instance.FetchAllCityData(Player.Instance.Id);

                            // Analytics - login event
                            AnalyticsEvent.Custom("user_signin", new Dictionary<string, object>
                            {
                                { "user_name", response.Data["userName"] },
                                { "user_email", response.Data["userEmail"] },
                                { "agency_name", response.Data["agencyName"] }
                            });

                            break;

                        // no sent email, need to confirm
                        case ServerResponseCode.NeedMailConfirm:
                            // Reveals the resend button; OnStateChangeAction hides it again on
                            // every entry to Login.
                            LoginAskMailButton.gameObject.SetActive(true);
                            break;
                    }
                    break;
                
                case State.Register:
                    if (response.code == ServerResponseCode.Ok)
                    {
                        // The switch to Login below overrides this with the saved email when one
                        // exists; otherwise it copies the register email and password.
                        LoginEmailInput.text = RegisterEmailInput.text;

                        // Analytics - register event
                        var analyticsValues = new Dictionary<string, object> {
                            { "user_name", response.Data["userName"] },
                            { "user_email", response.Data["userEmail"] },
                        };

                        // referralName is optional in the reply and is added to analytics only
                        // when present.
                        if (response.Data.ContainsKey("referralName"))
                        {
                            analyticsValues["referral_name"] = response.Data["referralName"];
                        }

                        AnalyticsEvent.UserSignup(AuthorizationNetwork.Internal, analyticsValues);

                        LoginMenuState = State.Login;
                    }

                    break;

                case State.Recover:
                    if (response.code == ServerResponseCode.Ok)
                    {
                        LoginMenuState = State.Login;
                    }
                    break;

                case State.Resend:
                    if (response.code == ServerResponseCode.Ok)
                    {
                        LoginMenuState = State.Login;
                    }
                    break;
            }
            
            // Only PlayerPrefs is cleared; _lastEmail in memory keeps its value until the next
            // load.
            if (response.code != ServerResponseCode.Ok)
            {
                PlayerPrefs.DeleteKey("LastEmail");                
            }

            // Runs after any state change above, so the reply text survives the clearing done by
            // OnStateChangeAction.
            DisplayMessage(response.message, response.code != ServerResponseCode.Ok ? ErrorColor : SuccessColor);

            Locked = false;
        }

        /// <summary>
        /// Shuffles sprite indices by sorting on random keys, then gives each button the first
        /// unused index, so no sprite repeats within one call, e.g. 3 sprites shuffled to [2,0,1]
        /// give two buttons sprites 2 and 0. Each button's listeners are replaced with
        /// OnAvatarButtonClick, and the button is re-enabled, undoing the disable left by an
        /// earlier choice.
        /// </summary>
        private void SetupAvatarButtons(IEnumerable<Button> buttons, IList<Sprite> sprites)
        {
            var rnd = new System.Random();
            var indices = Enumerable.Range(0, sprites.Count).OrderBy(r => rnd.Next()).ToList();

            var pickedSprites = new List<int>();

            foreach (var button in buttons)
            {
                foreach (int index in indices)
                {
                    if (pickedSprites.Contains(index))
                        continue;

                    button.transform.GetChild(0).GetComponent<Image>().sprite = sprites[index];
                    pickedSprites.Add(index);
                    
                    break;
                }
                
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(OnAvatarButtonClick);
                button.interactable = true;
            }
        }

        /// <summary>
        /// Checks the untrimmed length, then pushes the city name with the chosen avatar; the
        /// result returns through OnDatabaseDataPushedEvent. Locked is not set here.
        /// </summary>
        public void CharacterSubmit()
        {
            string cityName = CityNameInput.text;

            if (cityName.Length < CityNameMinimumLenght)
            {
                DisplayMessage("Le nom de la ville doit comporter au moins 3 caracteres", ErrorColor);
                return;
            }

            Database.Instance.PushCity(Player.Instance.Id, cityName, Player.Instance.Avatar);
        }

        /// <summary>
        /// Only checks that both fields are non-empty, sends the Md5Sum hex with the
        /// encrypted-password flag, and stays locked until OnServerResponse; a successful reply
        /// continues into the database fetch.
        /// </summary>
        public void Login()
        {
            string email = LoginEmailInput.text;
            string password = LoginPasswordInput.text;

            if (email.Length <= 0 || password.Length <= 0)
            {
                DisplayMessage("Tu dois renseigner ton adresse mail et mot de passe", ErrorColor);
                return;
            }

            var scriptUrl = GameManager.Host + LoginScriptUrl;
            var passwordMd5 = Md5Sum(password);

            Debug.Log("Login to '" + scriptUrl + "' (" + email + ")");
            WWWForm form = new WWWForm();
            form.AddField("btn-login", "1");
            form.AddField("userEmail", email);
            form.AddField("userPass", passwordMd5);
            form.AddField("encrypted-password", "1");

            StartCoroutine(GameManager.Instance.RemoteServer.SendFormCoroutine(scriptUrl, form));
            
            Locked = true;
        }

        /// <summary>
        /// Sends only the email; a successful reply returns to Login.
        /// </summary>
        public void RecoverPassword()
        {
            string scriptUrl = GameManager.Host + RecoverScriptUrl;
            string email = RecoverEmailInput.text;
            if (email.Length <= 0)
            {
                DisplayMessage("Tu dois renseigner ton adresse mail", ErrorColor);
                return;
            }

            Debug.Log("Recover '" + scriptUrl + "' (" + email + ")");
            WWWForm form = new WWWForm();
            form.AddField("btn-submit", "1");
            form.AddField("userEmail", email);

            StartCoroutine(GameManager.Instance.RemoteServer.SendFormCoroutine(scriptUrl, form));

            Locked = true;
        }

        public void LoadAvatarButtons()
        {
            SetupAvatarButtons(AvatarMenButtons, AvatarMenSprites);
            SetupAvatarButtons(AvatarWomenButtons, AvatarWomenSprites);
        }

        /// <summary>
        /// Posts to the registration script with btn-resend in place of btn-signup; the Resend
        /// branch of OnServerResponse returns to Login on success.
        /// </summary>
        public void ResendEmail()
        {
            string scriptUrl = GameManager.Host + RegisterScriptUrl;
            string email = ResendEmailInput.text;
            if (email.Length <= 0)
            {
                DisplayMessage("Tu dois renseigner ton adresse mail", ErrorColor);
                return;
            }
            Debug.Log("Ask new confirmation mail '" + scriptUrl + "' (" + email + ")");
            WWWForm form = new WWWForm();
            form.AddField("btn-resend", "1");
            form.AddField("userEmail", email);

            StartCoroutine(GameManager.Instance.RemoteServer.SendFormCoroutine(scriptUrl, form));

            Locked = true;
        }

        /// <summary>
        /// Sets the flag read by OnDatabaseDataCompleteEvent, so a later data-complete event goes
        /// straight to City.
        /// </summary>
        public void SkipLogin()
        {
            _debugSkipLogin = true;
            GameManager.Instance.FakeLogin();
        }

        /// <summary>
        /// Sets the flag read by OnDatabaseDataCompleteEvent, so a later data-complete event opens
        /// the avatar panel.
        /// </summary>
        public void DebugGotoChar()
        {
            _debugGotoChars = true;
            GameManager.Instance.FakeLogin();
        }
    }
}
