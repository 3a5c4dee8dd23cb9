/*
 * Fills a reusable gift icon by setting its icon and shadow sprites, attaching it under a given
 * parent, and showing either an hour-duration badge or a count badge. The heart and coin helpers
 * pass the icon's own stored sprites and always show the slot background.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetMainGiftDefaultIcon : MonoBehaviour
{
    public GameObject slotBg;

    [Header("Window parts")]
    [SerializeField]
    Image icon;
    [SerializeField]
    Image shadow;
    [SerializeField]
    GameObject durationGroup;
    [SerializeField]
    Text durationLabel;
    [SerializeField]
    GameObject countGroup;
    [SerializeField]
    Text countLabel;

    [Header("Additional assets")]
    [SerializeField]
    Sprite heartIcon;
    [SerializeField]
    Sprite heartShadow;
    [SerializeField]
    Sprite coinIcon;
    [SerializeField]
    Sprite coinShadow;

    public void Init(Transform parent, Sprite iconSprite, Sprite shadowSprite, int duration = 0, int count = 0, bool showBg = true)
    {
        // worldPositionStays is false, so the icon keeps its local layout under the new parent.
        transform.SetParent(parent, false);
        icon.sprite = iconSprite;
        shadow.sprite = shadowSprite;
        icon.SetNativeSize();
        shadow.SetNativeSize();
        // Duration wins over count: duration 24 shows "24" plus the localized hourShort suffix and
        // hides the count group. Only when duration is 0 or less does count 3 show as "×3", and if
        // both are zero, both badges are hidden.
        if (duration > 0)
        {
            durationLabel.text = string.Format("{0}{1}", duration, LocalizationEditor.LEManager.GetLocString("hourShort"));
            durationGroup.SetActive(true);
            countGroup.SetActive(false);
        }
        else if (count > 0)
        {
            countLabel.text = string.Format("×{0}", count);
            durationGroup.SetActive(false);
            countGroup.SetActive(true);
        }
        else
        {
            durationGroup.SetActive(false);
            countGroup.SetActive(false);
        }
        slotBg.SetActive(showBg);
    }

    public void InitWithHeart(Transform parent, int duration = 0, int count = 0)
    {
        Init(parent, heartIcon, heartShadow, duration, count, true);
    }

    public void InitWithCoin(Transform parent, int duration = 0, int count = 0)
    {
        Init(parent, coinIcon, coinShadow, duration, count, true);
    }
}
