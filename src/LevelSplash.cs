/*
 * Serialized splash data only: tip entries, each pairing a sprite with item types, a target Image,
 * and a private weighted-sprite holder.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSplash : MonoBehaviour {
    private class SpritesWeight {
        public Sprite sprite;
        public SplashPrefs prefs;
        public int weight;
    }

    [SerializeField]
    TipsConfig[] tips;

    [SerializeField]
    Image img;

    [System.Serializable]
    struct TipsConfig {
        public Sprite sprite;
        public ItemType[] types;
    }
}
