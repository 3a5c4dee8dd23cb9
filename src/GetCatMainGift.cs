/*
 * Shows the three cats offered by the pending cat gift, previews the toggled one in the main cat's
 * placement every frame, and on Claim records that cat for the gift's room slot and marks the gift
 * claimed. Show must run first: it fills the slot icons, resets the selection and turns on
 * needSelect, which Update reads. Claim turns needSelect off, plays the close animation and
 * disables the object once the animator reaches its closed state.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class GetCatMainGift : MonoBehaviour
{
    const int SLOT_COUNT = 3;

    public Image[] imageSlots;
    public Toggle[] toggles;

    Animator ani;

    string selected;
    bool needSelect;

    static MainCat mainCat
    {
        get { return GlobalCacheFinder.FindObjectOfType<MainCat>(); }
    }

    void Awake()
    {
        ani = GetComponent<Animator>();
    }

    static CatMainGiftConfig cmgc
    {
        get { return MainGiftService.NextGift as CatMainGiftConfig; }
    }

    public void Show()
    {
        if (cmgc == null || !MainGiftService.CanClaim)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        // Rebind resets the animator, so a window closed earlier doesn't reappear in its closed
        // state.
        ani.Rebind();
        // CatNames, imageSlots and toggles must each hold at least SLOT_COUNT entries.
        for (int i = 0; i < SLOT_COUNT; i++)
        {
            var conf = CatConf.Configs[cmgc.CatNames[i]];
            imageSlots[i].sprite = conf.icon;
        }
        // setup to default
        toggles[0].isOn = true;
        selected = null;
        needSelect = true; 
    }

    void Update()
    {
        if (!needSelect) return;

        var newSelected = (string)null;
        // The loop doesn't break, so if several toggles are on, the highest index wins; with none
        // on, newSelected stays null.
        for (int i = 0; i < SLOT_COUNT; i++)
        {
            if (toggles[i].isOn)
            {
                newSelected = cmgc.CatNames[i];
            }
        }

        // Rebuilds the preview when the choice changed, or when the placement no longer holds a
        // cat with the selected name as its first child.
        if (newSelected != selected || mainCat.catPlacement.transform.childCount < 1 || mainCat.catPlacement.transform.GetChild(0).GetComponentCached<Cat>().CatName != selected)
        {
            selected = newSelected;
            var conf = CatConf.Configs[selected];
            var cat = conf.CreateCat();
            // Children are copied to an array before release, so the loop doesn't walk a hierarchy
            // that changes under it.
            foreach (var i in mainCat.catPlacement.OfType<Transform>().ToArray())
            {
                i.gameObject.PoolRelease();
            }
            cat.transform.SetParent(mainCat.catPlacement.transform, false);
        }
    }

    public void Claim()
    {
        if (MainGiftService.CanClaim && cmgc != null)
        {
            CatPrefs.SetCat(selected, cmgc.RoomSlotName, true, "GIFT_" + cmgc.lvl);
            CatPrefs.ActiveCatName = selected;

            MainGiftService.GiftClaimed();
        }
        needSelect = false;
        ani.SetTrigger("close");
        StartCoroutine(WaitAndDisable());
    }

    IEnumerator WaitAndDisable()
    {
        yield return new WaitUntil(() => ani.GetCurrentAnimatorStateInfo(0).IsName("closed"));
        gameObject.SetActive(false);
    }
}
