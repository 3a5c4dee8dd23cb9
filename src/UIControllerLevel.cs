/*
 * Level-scene UI controller. It reacts to broadcast events for level start and social connect or
 * disconnect, and handles the Escape key. Escape goes to the topmost active child window through
 * its Back method. When no such window is found, it opens the exit-level confirmation.
 */
using System.Collections;
using System.Linq;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIControllerLevel : MonoBehaviour {

  private HeroMode heroMode;

  void Awake() {
    // Each name passed here must match a method on this object for the broadcast to reach it.
    Broadcaster.Subscribe(gameObject, nameof(StartLevel), nameof(OpenFBConnect), nameof(OpenDisconnect));
    UIManager.UI<WOWSystem>();
    heroMode = GlobalCacheFinder.FindObjectOfType<HeroMode>();
  }

  IEnumerator OnApplicationPause(bool pauseStatus) {
    if (!SceneManager.GetActiveScene().name.Equals("level")) yield break;
    if (pauseStatus) yield break;
  }

  void StartLevel() {
    // Shows the base UI by setting its "show" animator flag.
    GlobalCacheFinder.GetComponentCached<Animator>(GameObject.Find("/BaseUI")).SetBool("show", true);
  }

  public void OpenFBConnect() {
    StartCoroutine(fbConnectProcess());
  }

  public void OpenDisconnect() {
    StartCoroutine(fbDisconnectProcess());
  }

  IEnumerator fbConnectProcess() {
    yield return GlobalCacheFinder.FindObjectOfType<Net.ProfileConnector>().SocialConnect("level");
  }

  IEnumerator fbDisconnectProcess() {
    yield return GlobalCacheFinder.FindObjectOfType<Net.ProfileConnector>().SocialDisconnect();
  }

  public void OpenMainMenu() {
    UIManager.UI<MainMenu>().Show();
  }

  void Update() {
    if (Input.GetKeyDown(KeyCode.Escape) && !heroMode.activated) {
      try {
        // Children are reversed so the last active sibling, drawn on top, is tried first. First
        // throws when none has a ShadeWindow.
        var shade = transform.Cast<Transform>().Where(i => i.gameObject.activeSelf).Reverse()
          .Select(GlobalCacheFinder.GetComponentCached<ShadeWindow>).Where(i => i != null).First();
        shade.Back();
      } catch {
        // Any exception in the lookup or in Back lands here and opens the exit confirmation.
        UIManager.UI<ConfirmExitLevel>().Show();
      }
    }
  }
}
