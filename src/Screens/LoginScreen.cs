/*
 * Builds the login screen in code: a cinematic camera aimed at an end marker, an event system, and
 * a canvas holding a LoginMenuController. The canvas stays inactive until the controller has every
 * panel, field, button, sprite and colour it uses. Only the login and debug panels start visible;
 * the register, disclaimer, recover, resend and avatar panels start hidden. Login, recover,
 * resend, avatar submit and the two debug buttons are wired here. The register, disclaimer,
 * cancel, avatar choice and panel-switching buttons get no listener here.
 */
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// Builds the login screen as its scene would hold it: the cinematic camera gliding behind it, the
    /// event system, and the menu with its panels, fields and buttons.
    /// </summary>
    public static class LoginScreen
    {
        public static void Build()
        {
            // A bare transform handed to the camera script as EndCinematic, 20 up and 30 back,
            // tilted 30 degrees.
            var end = UiFactory.Node("CinematicEnd", null);
            end.transform.position = new Vector3(0, 20, -30);
            end.transform.rotation = Quaternion.Euler(30, 0, 0);
            var camera = UiFactory.Node("CinematicCamera", null);
            // The MainCamera tag is what Camera.main looks for.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // Starts higher and farther back than the end marker, 60 up and 90 back, tilted 45
            // degrees.
            camera.transform.position = new Vector3(0, 60, -90);
            camera.transform.rotation = Quaternion.Euler(45, 0, 0);
            camera.AddComponent<CinematicCamScript>().EndCinematic = end;

            // The screen builds its own event system, because clearing a screen destroys every
            // untagged object, the previous event system included.
            UiFactory.Node("EventSystem", null).AddComponent<EventSystem>();

            // Built inactive so that Awake finds every field set.
            var canvas = UiFactory.Node("LoginCanvas", null, false);
            canvas.AddComponent<Canvas>();
            var menu = canvas.AddComponent<LoginMenuController>();
            var root = canvas.transform;

            // Created active, unlike the panels below, which pass false and start hidden.
            menu.LoginPanel = UiFactory.Node("LoginPanel", root);
            var panel = menu.LoginPanel.transform;
            UiFactory.Label("LoginTitle", panel, "Connexion");
            menu.LoginEmailInput = UiFactory.Field("LoginEmail", panel, InputField.ContentType.EmailAddress);
            // The password content type masks the typed text.
            menu.LoginPasswordInput = UiFactory.Field("LoginPassword", panel, InputField.ContentType.Password);
            menu.LoginSubmitButton = UiFactory.Button("LoginSubmit", panel, menu.Login);
            menu.LoginAskMailButton = UiFactory.Button("LoginAskMail", panel);
            menu.LoginToRegisterButton = UiFactory.Button("LoginToRegister", panel);
            menu.LoginToRecoverButton = UiFactory.Button("LoginToRecover", panel);

            menu.RegisterPanel = UiFactory.Node("RegisterPanel", root, false);
            panel = menu.RegisterPanel.transform;
            UiFactory.Label("RegisterTitle", panel, "Inscription");
            menu.RegisterEmailInput = UiFactory.Field("RegisterEmail", panel, InputField.ContentType.EmailAddress);
            menu.RegisterUsernameInput = UiFactory.Field("RegisterUsername", panel);
            menu.RegisterReferralInput = UiFactory.Field("RegisterReferral", panel);
            menu.RegisterPasswordInput = UiFactory.Field("RegisterPassword", panel, InputField.ContentType.Password);
            menu.RegisterRePasswordInput = UiFactory.Field("RegisterRePassword", panel, InputField.ContentType.Password);
            menu.RegisterSubmitButton = UiFactory.Button("RegisterSubmit", panel);
            menu.RegisterToLoginButton = UiFactory.Button("RegisterToLogin", panel);

            menu.DiclamerPanel = UiFactory.Node("DisclamerPanel", root, false);
            panel = menu.DiclamerPanel.transform;
            UiFactory.Label("DisclamerText", panel, "Acceptes-tu les conditions d'utilisation ?");
            menu.AcceptButton = UiFactory.Button("DisclamerAccept", panel);
            menu.DeclineButton = UiFactory.Button("DisclamerDecline", panel);

            menu.RecoverPanel = UiFactory.Node("RecoverPanel", root, false);
            panel = menu.RecoverPanel.transform;
            UiFactory.Label("RecoverTitle", panel, "Mot de passe oublié");
            menu.RecoverEmailInput = UiFactory.Field("RecoverEmail", panel, InputField.ContentType.EmailAddress);
            menu.RecoverSubmitButton = UiFactory.Button("RecoverSubmit", panel, menu.RecoverPassword);

            menu.ResendPanel = UiFactory.Node("ResendPanel", root, false);
            panel = menu.ResendPanel.transform;
            UiFactory.Label("ResendTitle", panel, "Renvoyer le mail de confirmation");
            menu.ResendEmailInput = UiFactory.Field("ResendEmail", panel, InputField.ContentType.EmailAddress);
            menu.ResendSubmitButton = UiFactory.Button("ResendSubmit", panel, menu.ResendEmail);

            menu.AvatarPanel = UiFactory.Node("AvatarPanel", root, false);
            panel = menu.AvatarPanel.transform;
            UiFactory.Label("AvatarTitle", panel, "Choisis ton avatar et nomme ta ville");
            menu.UsernameText = UiFactory.Label("AvatarUsername", panel);
            menu.AvatarImage = UiFactory.Picture("Avatar", panel);
            menu.AvatarImage.gameObject.AddComponent<Outline>();
            // Buttons and sprites share one index per avatar: three men and three women.
            menu.AvatarMenButtons = new Button[3];
            menu.AvatarWomenButtons = new Button[3];
            menu.AvatarMenSprites = new Sprite[3];
            menu.AvatarWomenSprites = new Sprite[3];
            for (int i = 0; i < 3; i++)
            {
                menu.AvatarMenButtons[i] = UiFactory.Button("AvatarMen" + (i + 1), panel);
                UiFactory.Picture("AvatarMen" + (i + 1) + "Picture", menu.AvatarMenButtons[i].transform);
                menu.AvatarWomenButtons[i] = UiFactory.Button("AvatarWomen" + (i + 1), panel);
                UiFactory.Picture("AvatarWomen" + (i + 1) + "Picture", menu.AvatarWomenButtons[i].transform);
                // Avatar ids are read from the two last digits of the sprite names.
                menu.AvatarMenSprites[i] = UiFactory.BlankSprite("AvatarMen0" + (i + 1));
                menu.AvatarWomenSprites[i] = UiFactory.BlankSprite("AvatarWomen0" + (i + 4));
            }
            menu.CityNameInput = UiFactory.Field("CityName", panel);
            menu.AvatarSubmitButton = UiFactory.Button("AvatarSubmit", panel, menu.CharacterSubmit);

            // The cancel button and the message label hang from the canvas itself, outside every
            // panel, so switching panels does not hide them.
            menu.CancelButton = UiFactory.Button("Cancel", root);
            menu.MessageText = UiFactory.Label("Message", root);
            menu.SuccessColor = Color.green;
            menu.ErrorColor = Color.red;
            // Orange: full red, half green.
            menu.WarningColor = new Color(1f, 0.5f, 0f);

            // Created active, so both debug shortcuts show as soon as the canvas is activated.
            menu.DebugPanel = UiFactory.Node("DebugPanel", root);
            UiFactory.Button("DebugSkipLogin", menu.DebugPanel.transform, menu.SkipLogin);
            UiFactory.Button("DebugGotoChar", menu.DebugPanel.transform, menu.DebugGotoChar);

            canvas.SetActive(true);
        }
    }
}
