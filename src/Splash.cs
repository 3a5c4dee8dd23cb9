using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Net;
using System.Collections.Generic;

/// <summary>
/// Entry screen that starts the game once the platform splash and any extra loaded scenes are gone,
/// or after a social login made from its button.
/// </summary>
public class Splash : MonoBehaviour
{
	[SerializeField]
	Button fbConnect;
	public GameObject playButton;

	void Awake()
	{
		fbConnect.onClick.AddListener(() => StartCoroutine(connectFb()));
		GameLog.CheckAndSend();
	}

	IEnumerator Start()
	{
		// Waits until the engine splash has finished and only one scene is loaded.
		yield return new WaitWhile(() => Application.isShowingSplashScreen || UnityEngine.SceneManagement.SceneManager.sceneCount > 1);
		PushReturnId.CreatePushNotification();
		Play();
	}

	IEnumerator connectFb()
	{
		yield return GlobalCacheFinder.FindObjectOfType<ProfileConnector>().SocialConnect("splash");
		// Play runs only if the login actually connected.
		if(UserPrefs.socialConnected) Play();
	}

	public void Play()
	{
		// Level 1 opens the level scene directly, and later levels open the room scene.
		if (UserPrefs.lastLevel == 1)
			SceneSwitch.SwitchWithSplashAndUnload("levelSplash", "level");
		else
			SceneSwitch.SwitchWithSplashAndUnload("levelSplash", "room");
	}
}
