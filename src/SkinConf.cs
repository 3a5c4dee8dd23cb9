/*
 * Swaps sprites on SpriteRenderer or Image components according to named skins, applying
 * defaultSkinName on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinConf : MonoBehaviour
{
    [System.Serializable]
    public class SkinSpriteReplacement
    {
        public Component renderer;
        public Sprite sprite;
    }
    [System.Serializable]
    public class Skin
    {
        public string name;
        public SkinSpriteReplacement[] spriteReplacement;
    }

    const string DEFAULT_SKIN_NAME = "default";
    const string SKIN_MARKER = "-skin-";
    const string SKINS_SPLIT_MARKER = "-";
    const string PATH_SEPARATOR = "/";

    public Skin[] skins;
    public string defaultSkinName = DEFAULT_SKIN_NAME;

    public void ApplySkin(string skinName)
    {
        foreach (var i in skins)
        {
            // Every skin with a matching name is applied in array order, so when names repeat, the
            // later skin's sprites remain.
            if (i.name != skinName) continue;

            foreach (var j in i.spriteReplacement)
            {
                // Replacements whose renderer is neither a SpriteRenderer nor an Image are
                // skipped.
                if (j.renderer is SpriteRenderer)
                {
                    ((SpriteRenderer)j.renderer).sprite = j.sprite;
                }
                else if (j.renderer is Image)
                {
                    ((Image)j.renderer).sprite = j.sprite;
                }
            }
        }
    }

    void Awake()
    {
        // An empty defaultSkinName leaves the sprites as authored.
        if (!string.IsNullOrEmpty(defaultSkinName))
        {
            ApplySkin(defaultSkinName);            
        }
    }
}
