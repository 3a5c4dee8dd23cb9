/// <summary>
/// Offers the pending furniture gift's choices through the base selector and hides itself when that
/// gift isn't next or can't be claimed yet. The first toggle is preselected after the base shows.
/// Claim stores the selected furniture tagged with the gift level, marks the gift claimed and
/// closes.
/// </summary>
public class GetFurnitureMainGift : AbstractFurnitureSelector
{
    static FurnitureMainGiftConfig fmgc
    {
        get { return MainGiftService.NextGift as FurnitureMainGiftConfig; }
    }

    override protected string[] Variants { get { return fmgc.FurnitureNames; } }

    public override void Show()
    {
        if (fmgc == null || !MainGiftService.CanClaim)
        {
            gameObject.SetActive(false);
            return;
        }

        base.Show();
        toggles[0].isOn = true;
    }

    public void Claim()
    {
        if (fmgc != null)
        {
            FurniturePrefs.SetFurniture(selected, "GIFT_" + fmgc.lvl);
            MainGiftService.GiftClaimed();
        }
        Close();
    }
}
