// The rating prompt (RateApp): five stars, the feedback form its animator shows (for 3 stars or fewer), the rate and
// close buttons.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Rate
    {
        public static void RegisterAssets()
        {
            Make.Prefab("windows/RateApp", () =>
            {
                // The root gets a CanvasGroup next to its RectTransform and starts inactive like
                // the other windows.
                var go = Make.Obj("RateApp", null, typeof(RectTransform), typeof(CanvasGroup));
                go.SetActive(false);
                Make.Animator(go, Make.WindowAnimator());
                var window = go.AddComponent<RateApp>();
                Make.Text("Title", go.transform, "Do you like the game? Rate it!");
                var stars = new Image[5];
                for (int i = 0; i < stars.Length; i++)
                {
                    stars[i] = Make.Image("Star" + (i + 1), go.transform);
                    // Each star image gets a Button, but no handler is attached here. RateApp
                    // receives the images through starsBtn, in order from Star1 to Star5.
                    stars[i].gameObject.AddComponent<Button>();
                }
                var form = Make.Obj("Form", go.transform, typeof(RectTransform));
                // The form moves between Hidden and Shown on the "showForm" parameter. Its Panel
                // child, which holds the label and feedback input, is created inactive.
                Make.Animator(form, new AnimatorController().State("Hidden", 0.1f, "!showForm").State("Shown", 0.3f, "showForm").Shows("Panel"));
                var panel = Make.Obj("Panel", form.transform, typeof(RectTransform)).transform;
                panel.gameObject.SetActive(false);
                Make.Text("Label", panel, "Tell us what we could do better");
                var feedback = Make.Obj("Feedback", panel, typeof(RectTransform)).AddComponent<InputField>();
                // The Rate button calls "GotoAppStore" and is kept in the "main" field. Close is
                // only wired, not stored.
                var main = Make.Button("Rate", go.transform, window, "GotoAppStore");
                Make.Text("Label", main.transform, "Rate");
                Make.Button("Close", go.transform, window, "Close");
                // animForm takes the Animator that Make.Animator added to the form a few lines
                // above.
                Make.Set(window, ("starsBtn", stars), ("animForm", form.GetComponent<Animator>()), ("feedback", feedback), ("main", main));
                return go;
            });
        }
    }
}
