/*
 * Drives the gift panel's animator from MainGiftService state every frame and starts a claim when
 * asked, holding the claiming flag until the returned claim UI becomes inactive.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MainGiftPanel : MonoBehaviour
{
    private const string CLAIMING_FLAG = "claiming";

    public Text lvl;

    int nextGiftLvl;

    Animator ani;

    void Awake()
    {
        ani = GetComponent<Animator>();
        nextGiftLvl = 0;
    }

    void Update()
    {
        ani.SetBool("hidden", MainGiftService.NextGift == null);
        ani.SetBool("open", MainGiftService.CanClaim);
        ani.SetBool("covered", GlobalCacheFinder.FindObjectOfType<UIControllerMap>().shaded);

        var hideUi = false;
        // Any active sibling tagged hideUI sets ui_hidden, and the scan stops at the first match.
        for (var i = transform.parent.childCount - 1; i >= 0; i--)
        {
            var t = transform.parent.GetChild(i);
            if (t.gameObject.activeSelf && t.tag == "hideUI")
            {
                hideUi = true;
                break;
            }
        }
        ani.SetBool("ui_hidden", hideUi);

        // The label changes only when the pending gift's level differs from the last one shown.
        if (MainGiftService.NextGift != null && nextGiftLvl != MainGiftService.NextGift.lvl)
        {
            nextGiftLvl = MainGiftService.NextGift.lvl;
            lvl.text = nextGiftLvl.ToString();
        }
    }

    public bool needAutoClaim
    {
        // CanClaim is checked first, so NextGift is non-null by the time autoClaim is read.
        get { return MainGiftService.CanClaim && MainGiftService.NextGift.autoClaim; }
    }

    public void Claim()
    {
        // The claiming flag blocks a second StartClaim while a claim UI is still open.
        if (MainGiftService.CanClaim && !ani.GetBool(CLAIMING_FLAG))
        {
            var claimUi = MainGiftService.NextGift.StartClaim();
            StartCoroutine(Claiming(claimUi));
        }
    }

    IEnumerator Claiming(Component claimUi)
    {
        ani.SetBool(CLAIMING_FLAG, true);
        yield return new WaitWhile(() => claimUi.gameObject.activeInHierarchy);
        ani.SetBool(CLAIMING_FLAG, false);
    }
}
