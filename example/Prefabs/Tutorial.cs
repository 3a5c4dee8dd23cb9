// The level tutorial and the level log. TutorialWindow: the video (its player drawing into a raw image), the step's
// text and the close button, over a shade that DynamicMaskTexture dims all around a clear hole where the window's
// frame sits. The level scene keeps the level log (GameLog) and the frame-rate meter it samples (HUDFPS).
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    public static class Tutorials
    {
        public static void RegisterAssets()
        {
            Make.Prefab("windows/TutorialWindow", () =>
            {
                var go = Make.Obj("TutorialWindow", null, typeof(RectTransform), typeof(CanvasGroup));
                go.SetActive(false);
                Make.Animator(go, Make.WindowAnimator());
                var window = go.AddComponent<TutorialWindow>();
                // The shade spans the level's view (9 × 16 units); the hole is the frame's place.
                var mask = Make.Image("Mask", Make.Image("Shade", go.transform).transform);
                mask.rectTransform.sizeDelta = new Vector2(9, 16);
                mask.gameObject.AddComponent<DynamicMaskTexture>();
                var hole = Make.Image("Hole", mask.transform);
                hole.rectTransform.sizeDelta = new Vector2(4.5f, 3f);
                hole.gameObject.AddComponent<DynamicMaskHole>();
                var top = Make.Obj("Frame", go.transform, typeof(RectTransform));
                var video = Make.Obj("Video", top.transform, typeof(RectTransform), typeof(RawImage), typeof(VideoPlayer));
                Make.Set(window, ("player", video.GetComponent<VideoPlayer>()), ("image", video.GetComponent<RawImage>()),
                    ("text", Make.Text("Text", top.transform)), ("top", top.GetComponent<RectTransform>()),
                    ("close", Make.Button("Close", top.transform, window, "Close")));
                return go;
            });
        }

        public static void BuildLevelPart(Transform canvas)
        {
            var log = Make.Obj("GameLog", null, typeof(HUDFPS));
            log.AddComponent(typeof(HUDFPS).Assembly.GetType("GameLog"));
        }
    }
}
