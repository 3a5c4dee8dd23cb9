/*
 * Shows one day's entry in a daily bonus list and runs its claim animation. Setting number
 * compares the day with the saved claimed count and the service state. From that, it keeps or
 * destroys each child panel: the done or pending label, the reward icons, the box and the paid
 * restore panel. Claim waits for this object's scene, claims through the service and fades the
 * panels out. ClaimPaid spends crystals or opens the shop.
 */
using System.Collections;
using System.Linq;
using Boosts;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
 
public class SingleBonusUI : MonoBehaviour
{

    public Text numberComplete, numberIncomplete, missText;
    public GameObject arrow;

    public GameObject rewardPanel;
    public Image[] boostRewards;
    public Text crystalReward;
    public CanvasGroup paidPanel;
    public Text restorePrice;
    public CanvasGroup boxPanel;
    public GameObject bang;
    public Image box;
    public Sprite[] boxes;
    public GameObject light;

    public int number
    {
        set
        {
            var reward = EveryBonusRegistry.GetReward(value);
            // A day counts as done if it is already claimed, or if it is the next day and a claim
            // is pending. For example, with 3 claimed and a claim pending, day 4 shows as done.
            if (EveryBonusPrefs.number >= value || EveryBonusPrefs.number + 1 == value && EveryBonusService.needClaim)
            {
                Destroy(numberIncomplete.transform.parent.gameObject);
                numberComplete.text = value.ToString();
                numberComplete.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                Destroy(numberComplete.transform.parent.gameObject);
                numberIncomplete.text = value.ToString();
                numberIncomplete.transform.parent.gameObject.SetActive(true);
            }

            if (EveryBonusService.needShow == value) Destroy(arrow);

            // Rewards are shown only for days up to one past the claimed count. Later days lose
            // the whole reward panel.
            if (EveryBonusPrefs.number + 1 >= value)
            {
                // The shift sets where the boosts start in the slot array: one boost starts at
                // slot 0, two at slot 1, and three or more at slot 3. For example, two boosts fill
                // slots 1 and 2, and every other slot is destroyed.
                var shift = reward.boosts.Length > 2 ? 3 : reward.boosts.Length > 1 ? 1 : 0;
                for (var i = 0; i < boostRewards.Length; i++)
                {
                    if (i - shift >= 0 && i - shift < reward.boosts.Length)
                    {
                        var t = reward.boosts[i - shift];
                        boostRewards[i].gameObject.SetActive(true);
                        boostRewards[i].sprite = BoostsConfig.Instance.boostConfigList.First(j => j.type == t).sprite;
                    }
                    else Destroy(boostRewards[i].gameObject);
                }

                if (reward.crystal == 0)
                    Destroy(crystalReward.transform.parent.gameObject);
                else
                {
                    crystalReward.transform.parent.gameObject.SetActive(true);
                    crystalReward.text = reward.crystal.ToString();
                }
            }
            else Destroy(rewardPanel);

            if (EveryBonusPrefs.number < value)
            {
                boxPanel.gameObject.SetActive(true);
                // The box sprite cycles with the day number. For example, day 7 with 3 sprites
                // uses index 1.
                box.sprite = boxes[value % boxes.Length];
            }
            else
            {
                Destroy(boxPanel.gameObject);
                // Clearing the field lets the null checks in Claim skip the destroyed panel.
                boxPanel = null;
            }

            if (EveryBonusPrefs.number + 1 == value && EveryBonusService.needClaim)
            {
                // A free claim starts by itself after 1.5 seconds. Otherwise the missed days and
                // restore price are shown, and the claim waits for ClaimPaid.
                if (EveryBonusService.price == 0)
                {
                    Destroy(paidPanel.gameObject);
                    paidPanel = null;
                    StartCoroutine(Claim(1.5f));
                }
                else
                {
                    paidPanel.gameObject.SetActive(true);
                    missText.text = string.Format(LEManager.GetLocString("bonus/miss"), EveryBonusService.missDays);
                    restorePrice.text = EveryBonusService.price.ToString();
                }
            }
            else
            {
                Destroy(light);
                Destroy(paidPanel.gameObject);
                paidPanel = null;
            }
        }
    }

    public IEnumerator Claim(float wait)
    {
        // Holds the claim until this object's scene is the active scene.
        yield return new WaitUntil(() => SceneManager.GetActiveScene() == gameObject.scene);
        EveryBonusService.Claim();
        if (paidPanel != null) paidPanel.interactable = false;
        yield return new WaitForSeconds(wait);
        // The bang and light appear only when the box panel was kept, that is, for a day past the
        // claimed count.
        if (boxPanel != null)
        {
            bang.SetActive(true);
            light.SetActive(true);
        }

        var dur = 0.3f;
        // Fades the remaining panels from alpha 1 to 0 over 0.3 seconds.
        for (var t = 0f; t < dur; t += Time.deltaTime)
        {
            if (paidPanel != null)
                paidPanel.alpha = Mathf.Lerp(1f, 0f, t / dur);
            if (boxPanel != null)
                boxPanel.alpha = Mathf.Lerp(1f, 0f, t / dur);
            yield return null;
        }

        if (paidPanel != null)
        {
            Destroy(paidPanel.gameObject);
            paidPanel = null;
        }

        boxPanel.alpha = 0f;
    }

    public void ClaimPaid()
    {
        // Crystals are spent only when enough are held. Otherwise the shop window opens with
        // DAILY_RESTORE.
        if (UserPrefs.crystals >= EveryBonusService.price)
        {
            UserPrefs.DecCrystals((uint) EveryBonusService.price, "DAILY_BONUS",
                EveryBonusPrefs.number + string.Empty, EveryBonusPrefs.number);
            StartCoroutine(Claim(0f));
        }
        else
        {
            UIManager
                .UI<ShopWindow>()
                .Show("DAILY_RESTORE");
        }
    }

    public void Reset()
    {
        // After the service state is cleared, the parent BonusListUI is refreshed to rebuild the
        // entries.
        EveryBonusService.Reset();
        Destroy(paidPanel.gameObject);
        GetComponentInParent<BonusListUI>()
            .Refresh();
    }
}
