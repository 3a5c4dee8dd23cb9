using System.Collections;
using System.Text.RegularExpressions;
using LocalizationEditor;
using Net;
using UnityEngine;
using UnityEngine.UI;

namespace profileUI
{
    /// <summary>
    /// Login panel of the profile window: logs into an e-mail account, whose progress then replaces the local
    /// one, or hands the typed e-mail and password to the create panel for a new account.
    /// </summary>
    public class Login : MonoBehaviour
    {
        static readonly Regex EMAIL = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        [SerializeField]
        InputField inputEmail;
        [SerializeField]
        InputField inputPassword;
        [SerializeField]
        Button login;
        [SerializeField]
        LorvinoProfile parrent;

        /// <summary>
        /// One @, no spaces, and a dot in the domain: "a@b.c".
        /// </summary>
        public static bool IsEmail(string text)
        {
            return text != null && EMAIL.IsMatch(text);
        }

        void OnEnable()
        {
            inputPassword.text = string.Empty;
            ChangeValue();
        }

        public void ChangeValue()
        {
            login.interactable = IsEmail(inputEmail.text) && inputPassword.text.Length > 0;
        }

        public void SignIn()
        {
            if (login.interactable)
                StartCoroutine(SigningIn());
        }

        public void CreateUser()
        {
            parrent.OpenCreateUser(inputEmail.text, inputPassword.text);
        }

        /// <summary>
        /// The login runs on the connector, so it finishes even if the player cancels the wait.
        /// </summary>
        IEnumerator SigningIn()
        {
            bool? result = null;
            var cancelled = false;
            var connector = GlobalCacheFinder.FindObjectOfType<ProfileConnector>();
            connector.StartCoroutine(connector.EmailLogin(inputEmail.text, inputPassword.text, r => result = r));
            UIManager.UI<Waiting>().Show("Waiting/Server", 5f, new WaitUntil(() => result.HasValue), ok => cancelled = !ok);
            yield return new WaitUntil(() => result.HasValue || cancelled);
            if (result == true)
                parrent.Close();
            else if (!cancelled)
                UIManager.UI<Confirmation>().Message(LEManager.GetLocString("Login/failed/title"),
                    LEManager.GetLocString("Login/failed/desc"));
        }
    }
}
