/*
 * UI cell for one level target. Init sets its icon and shadow from ItemFactoryConfig, places it in
 * a centred horizontal row, and picks which of the count and checkbox widgets to show from the
 * Mode. CreateTargetList clears a container and builds one cell per target of the level.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemInfo : MonoBehaviour {
  public enum Mode {
    Default,
    Target,
    Collected
  }

  [SerializeField]
  private GameObject checkboxOn = null;

  [SerializeField]
  private GameObject checkboxOff = null;

  [SerializeField]
  private Text count = null;

  [SerializeField]
  private Image icon = null;

  [SerializeField]
  private Image shadow = null;

  /// <summary>
  /// index must be a valid position in levelDescriptor.target. The collector is looked up for every
  /// mode, but only Collected uses it.
  /// </summary>
  public void Init(LevelDescriptor levelDescriptor, int index, Mode mode) {
    var td = levelDescriptor.target[index];
    var collector = GlobalCacheFinder.FindObjectOfType<Collector>();

    icon.sprite = ItemFactoryConfig.Instance.GetSprite(td.itemType);
    shadow.sprite = ItemFactoryConfig.Instance.GetShadow(td.itemType);
    icon.SetNativeSize();
    shadow.SetNativeSize();

    var rectTransform = GlobalCacheFinder.GetComponentCached<RectTransform>(gameObject);
    // Cells are spaced 200 apart around x = 0, using integer division. With 3 targets the offset
    // is -200, giving -200, 0 and 200. With 2 targets the cells sit at -100 and 100.
    rectTransform.localPosition = new Vector3(-((levelDescriptor.target.Length - 1) * 200) / 2 + index * 200, 0, 0);
    rectTransform.localScale = Vector3.one;

    switch (mode) {
    case Mode.Default:
      checkboxOn.SetActive(false);
      checkboxOff.SetActive(false);
      count.gameObject.SetActive(false);
      break;
    case Mode.Target:
      checkboxOn.SetActive(false);
      checkboxOff.SetActive(false);
      count.gameObject.SetActive(true);
      count.text = td.count.ToString();
      break;
    case Mode.Collected:
      // A target counts as done once the collected count reaches the required count. Example: 5
      // collected of 5 needed shows the "on" checkbox.
      var fin = collector.GetCountCollectByType(td.itemType) >= td.count;
      checkboxOn.SetActive(fin);
      checkboxOff.SetActive(!fin);
      count.gameObject.SetActive(false);
      break;
    }
  }

  public static void CreateTargetList(LevelDescriptor descriptor, Transform container, GameObject prefabItem,
    Mode mode = Mode.Collected) {

    foreach (Transform child in container) {
      // Destroy is deferred to the end of the frame, so the old children still exist while the new
      // ones are added.
      Destroy(child.gameObject);
    }

    for (var i = 0; i < descriptor.target.Length; i++) {
      var ti = Instantiate(prefabItem);
      var itemInfo = ti.GetComponent<ItemInfo>();
      ti.transform.SetParent(container);
      itemInfo.Init(descriptor, i, mode);
    }
  }
}
