/*
 * Profile window that switches between a login panel and the create/edit form. Show opens login
 * when no email is stored and the form otherwise. OpenCreateUser passes pending credentials to
 * Create before activating it. Every reset hides disableGo, which Disabled and Actived toggle.
 */
using UnityEngine;

namespace profileUI
{
    public class LorvinoProfile : ShadeWindow
    {
        [SerializeField]
        GameObject login;
        [SerializeField]
        GameObject createEdit;
        [SerializeField]
        GameObject disableGo;

        public void Disabled() {
            disableGo.SetActive(true);
        }

        public void Actived() {
            disableGo.SetActive(false);
        }

        void resetState() {
            disableGo.SetActive(false);
            createEdit.SetActive(false);
            login.SetActive(false);
        }

        public override void Show()
        {
            resetState();
            login.SetActive(UserPrefs.email == string.Empty);
            createEdit.SetActive(!login.activeSelf);
            base.Show();
        }

        public void OpenCreateUser(string email, string password)
        {
            resetState();
            // These values must be set before SetActive(true). resetState has just deactivated the
            // form, so activating it runs Create.OnEnable, which reads them.
            createEdit.GetComponent<Create>().email = email;
            createEdit.GetComponent<Create>().password = password;
            createEdit.SetActive(true);
        }

        public void OpenRules()
        {
            Application.OpenURL("http://lorvino.com/terms");
        }
    }
}
