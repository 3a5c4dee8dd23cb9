/*
 * Profile create and edit form. OnEnable fills the fields from pending values set by
 * LorvinoProfile.OpenCreateUser or from UserPrefs, selects the stored avatar, chooses between the
 * registration layout and the save layout by whether an email is stored, and then validates.
 * ChangeValue runs all four field checks, each of which shows its own "Check" mark, and enables or
 * greys out the registration and save buttons together. Save writes the fields to UserPrefs,
 * clears the pending values and closes the parent window. NewUserRegistration first checks the
 * email with the server and saves only on VALID.
 */
using Net;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace profileUI
{
    public class Create : MonoBehaviour
    {
        [SerializeField]
        InputField nickname;
        [SerializeField]
        Toggle accept;
        [SerializeField]
        Button registration;
        [SerializeField]
        SelectAvatar avatar;
        [SerializeField]
        InputField inputEmail;
        [SerializeField]
        InputField inputPassword;
        [SerializeField]
        LorvinoProfile parrent;
        [SerializeField]
        InputField confirmPassword;
        [SerializeField]
        GameObject rules;
        [SerializeField]
        Button saveButton;
        [SerializeField]
        GameObject savePanel;

        [ReadOnly]
        public string email;
        [ReadOnly]
        public string password;

        void OnEnable()
        {
            // A pending email from OpenCreateUser takes priority. The stored nickname is prefilled
            // only when the stored email is used.
            if (email != string.Empty)
                inputEmail.text = email;
            else
            {
                inputEmail.text = UserPrefs.email;
                nickname.text = UserPrefs.name;
            }

            confirmPassword.text = string.Empty;
            if (password != string.Empty)
                inputPassword.text = password;
            else
                inputPassword.text = string.Empty;

            // Resetting to 0 first means an avatar string that does not parse selects the first
            // avatar.
            avatar.currentIndex = 0;

            // This reverses Save, which stores LOCAL_PREFIX followed by the index. The prefix plus
            // "3" yields 3.
            string select = UserPrefs.avatar.Length > 0 ? UserPrefs.avatar.Substring(AvatarLoader.LOCAL_PREFIX.Length, UserPrefs.avatar.Length - AvatarLoader.LOCAL_PREFIX.Length) : string.Empty;
            int result = 0;
            if (Int32.TryParse(select, out result))
                avatar.currentIndex = result;

            // With no stored email, the form acts as registration: the rules and the registration
            // button show and the save panel hides. With an email stored, the reverse holds.
            rules.SetActive(UserPrefs.email == string.Empty);
            registration.gameObject.SetActive(UserPrefs.email == string.Empty);

            savePanel.SetActive(UserPrefs.email != string.Empty);

            // Validating here makes the buttons and marks match the prefilled values at once.
            ChangeValue();
        }

        public void Save()
        {
            UserPrefs.email = inputEmail.text;
            // An empty password field keeps the stored password, so editing other fields does not
            // erase it.
            if (inputPassword.text.Length > 0)
                UserPrefs.password = inputPassword.text;
            UserPrefs.name = nickname.text;
            UserPrefs.avatar = AvatarLoader.LOCAL_PREFIX + avatar.currentIndex;
            new OpLogConnector.LoginOpLog("LORVINO", "settings").Save(true, true);

            // The pending values are cleared so that the next OnEnable reads from UserPrefs.
            email = string.Empty;
            password = string.Empty;

            parrent.Close();
        }

        public void Disconnect()
        {
            UserPrefs.email = string.Empty;
            UserPrefs.password = string.Empty;
            // With the email cleared, the next LorvinoProfile.Show opens the login panel.
            parrent.Close();
        }

        IEnumerator NewUserRegistration()
        {
            // If the callback never fires, the default of NETWORK_PROBLEM reports a connection
            // failure.
            ProfileConnector.CheckEmailResult res = ProfileConnector.CheckEmailResult.NETWORK_PROBLEM;
            yield return ProfileConnector.CheckEmail(inputEmail.text, (r) => res = r);

            if (res == ProfileConnector.CheckEmailResult.NETWORK_PROBLEM)
            {
                UIManager.UI<Confirmation>().Message("Error", "Connection failed. Please try again later!");
                yield break;
            }
            else if (res == ProfileConnector.CheckEmailResult.IN_USE)
            {
                UIManager.UI<Confirmation>().Message("Error", "Email in use");
                yield break;
            }
            else if (res == ProfileConnector.CheckEmailResult.VALID)
            {
                // Rerunning OnEnable refreshes the fields and switches to the edit layout, since
                // UserPrefs.email is now set. A result not handled above does nothing.
                this.Save();

                OnEnable();
            }
        }

        public void ChangeValue()
        {
            bool add = true;
            // Each check comes before && add so that all four run and update their marks even
            // after one fails. Writing add && Check() would skip the later checks.
            add = CheckEmail() && add;
            add = CheckPassword() && add;
            add = CheckConfirmPassword() && add;
            add = CheckNickname() && add;

            if (add)
            {
                registration.GetComponent<CanvasGroup>().alpha = 1;
                registration.interactable = true;
                registration.GetComponentInChildren<Shadow>().enabled = true;
                registration.GetComponentInChildren<BetterOutline>().enabled = true;

                saveButton.GetComponent<CanvasGroup>().alpha = 1;
                saveButton.interactable = true;
                saveButton.GetComponentInChildren<Shadow>().enabled = true;
                saveButton.GetComponentInChildren<BetterOutline>().enabled = true;
            }
            else
            {
                registration.GetComponent<CanvasGroup>().alpha = 0.5f;
                registration.interactable = false;
                registration.GetComponentInChildren<Shadow>().enabled = false;
                registration.GetComponentInChildren<BetterOutline>().enabled = false;

                saveButton.GetComponent<CanvasGroup>().alpha = 0.5f;
                saveButton.interactable = false;
                saveButton.GetComponentInChildren<Shadow>().enabled = false;
                saveButton.GetComponentInChildren<BetterOutline>().enabled = false;
            }
        }

        bool CheckEmail()
        {
            bool result = Login.IsEmail(inputEmail.text);
            inputEmail.transform.Find("Check").gameObject.SetActive(result);
            return result;
        }

        bool CheckPassword()
        {
            bool result = true;

            // The password is optional when both the field and the pending password are empty.
            // Otherwise it needs 4 to 16 characters, so "abc" fails and "abcd" passes.
            if (password.Length > 0 || inputPassword.text.Length > 0)
                result = inputPassword.text.Length >= 4 && inputPassword.text.Length <= 16;

            inputPassword.transform.Find("Check").gameObject.SetActive(result);
            return result;
        }

        bool CheckConfirmPassword()
        {
            // Calling CheckPassword again re-sets the password mark. When the password is optional
            // and both fields are empty, "" equals "" and the check passes.
            bool result = CheckPassword() && confirmPassword.text == inputPassword.text;
            confirmPassword.transform.Find("Check").gameObject.SetActive(result);
            return result;
        }

        bool CheckNickname()
        {
            bool result = nickname.text.Length > 0;
            nickname.transform.Find("Check").gameObject.SetActive(result);
            // The mark reflects the nickname alone, but the form is valid only if the accept
            // toggle is also on.
            return accept.isOn && result;
        }
    }
}
