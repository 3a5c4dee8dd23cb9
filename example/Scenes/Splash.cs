// The splash scene (the first scene: the managers that live through every scene) and the levelSplash scene
// (the curtain shown while scenes switch).
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Each method fills one scene with its objects; only the splash builder creates the Managers
    /// and Sounds objects.
    /// </summary>
    public static class SplashScenes
    {
        public static void BuildSplash()
        {
            Make.Add<Initializer>("Initializer");
            // Managers gets an AudioSource first, then one component for each type in the array
            // below, added in array order.
            var managers = Make.Obj("Managers", null, typeof(AudioSource));
            foreach (var type in new[]
            {
                typeof(Net.OpLogConnector), typeof(Net.ProfileConnector), typeof(Net.PatchConnector), typeof(PricingConnector),
                typeof(Net.FriendConnector), typeof(FacebookConnector), typeof(Net.RemoteNotifier), typeof(Purchaser),
                typeof(RecoveryController), typeof(LoaderCmap), typeof(SingletonObject),
            })
                managers.AddComponent(type);
            // EffectSound requires an AudioSource, so the AudioSource is listed before it.
            Make.Obj("Sounds", null, typeof(AudioSource), typeof(EffectSound), typeof(SingletonObject));
            Music.Track();
            var canvas = Make.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas));
            Make.Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
            var fb = Make.Button("FB", canvas.transform);
            // The FB button is made first so that Splash can receive it as its fbConnect value.
            Make.Add<Splash>("Splash", canvas.transform, ("fbConnect", fb));
        }

        public static void BuildLevelSplash()
        {
            var curtain = Make.Obj("Curtain", null, typeof(RectTransform), typeof(Canvas));
            // There are two states, hide and show, each given 0.5 and the conditions "!show" and
            // "show".
            Make.Animator(curtain, new AnimatorController().State("hide", 0.5f, "!show").State("show", 0.5f, "show"));
            Make.Image("Tip", curtain.transform);
        }
    }
}
