/*
 * Losing-screen window that lists the collected items, fades out the music and plays the lose
 * sound. It either returns to the room scene or reopens the pre-level window for another try.
 */
using UnityEngine;
using System.Linq.Expressions;

public class MenuRetry : ShadeWindow
{
	[SerializeField]
	private UnityEngine.UI.Text labelLevel;

	[SerializeField]
	private Transform requiresContainer;

	[SerializeField] private GameObject prefabItem;

	// кнопка рестарта
	[SerializeField] private UnityEngine.UI.Button btnRetry;

	// связанные объекты
	private ItemFactory itemFactory;

	//связанные классы
	private Collector collector;
	
	// инициализация
	protected override void Awake()	
	{
		base.Awake();
		itemFactory = GlobalCacheFinder.FindObjectOfType<ItemFactory> ();
		collector = GlobalCacheFinder.FindObjectOfType<Collector> ();
	}

	// тут прогружаем данные на основе текущей ситуации и выбранного уровня
	protected override void OnEnable()
	{
		base.OnEnable();
		var levelDescriptor = LevelDescriptor.Get(UserPrefs.currentLevelId, null, null);

		labelLevel.text = string.Format(LocalizationEditor.LEManager.GetLocString("MenuPlay/title"),  UserPrefs.currentLevel);

		gameObject.SetActive (true);

		// Collected mode lists the items gathered in the failed attempt, whereas the play window
		// uses Target mode.
		ItemInfo.CreateTargetList (levelDescriptor, requiresContainer, prefabItem, ItemInfo.Mode.Collected);

		BackgroundMusic bgm = GlobalCacheFinder.FindObjectOfType<BackgroundMusic> ();
		// Starts stopping the music, passing 1.5, before the lose sound plays.
		bgm.Stop(1.5f);
		Broadcaster.Broadcast ("PlayOneShot",  "youLose");
	}

	public override void Show()	{
		base.Show ();
	}
	// закрыть меню
	override public void Close()
	{
		Broadcaster.Broadcast ("PlayOneShot",  "btnClick");
		// This window always closes by leaving the level for the room scene.
		SceneSwitch.SwitchWithSplashAndUnload("levelSplash", "room");
	}

	public void Retry()
	{
		UIManager.UI<MenuPlay>().Show();
		// Calls the base Close so this window only hides, skipping the override that would switch
		// scenes.
		base.Close ();
	}
		
	//------------------------------------------------------------------
	// соц. сеть
	//------------------------------------------------------------------
	public void fbConnect () {
		// Broadcasts the signal that the menu controller subscribes to, which starts the social
		// connect coroutine.
		Broadcaster.Broadcast("OpenFBConnect", null);
	}

}
