/*
 * Base for level-keyed gift assets; each subclass opens its own claim UI through StartClaim.
 */
using System.Linq;
using UnityEngine;

public abstract class MainGiftConfig : ValidScriptable
{
    private const string PATH = "meta/mainGift";

    static MainGiftConfig[] configs;

    public int lvl;
    public bool autoClaim;

    public static MainGiftConfig[] Configs
    {
        get
        {
            // In play mode the assets load once; outside play mode they reload on every read.
            // NextGift relies on the ascending lvl order.
            if (configs == null || !Application.isPlaying)
            {
                configs = LoadConfigArray().OrderBy(i => i.lvl).ToArray();
            }
            return configs;
        }
    }

    public abstract Component StartClaim();
    protected static MainGiftConfig[] LoadConfigArray()
    {
        return Load<MainGiftConfig>(PATH);
    }
}
