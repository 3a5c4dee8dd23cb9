using UnityEngine;

/// <summary>
/// The daily bonus window: one SingleBonusUI entry per day of the block the service names,
/// rebuilt each time it opens.
/// </summary>
public class BonusListUI : ShadeWindow
{
    public SingleBonusUI entryPrefab;
    public Transform body;

    protected override void OnEnable()
    {
        base.OnEnable();
        Refresh();
    }

    public void Refresh()
    {
        foreach (Transform child in body)
        {
            Destroy(child.gameObject);
        }

        var last = EveryBonusService.needShow;
        for (var day = last - EveryBonusRegistry.count + 1; day <= last; day++)
        {
            Instantiate(entryPrefab, body, false).number = day;
        }
    }
}
