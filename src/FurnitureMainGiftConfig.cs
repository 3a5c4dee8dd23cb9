/// <summary>
/// A furniture gift asset listing its variant names; claiming it opens the furniture gift window
/// and returns that window.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "FurnitureMainGift", menuName = "Config/MainGift/Furniture", order = -1)]
public class FurnitureMainGiftConfig : MainGiftConfig
{
    /// <summary>The variants offered, all for one room slot.</summary>
    public string[] FurnitureNames = new string[0];

    public override UnityEngine.Component StartClaim()
    {
        // Reuses the window already in a loaded scene, or builds one from its prefab.
        var window = UIManager.UI<GetFurnitureMainGift>();
        window.Show();
        return window;
    }
}
