/*
 * Top HUD bar showing crystals, lives and the health timer, plus buttons to buy health or
 * crystals. Broadcast signals refresh its labels. Every frame it moves itself to the end of its
 * siblings, and in the room scene it also decides whether to show itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class TopPanel : MonoBehaviour
{

	public GameObject LabelHealth;
	public GameObject LabelCrystals;
	public GameObject TimeHealthLabel;
	public Image infinite;
	public GameObject healthPlusButton;
	private Text timeHealth;
	[SerializeField]
	private bool defaultStateShow = false;

	bool CanAddHealth {
		get {
			return !HealthPrefs.IsFull;
		}
	}

	void Awake()
	{
		Instance = this;
		this.anim = GetComponentInChildren<Animator>();
		timeHealth = TimeHealthLabel.GetComponent<Text>();
		// The three signals match the handler method names below, so renaming one breaks its
		// update.
		Broadcaster.Subscribe(base.gameObject, "CrystalsChanged", "TimerSignal", "HealthChanged");
		anim.SetBool("isShow", defaultStateShow);
	}

	void Start()
	{
		this.CrystalsChanged();
		this.HealthChanged();
		this.TimerSignal();
		this.UpdateShowing();
	}

	/// <summary>
	/// Has three cases. While infinite health is active it counts down to its end, so 1h5m3s left
	/// shows "1:05:03" and under an hour shows "MM:SS". At full lives it shows localized text.
	/// Otherwise it shows the time to the next life, clamped at zero: a period of 1800 with 1700
	/// elapsed gives 100 s, shown as "01:40".
	/// </summary>
	void TimerSignal()
	{

		if (HealthPrefs.infinite > System.DateTime.Now)
		{
			healthPlusButton.SetActive(false);
			var delta = HealthPrefs.infinite - System.DateTime.Now;
			if (delta.TotalHours >= 1)
				timeHealth.text = string.Format("{0}:{1:D2}:{2:D2}", Mathf.FloorToInt((float)delta.TotalHours), delta.Minutes, delta.Seconds);
			else
				timeHealth.text = string.Format("{0:D2}:{1:D2}", delta.Minutes, delta.Seconds);
		}
		else if (HealthPrefs.count == HealthPrefs.maxLives)
		{
			timeHealth.text = LocalizationEditor.LEManager.GetLocString("TopPanel/full");
			healthPlusButton.SetActive(false);
		}
		else
		{
			var ts = System.TimeSpan.FromSeconds(System.Math.Max(0, HealthPrefs.PERIOD_HEALTH_RECOVERY - HealthPrefs.deltaTimeHealth));
			timeHealth.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
			healthPlusButton.SetActive(true);
		}
		UpdateShowing();
	}

	private void UpdateShowing()
	{
		bool result = defaultStateShow;

		var uiList = this.transform.parent;
		// Scans siblings from the last, topmost, down to the first. The first active child tagged
		// needTopPanel shows the panel. The first active child with a hiding tag or a window
		// component hides it. If neither is found, the serialized default is used.
		for (int i = uiList.childCount - 1; i >= 0; i--)
		{
			var c = uiList.GetChild(i);
			if (!c.gameObject.activeInHierarchy) continue;
			if (c.tag == "needTopPanel")
			{
				result = true;
				break;
			}
			if (c.tag == "hideTopPanel" || c.tag == "hideUI" || c.tag == "window" || c.GetComponentCached<ShadeWindow>() != null)
			{
				result = false;
				break;
			}
		}


		anim.SetBool("isShow", result);
	}

	void Update()
	{
		// Keeping the panel last among its siblings draws it above them.
		if (transform.GetSiblingIndex() < transform.parent.childCount - 1)
		{
			transform.SetAsLastSibling();
		}
		if (gameObject.scene.name == "room")
		{
			this.UpdateShowing();
		}
	}

	public void CrystalsChanged()
	{
		LabelCrystals.GetComponent<Text>().text = UserPrefs.crystals.ToString();
	}

	public void HealthChanged()
	{
		// While infinite health is active the count is blanked and the infinite icon is shown
		// instead.
		LabelHealth.GetComponent<Text>().text = HealthPrefs.infinite > System.DateTime.Now ?
			string.Empty :
			HealthPrefs.count.ToString();
		infinite.gameObject.SetActive(HealthPrefs.infinite > System.DateTime.Now);
	}

	public void AddHealth()
	{
		if (!HealthPrefs.IsFull)
		{
			// Opens the purchase window only when lives are not full, passing an empty callback.
			UIManager.UI<BuyHealth>().Show(() => { });
		}
	}

	public void AddCrystals()
	{
		UIManager.UI<ShopWindow>().Show("bank");
	}

	private Animator anim;
	public static TopPanel Instance;
}
