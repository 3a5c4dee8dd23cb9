/*
 * Horizontal avatar picker in a ScrollRect. Start creates one prefab per default avatar,
 * WidthAvatarDefault apart, and scrolls to currentIndex. OnScroll maps the content offset to the
 * nearest slot and moves the animator's "scale" flag to that slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectAvatar : MonoBehaviour
{
    [SerializeField]
    float WidthAvatarDefault;
    [SerializeField]
    GameObject AvatarPrefab;
    Animator[] avatarsAnimator;

    public int currentIndex;

    [ReadOnly]
    RectTransform content;

    void Start()
    {
        // Only indices 0 to 5 are kept, which matches the cap of 5 in OnScroll.
        if (currentIndex > 5)
            currentIndex = 0;

        content = GetComponent<ScrollRect>().content;
        content.anchoredPosition = new Vector2((-1) * WidthAvatarDefault * currentIndex, 0);
        avatarsAnimator = new Animator[AvatarLoader.DEFAULT_AVATAR_COUNT];

        RectTransform br = GetComponent<RectTransform>();
        // The size is the viewport width minus one slot, and half of it pads each end so the first
        // and last avatars can sit in the middle. With a width of 600 and slots of 200, the
        // padding is 400 and item 0 is centered at 100 + 200 = 300.
        float size = br.rect.width - WidthAvatarDefault;
        content.sizeDelta = new Vector2(WidthAvatarDefault * AvatarLoader.DEFAULT_AVATAR_COUNT + size, content.sizeDelta.y);

        for (int i = 0; i < AvatarLoader.DEFAULT_AVATAR_COUNT; i++)
        {
            GameObject prefabItem = Instantiate(AvatarPrefab);
            prefabItem.transform.SetParent(content.transform, false);
            prefabItem.transform.localPosition = new Vector2(i * WidthAvatarDefault + WidthAvatarDefault / 2 + size / 2, 0);
            prefabItem.GetComponent<Image>().sprite = AvatarLoader.FetchDefault(i).MkSprite();
            avatarsAnimator[i] = prefabItem.GetComponent<Animator>();
        }
        avatarsAnimator[currentIndex].SetBool("scale", true);
        OnScroll();
    }

    public void OnScroll()
    {
        if (content == null)
            return;

        // With an offset of -430 and slots of 200, 2.15 rounds to slot 2. Offsets beyond the sixth
        // slot stay at 5.
        int xi = Mathf.Min(Mathf.RoundToInt(Mathf.Abs(content.anchoredPosition.x) / WidthAvatarDefault), 5);
        if (xi != currentIndex)
        {
            avatarsAnimator[currentIndex].SetBool("scale", false);
            avatarsAnimator[xi].SetBool("scale", true);
            currentIndex = xi;
        }
    }
}
