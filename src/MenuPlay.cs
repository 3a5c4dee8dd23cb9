/*
 * Pre-level window that shows the current level's caption and its target items, then starts the
 * level if the player has health left.
 */
using UnityEngine;

public class MenuPlay : ShadeWindow
{
	[SerializeField]
	private UnityEngine.UI.Text levelCaption;

	[SerializeField]
	private Transform requiresContainer;

	[SerializeField]
	private Sprite closeSpriteRed;

	[SerializeField]
	private Sprite closeSpritePurple;

	[SerializeField]
	private GameObject prefabItem;

	private ItemFactory itemFactory;

	private LevelDescriptor levelDescriptor;

	protected override void Awake()	
	{
		base.Awake();
		// Done once in Awake, so the lookup is not repeated each time the window opens.
		itemFactory = GlobalCacheFinder.FindObjectOfType<ItemFactory> ();
		Broadcaster.Subscribe(gameObject, "ProfileSync");
	}

	/// <summary>
	/// Runs each time the window opens. It reloads the descriptor for the current level, tells each
	/// boost slot that the level is starting, and rebuilds the target list in Target mode.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		levelDescriptor = LevelDescriptor.Get(UserPrefs.currentLevelId, null, null);

		levelCaption.text = string.Format(LocalizationEditor.LEManager.GetLocString("MenuPlay/title"),  UserPrefs.currentLevelId.levelNumber);

		gameObject.SetActive(true);
		foreach (var boost in FindObjectsOfType<Boosts.BoostSlot>()) {
			boost.LevelStarted(levelDescriptor);
		}
		ItemInfo.CreateTargetList(levelDescriptor, requiresContainer, prefabItem, ItemInfo.Mode.Target);
	}

	override public void Close()
	{

		// Inside the level scene, closing goes back to the room scene through the splash rather
		// than just hiding the window.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("level"))
			SceneSwitch.SwitchWithSplashAndUnload("levelSplash", "room");
		else
			base.Close();
	}

	public void Play()
	{
		// With no health left, plays the sound and opens the health purchase window instead of
		// loading the level.
		if (HealthPrefs.count > 0)
			SceneSwitch.SwitchWithSplashAndUnload("levelSplash", "level");
		else {
			Broadcaster.Broadcast ("PlayOneShot", "buyHealthOpen");
			UIManager.UI<BuyHealth>().Show(null);
		}
	}
}
