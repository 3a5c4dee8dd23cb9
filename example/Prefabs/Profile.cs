// The e-mail account window of the room (LorvinoProfile with its Login and Create/edit panels) and the room's
// button that opens it, built as the editor would: fields set, inputs and buttons wired to the panels' methods.
using profileUI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Everything here is built straight into the room's canvas, with no prefab. Each panel's
    /// fields are set from objects created in the same method.
    /// </summary>
    public static class Profile
    {
        public static void BuildRoomPart(Transform canvas)
        {
            // The window and both of its panels start inactive.
            var window = Make.Obj("LorvinoProfile", canvas, typeof(RectTransform));
            window.SetActive(false);
            Make.Animator(window, Make.WindowAnimator());
            var profile = window.AddComponent<LorvinoProfile>();
            var t = window.transform;
            Make.Text("Title", t, "Profile");
            Make.Button("Close", t, profile, "Close");

            var login = Make.Obj("Login", t, typeof(RectTransform));
            login.SetActive(false);
            var l = login.AddComponent<Login>();
            // Login's inputs are made with check false, so unlike the Create form they have no
            // Check mark. The field names "parrent" and "inputEmail" must match the component's
            // fields exactly.
            Make.Set(l, ("inputEmail", Input("Email", login.transform, l, false)), ("inputPassword", Input("Password", login.transform, l, false)),
                ("login", Make.Button("SignIn", login.transform, l, "SignIn")), ("parrent", profile));
            // The CreateAccount button is wired to "CreateUser" but is not stored in any of
            // Login's fields.
            Make.Button("CreateAccount", login.transform, l, "CreateUser");

            var create = Make.Obj("Create", t, typeof(RectTransform));
            create.SetActive(false);
            var c = create.AddComponent<Create>();
            var ct = create.transform;
            var rules = Make.Obj("Rules", ct, typeof(RectTransform));
            Make.Button("Terms", rules.transform, profile, "OpenRules");
            var accept = Make.Toggle("Accept", rules.transform, true);
            // The Accept toggle reports its changes to the same "ChangeValue" method that every
            // input on the Create panel is wired to.
            accept.onValueChanged.AddPersistentListener(c, "ChangeValue");
            var savePanel = Make.Obj("SavePanel", ct, typeof(RectTransform));
            Make.Button("Logout", savePanel.transform, c, "Disconnect");
            // Four inputs go to Create with check true, so each one carries an inactive Check
            // image. The "email" and "password" fields start as empty strings.
            Make.Set(c, ("nickname", Input("Nickname", ct, c, true)), ("inputEmail", Input("Email", ct, c, true)),
                ("inputPassword", Input("Password", ct, c, true)), ("confirmPassword", Input("Confirm", ct, c, true)),
                ("accept", accept), ("avatar", Avatars(ct)), ("rules", rules), ("savePanel", savePanel), ("parrent", profile),
                ("registration", FormButton("Registration", ct, c, "StartCoroutine", "NewUserRegistration")),
                ("saveButton", FormButton("Save", savePanel.transform, c, "Save")), ("email", ""), ("password", ""));

            // Disabled carries its own Image and starts inactive. LorvinoProfile gets it as
            // disableGo, next to the two panels.
            var disabled = Make.Obj("Disabled", t, typeof(RectTransform), typeof(Image));
            disabled.SetActive(false);
            Make.Set(profile, ("login", login), ("createEdit", create), ("disableGo", disabled));

            // The profile button is a child of the canvas, not of the window. An inactive parent
            // would disable it, so this placement keeps it usable while the window is hidden.
            Make.Button("ProfileButton", canvas, profile, "Show");
        }

        /// <summary>A text input whose edits call the panel's ChangeValue; the create form's inputs carry a Check mark.</summary>
        static InputField Input(string name, Transform parent, MonoBehaviour panel, bool check)
        {
            var field = Make.Obj(name, parent, typeof(RectTransform)).AddComponent<InputField>();
            field.onValueChanged.AddPersistentListener(panel, "ChangeValue");
            Make.Text("Label", field.transform, name);
            // The Check mark is created inactive. Only the create form's inputs have one.
            if (check) Make.Image("Check", field.transform).gameObject.SetActive(false);
            return field;
        }

        /// <summary>
        /// FormButton is used only for the buttons that Create keeps in fields. They get a
        /// CanvasGroup, Shadow, BetterOutline and a text label, which the plain Make.Button buttons
        /// do not.
        /// </summary>
        static Button FormButton(string name, Transform parent, MonoBehaviour panel, string method, string argument = null)
        {
            var b = Make.Button(name, parent, panel, method, argument);
            b.gameObject.AddComponent<CanvasGroup>();
            b.gameObject.AddComponent<Shadow>();
            b.gameObject.AddComponent<BetterOutline>();
            Make.Text("Label", b.transform, name);
            return b;
        }

        /// <summary>The avatar picker: a scroll view whose items are made from a prefab with a "scale" animation.</summary>
        static SelectAvatar Avatars(Transform parent)
        {
            var item = Host.BuildAsset(() =>
            {
                var go = Make.Obj("AvatarItem", null, typeof(RectTransform), typeof(Image));
                // The item switches between small and big through the "scale" parameter, with 0.2
                // for each state.
                Make.Animator(go, new AnimatorController().State("small", 0.2f, "!scale").State("big", 0.2f, "scale"));
                return go;
            });
            var go = Make.Obj("Avatar", parent, typeof(RectTransform));
            var scroll = go.AddComponent<ScrollRect>();
            // The scroll view's content is a child called "Content" under the Avatar object.
            scroll.content = Make.Obj("Content", go.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            var select = go.AddComponent<SelectAvatar>();
            // Scrolling reports to SelectAvatar's "OnScroll". SelectAvatar gets a default width of
            // 100 and the item asset to make its entries from.
            scroll.onValueChanged.AddPersistentListener(select, "OnScroll");
            return Make.Set(select, ("WidthAvatarDefault", 100f), ("AvatarPrefab", item));
        }
    }
}
