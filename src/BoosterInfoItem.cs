/*
 * Shows one boost configuration in a UI row: setting info copies its sprite, name and description
 * into the row's image and two texts.
 */
using UnityEngine;
using UnityEngine.UI;
using Boosts;

public class BoosterInfoItem : MonoBehaviour
{
    public Image ico;
    public Text title;
    public Text description;
    public BoostsConfig.BoostConfiguration info { set {
            ico.sprite = value.sprite;
            title.text = value.name;
            description.text = value.description;
        } }
}
