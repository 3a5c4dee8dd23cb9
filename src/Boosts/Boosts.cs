/*
 * Boost UI for a level, with all state kept per boost type in BoostPrefs. BoostSlot creates a
 * boost's button prefab when the boost is unlocked. ButtonsBehaviour shows the count and routes
 * clicks to use or buy. Its subclasses either toggle the activation flag (BuyBoostButton) or
 * toggle a GridController (ControllerButton). ConfirmBoost is the popup that describes a boost and
 * enables OK only when a BoostController under the grid has a target. Buttons refresh on the
 * ChangedCountBoost broadcast.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Boosts {
	public class BoostSlot : MonoBehaviour {
		public BoostType type;
		[SerializeField]
		private GameObject prefab;
		[SerializeField]
		private GridController controller;

		void Awake() {
			Broadcaster.Subscribe(gameObject, "LevelStarted");
		}

		public void LevelStarted() {
			LevelStarted(LevelDescriptor.Get(UserPrefs.currentLevelId, null, null));
		}

		public void LevelStarted(LevelDescriptor desc) {
			BoostPrefs prefs = new BoostPrefs(type);
			// A locked boost leaves the slot as it is. An unlocked one clears old children first,
			// so repeated level starts leave exactly one icon.
			if (prefs.unlocked) {
				foreach (Transform child in transform) {
					Destroy(child.gameObject);
				}

				GameObject icon = Instantiate(prefab);

				ControllerButton controllerButton = icon.GetComponent<ControllerButton>();
				if (controllerButton != null) {
					controllerButton.controller = controller;
				}

				// Passing false keeps the prefab's local layout relative to the slot.
				icon.transform.SetParent(gameObject.transform, false);
			}
		}
	}

	/// <summary>
	/// By default, Use hands the subclass's Process coroutine to the GridLoop as its command.
	/// </summary>
	public abstract class ButtonsBehaviour : MonoBehaviour {
		[SerializeField]
		public BoostType _type;
		[SerializeField]
		public Image icon;
		[SerializeField]
		protected GameObject countTextGameObject;
		protected BoostPrefs prefs;
		private Text labelCount;
		private Image blindImage;
		public abstract IEnumerator Process();

		public virtual void Awake() {
			Broadcaster.Subscribe(gameObject, "ChangedCountBoost");
			prefs = new BoostPrefs(_type);
			labelCount = countTextGameObject.GetComponent<Text>();
			icon.sprite = BoostsConfig.Instance[_type].sprite;
			var btn = GetComponent<Button>();
			// Needs children named "blind" and "plus". Without them, Find returns null and the
			// following call throws.
			blindImage = transform.Find("blind").GetComponent<Image>();
			ChangedCountBoost();
			btn.onClick.AddListener(OnClick);
		}

		public virtual void OnEnable() {
			ChangedCountBoost();
		}

		/// <summary>
		/// At count 0, the plus badge is shown and the blind image is fully filled. Otherwise, the
		/// badge is hidden and the blind is empty.
		/// </summary>
		public virtual void ChangedCountBoost() {
			var plus = transform.Find("plus");
			plus.gameObject.SetActive(prefs.count == 0);
			labelCount.text = prefs.count.ToString();
			SetBlind();
		}

		private void SetBlind() {
			blindImage.fillAmount = prefs.count > 0 ? 0 : 1;
		}

		/// <summary>
		/// With boosts in stock, the click goes through canUse to Use. With none, it opens the buy
		/// menu for this type.
		/// </summary>
		public void OnClick() {
			if (prefs.count > 0) {
				if (!canUse) {
					CanNotBeUsed();
					return;
				}
				Use();
			} else {
				var buyMenu = UIManager.UI<BuyBoost>();
				buyMenu.Show(_type, false);
			}
		}

		public virtual bool canUse {
			get {
				// Returns false only when a GridLoop exists and is not waiting for a command. With
				// no loop in the scene, use is allowed.
				if (GlobalCacheFinder.FindObjectOfType<GridLoop>() != null &&
				    GlobalCacheFinder.FindObjectOfType<GridLoop>().state != GridLoop.LoopState.WAIT_CMD) {
					return false;
				}
				return true;
			}
		}

		public virtual void Use() {
			var loop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
			loop.cmd = Process();
		}

		public virtual void CanNotBeUsed() {
		}
	}

	public class BuyBoostButton : ButtonsBehaviour {
		[SerializeField]
		private Image activeImage;
		[SerializeField]
		private Sprite[] checkbox;
		private bool autoActive;

		/// <summary>
		/// Reads and writes the flag stored in BoostPrefs. Writes also refresh the checkbox sprite.
		/// </summary>
		bool active {
			get {
				return prefs.actived;
			}
			set {
				prefs.actived = value;
				setImage();
			}
		}

		public override void Awake() {
			base.Awake();
			// Auto-activation applies when the boost unlocks at the player's last level. Only
			// PLUS5 gets its flag forced on, but every auto-active type shows the locked checkbox.
			autoActive = BoostsConfig.Instance[_type].unlockedLevel == UserPrefs.lastLevel;
			if (_type == BoostType.PLUS5 && autoActive) {
				prefs.actived = true;
			}
			setImage();
		}

		public override void ChangedCountBoost() {
			base.ChangedCountBoost();
			setImage();
		}

		/// <summary>
		/// checkbox needs three sprites: 0 unchecked, 1 checked and 2 auto. "Checked" requires both
		/// the flag and a count above 0.
		/// </summary>
		private void setImage() {
			if (autoActive) {
				activeImage.sprite = checkbox[2];
			} else {
				activeImage.sprite = prefs.actived && prefs.count > 0 ? checkbox[1] : checkbox[0];
			}
		}

		public override IEnumerator Process() {
			yield break;
		}

		public override void Use() {
			// Auto-active buttons ignore clicks. Others flip the flag instead of queueing a grid
			// command.
			if (!autoActive) {
				active = !active;
			}
		}
	}

	public class ConfirmBoost : MonoBehaviour {

		private Animator anim;

		[SerializeField]
		private Image boostImage;
		private BoostPrefs prefs;
		private BoostType boostType;

		public GameObject locked;
		public GameObject plus;
		public Text text;
		[SerializeField]
		private Button ok;
		[SerializeField]
		private Button cancel;

		private TurnCounter turnCounter;
		private LevelManager levelManager;

		private BoostsConfig boostConfig {
			get { return BoostsConfig.Instance; }
		}

		/// <summary>
		/// Reads false until Start has cached the Animator.
		/// </summary>
		public bool show { get { return anim != null && anim.GetBool("show"); } }

		void Start() {
			anim = GetComponent<Animator>();
			Broadcaster.Subscribe(gameObject, "ChangedTargetCell");
			turnCounter = GlobalCacheFinder.FindObjectOfType<TurnCounter>();
			levelManager = GlobalCacheFinder.FindObjectOfType<LevelManager>();
		}

		public void Show(BoostType type) {
			boostType = type;
			prefs = new BoostPrefs(type);
			// Broadcasts ConfirmUsedBoost before opening. The description comes from the
			// localization key "BoostPopup/<type>_desc".
			Broadcaster.SendEvent("ConfirmUsedBoost");
			anim.SetBool("show", true);
			boostImage.sprite = boostConfig[type].sprite;
			ChangedTargetCell();
			text.text = LocalizationEditor.LEManager.Get("BoostPopup/" + type + "_desc");
		}

		public void ShowError(BoostType type) {
			boostType = type;
			prefs = new BoostPrefs(type);
			Broadcaster.SendEvent("ConfirmUsedBoost");

			anim.SetBool("show", true);
			text.text = LocalizationEditor.LEManager.Get("BoostPopup/" + type + "_refuse");
			if (text.text != string.Empty) {
				boostImage.sprite = boostConfig[type].sprite;
				anim.SetBool("show", true);
			}
			// The refusal popup always leaves OK disabled and half transparent.
			ok.interactable = false;
			ok.GetComponent<CanvasGroup>().alpha = 0.5f;
		}
		private void UpdateText() {
			if (turnCounter.turns - levelManager.descriptor.turns == 0) {
				text.text = "1 hod";
				return;
			}
		}

		void ChangedTargetCell() {
			// With a BoostController under the grid, OK is enabled only while it has a target.
			// Without one, OK is always enabled.
			var controller = GlobalCacheFinder.FindObjectOfType<GridState>().GetComponentInChildren<BoostController>();
			if (controller!=null) {
				var canuse = GlobalCacheFinder.FindObjectOfType<GridState>().GetComponentInChildren<BoostController>().target != null;
				ok.interactable = canuse;
				ok.GetComponent<CanvasGroup>().alpha = canuse ? 1 : 0.5f;
			} else {
				ok.interactable = true;
				ok.GetComponent<CanvasGroup>().alpha = 1;
			}
		}

		public void Cancel() {
			// Closing puts the grid back on its default controller.
			GlobalCacheFinder.FindObjectOfType<GridController>().activateDefault();
			anim.SetBool("show", false);
		}

		public void Ok() {
			Broadcaster.SendEvent("UsedBoost");
			anim.SetBool("show", false);
			// A present BoostController applies the boost itself. Otherwise, ConfirmBoostUsage is
			// broadcast with the boost type.
			var controller = GlobalCacheFinder.FindObjectOfType<GridState>().GetComponentInChildren<BoostController>();
			if (controller!=null) {
				GlobalCacheFinder.FindObjectOfType<GridState>().GetComponentInChildren<BoostController>().Use();
			} else {
				Broadcaster.SendEvent("ConfirmBoostUsage", boostType);
			}
		}

		public void OnClickBuy() {
			var menu = UIManager.UI<BuyBoost>();
			menu.Show(boostType, false);
		}
	}

	public class ControllerButton : ButtonsBehaviour {
		public GridController controller;

		public override void Use() {
			// Toggles the assigned GridController instead of queueing a command. canUse is checked
			// again here.
			if (canUse) {
				controller.Toggle();
			}
		}

		public override IEnumerator Process() {
			yield break;
		}
	}
}
