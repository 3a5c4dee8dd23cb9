/// <summary>
/// A gift asset granting count hours of infinite lives. StartClaim opens the generic claim window
/// with a heart icon and localized text, and its grant callback adds the hours and marks the gift
/// claimed.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "LivesMainGift", menuName = "Config/MainGift/Lives", order = -1)]
public class LivesMainGiftConfig : MainGiftConfig
{
    public int count;

    public override UnityEngine.Component StartClaim()
    {
        var getMainGift = UIManager.UI<GetMainGift>();
        getMainGift.Show(
            (iconSlot, info) =>
            {
                // Both callbacks act only while the pending gift is a lives gift, but they take
                // count from this asset.
                var config = MainGiftService.NextGift as LivesMainGiftConfig;
                if (config != null)
                {
                    // count goes in the duration position, so the badge shows it as hours.
                    getMainGift.CreateDefaultIcon().InitWithHeart(iconSlot, count);
                    info.text = LocalizationEditor.LEManager.GetLocString("mainGift/claimWindow/lives");
                }
            },
            () =>
            {
                var config = MainGiftService.NextGift as LivesMainGiftConfig;
                if (config != null)
                {
                    HealthPrefs.IncInfiniteHours(count);
                    MainGiftService.GiftClaimed();
                }
            }
        );
        return getMainGift;
    }
}
