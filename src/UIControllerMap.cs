/*
 * Root controller of the room UI. On start and on resume it auto-claims a pending gift or shows
 * the rate prompt. It runs the social connect and disconnect flows on broadcast signals. It also
 * handles the Escape key and toggles the hide-UI animation from its children every frame.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIControllerMap : MonoBehaviour
{
	private bool initialized = false;
	private Animator ani;
	
	public bool shaded
	{
		get
		{
			// True if any direct child has an active and enabled window component.
			foreach (var i in transform)
			{
				var w = (i as Transform).GetComponent<ShadeWindow>();
				if (w != null && w.isActiveAndEnabled) return true;
			}
			
			return false;
		}
	}
	
	void Awake()
	{
		Broadcaster.Subscribe(gameObject, "OpenDisconnect", "OpenFBConnect");
		initialized = true;
		ani = GetComponent<Animator>();
	}
	
	/// <summary>
	/// Coroutine form of the pause callback. On resume in the room scene it reruns the start-up
	/// checks.
	/// </summary>
	System.Collections.IEnumerator OnApplicationPause(bool pauseStatus)
	{
		if (!SceneManager.GetActiveScene().name.Equals("room"))
			yield break;
		if (pauseStatus)
			yield break;
		yield return Start();
	}
	
	System.Collections.IEnumerator Start () {
		// Waits for Awake to set the flag before checking the gift panel or the rate prompt.
		yield return new WaitUntil(() => initialized);
		// A pending gift claim takes priority; the rate prompt is shown only when no claim is
		// pending.
		if (GlobalCacheFinder.FindObjectOfType<MainGiftPanel>().needAutoClaim)
		{
			GlobalCacheFinder.FindObjectOfType<MainGiftPanel>().Claim();
		}
		else if (RateApp.needShow)
		{
			UIManager.UI<RateApp>().Show();
		}
	}
	
	#region FB

	public void OpenFBConnect () {
		StartCoroutine(fbConnectProcess());
	}
	
	public void OpenDisconnect()
	{
		StartCoroutine(fbDisconnectProcess());
	}

	private System.Collections.IEnumerator fbConnectProcess () {
		yield return GlobalCacheFinder.FindObjectOfType<Net.ProfileConnector>().SocialConnect("room", false);
	}
	
	private System.Collections.IEnumerator fbDisconnectProcess()
	{
		yield return GlobalCacheFinder.FindObjectOfType<Net.ProfileConnector>().SocialDisconnect();
	}
	#endregion


	//-------------------------------------------------------------------------------
	// CALL
	//-------------------------------------------------------------------------------
	public void PlayLevel(int n)
	{
		// Stores the chosen level before opening the play window, whose OnEnable reads the current
		// level.
		UserPrefs.currentLevel = (uint)n;
		OpenMenuPlay();
	}

	private void OpenMenuPlay()
	{
		UIManager.UI<MenuPlay> ().Show ();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Picks the topmost active child that has a window component. Escape steps that window
			// back, and with no window open it asks whether to quit.
			var opened = transform
				.OfType<Transform>()
				.Reverse()
				.Where(i => i.gameObject.activeSelf)
				.Select(i => i.GetComponent<ShadeWindow>())
				.Where(i => i != null).FirstOrDefault();

			if (opened != null)
			{
				opened.Back();
				return;
			}
			else
			{
				//confirm quit
				Confirmation.ShowConfirm(
					LocalizationEditor.LEManager.GetLocString("Quit/Title"),
					LocalizationEditor.LEManager.GetLocString("Quit/Message"),
					res => {
						if(res) {
							// Saves preferences before quitting so that pending values are
							// written.
							ExtPlayerPrefs.Save();
							Application.Quit();
						}
				});
			}
		}

		var hide = false;
		// Ends as true if any active child is tagged hideUI; the loop stops at the first one
		// found.
		for (int i = transform.childCount - 1; i >= 0 && ! hide; i--)
		{
			var c = transform.GetChild(i);
			hide = c.gameObject.activeInHierarchy && c.tag == "hideUI";
		}

		ani.SetBool("hideUI", hide);
	}

}
