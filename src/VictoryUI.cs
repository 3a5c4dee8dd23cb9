/*
 * Victory screen. Show fills in the coin total, starts the "show" animation and plays the win
 * sound. A NonDrawingGraphic blocks input until the animator reaches the "Victory" state. Tapping
 * goes through the subscribe notification before switching scenes.
 */
using UnityEngine;
using UnityEngine.UI;


public class VictoryUI : MonoBehaviour {
  private readonly int hashShow = Animator.StringToHash("show");

  [SerializeField]
  private Text coinCount = null;

  private Animator animator = null;
  private NonDrawingGraphic blocker;

  void Awake() {
    animator = gameObject.GetComponent<Animator>();
    blocker = gameObject.GetComponent<NonDrawingGraphic>();
  }

  public void Block() {
    // Block enables the blocker; it is disabled again only by the coroutine started in Show.
    blocker.enabled = true;
  }

  public void Show() {
    var cc = GlobalCacheFinder.FindObjectOfType<CoinCollector>();
    coinCount.text = cc.CoinCount.ToString();
    animator.SetTrigger(hashShow);
    Broadcaster.Broadcast("PlayOneShot", "youWin");
    StartCoroutine(DisableBlocker());
  }

  private System.Collections.IEnumerator DisableBlocker() {
    yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Victory"));
    blocker.enabled = false;
  }

  public void Tapped() {
    UIManager.UI<SubscribeNotification>().ShowAndCallback(delegate {
      // Scene switching runs only in the notification's callback.
      SceneSwitch.SwitchWithSplashAndUnload("levelSplash", "room");
    });
  }
}
