[UnityEngine.CreateAssetMenu(fileName = "CatMainGift", menuName = "Config/MainGift/Cat", order = -1)]
public class CatMainGiftConfig : MainGiftConfig
{
    /// <summary>The cats offered; the chosen one goes to RoomSlotName.</summary>
    public string[] CatNames = new string[0];
    public string RoomSlotName;

    public override UnityEngine.Component StartClaim()
    {
        var window = UIManager.UI<GetCatMainGift>();
        window.Show();
        return window;
    }
}
