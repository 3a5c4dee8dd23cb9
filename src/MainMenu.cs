/*
 * Pause-style menu panel whose music and sound toggles show the inverse of the matching
 * component's active flag, so a toggle that is on means that audio is off. Show activates the
 * panel, fires the show trigger and resyncs the toggles. Close waits for the hide animation before
 * deactivating, and ExitLevel closes the panel and opens the exit confirmation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    private BackgroundMusic BG;

    [SerializeField]
    private Toggle music;

    [SerializeField]
    private Toggle sound;

    private EffectSound ES;

    private Animator animator;

    private static readonly int hashShow = Animator.StringToHash("show");
    private static readonly int hashHide = Animator.StringToHash("hide");

    protected void Awake()
    {
        BG = GlobalCacheFinder.FindObjectOfType<BackgroundMusic>();
        ES = GlobalCacheFinder.FindObjectOfType<EffectSound>();
        // Inverted mapping: the toggle is on when the component's active flag is false.
        music.isOn = !BG.active;
        sound.isOn = !ES.active;
        animator = gameObject.GetComponent<Animator>();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        animator.SetTrigger(hashShow);
        music.isOn = !BG.active;
        sound.isOn = !ES.active;
    }

    public void Close()
    {
        StartCoroutine(Hiding());
    }

    private IEnumerator Hiding()
    {
        animator.SetTrigger(hashHide);
        // The wait is on layer 0; the object stays active until the Animator reaches
        // mainMenuHidden.
        yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("mainMenuHidden"));
        gameObject.SetActive(false);
    }

    public void ExitLevel()
    {
        Close();
        UIManager.UI<ConfirmExitLevel>().Show();
    }

    public void changeActiveMusic()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        // Same inversion as in Awake, so switching the toggle on sets active to false.
        BG.active = !music.isOn;
    }

    public void changeActiveSound()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        ES.active = !sound.isOn;
    }
}
