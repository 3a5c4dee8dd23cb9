/*
 * Modal window that plays a tutorial step's video with localized text. All instances share one
 * 512x512 RenderTexture, created once and used by both the VideoPlayer and the RawImage. Show
 * clears that texture, sizes the panel to the clip's aspect ratio, and starts playback only after
 * the "Show" animation state ends. The close button stays disabled until then.
 */
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TutorialWindow : ShadeWindow {
    public VideoPlayer player;
    public RawImage image;
    public Text text;
    public RectTransform top;
    public Button close;

    const float BORDERS = 120;
    static RenderTexture texture;

    protected override void Awake() {
        base.Awake();
        if (texture == null) {
            texture = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        }
        image.texture = texture;
        player.targetTexture = texture;
    }

    public void Show(TutorialConfig.Step cfg) {
        base.Show();

        var t = RenderTexture.active;
        // Clears the shared texture to black and then restores the previous render target, so the
        // last frame of an earlier clip never shows.
        Graphics.SetRenderTarget(texture);
        GL.Clear(true, true, Color.black);
        Graphics.SetRenderTarget(t);

        player.clip = cfg.videoClip;
        // Height is BORDERS plus the inner width scaled by the clip's aspect. Width 800 with a
        // 1280x720 clip gives 120 + 680 * 720 / 1280 = 502.5.
        top.sizeDelta = new Vector3(cfg.width, BORDERS + (cfg.width - BORDERS) * cfg.videoClip.height / cfg.videoClip.width);
        text.text = LEManager.GetLocString(cfg.LeKey);
        close.interactable = false;
        StartCoroutine(BlockWaitPlayUnblockButton());
    }

    System.Collections.IEnumerator BlockWaitPlayUnblockButton() {
        yield return new WaitUntil(() => !anim.GetCurrentAnimatorStateInfo(0).IsName("Show"));
        player.Play();
        close.interactable = true;
    }

    public override void Close() {
        player.Stop();
        base.Close();
    }

    protected override void OnEnable() {
        // The flag stays true only while the window is enabled.
        DefaultSettings.ignoreDownFps = true;
        base.OnEnable();
    }

    protected override void OnDisable() {
        DefaultSettings.ignoreDownFps = false;
        base.OnDisable();
    }
}
