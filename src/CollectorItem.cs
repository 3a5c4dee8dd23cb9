/*
 * Shows one collection goal: the item's sprite, an optional shadow and the amount still to
 * collect. Changing collected or target refreshes the text and restarts a bounce that Update plays
 * on the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectorItem : MonoBehaviour
{
    public uint collected
    {
        get
        {
            return _collected;
        }
        set
        {
            _collected = value;
            changeText();
        }
    }
    public uint target
    {
        get
        {
            return _target;
        }
        set
        {
            _target = value;
            changeText();
        }
    }

    public ItemType item
    {
        get
        {
            return _item;
        }
        set
        {
            _item = value;
            img.sprite = ItemFactoryConfig.Instance.GetSprite(_item);
            img.SetNativeSize();

            shadow.sprite = ItemFactoryConfig.Instance.GetShadow(_item);
            if (shadow.sprite == null)
            {
                shadow.gameObject.SetActive(false);
            }
            else
            {
                shadow.gameObject.SetActive(true);
                shadow.SetNativeSize();
            }
        }
    }

    /// <summary>
    /// Set when the goal is first met and cleared only in Awake, so the sound and the colour change
    /// happen once per component.
    /// </summary>
    private bool complite;

    private uint _collected = 0; 
    private uint _target;
    private ItemType _item;

    [SerializeField]
    private Image img;
    [SerializeField]
    private Image shadow;
    [SerializeField]
    private Text txt;

    public Color compliteColor = Color.green;

    private float scaleStage = 1f;

    private void changeText()
    {
        if(collected >= target && !complite)
        {
            complite = true;
            Broadcaster.Broadcast("PlayOneShot", "missionComplete");
            txt.color = compliteColor;
        }
        // The remaining count stops at 0, so 7 collected of 5 shows 0, and the uint subtraction
        // only runs when it cannot wrap.
        txt.text = (target>collected) ? (target - collected).ToString() : "0";
        // Restarts the bounce: a finished stage of 1 becomes 0, a stage of 0.8 becomes 0.2, and a
        // stage at or below 0.5 keeps running.
        if (scaleStage > .5f) scaleStage = 1 - scaleStage;
    }

    private void Update()
    {
        scaleStage += Time.deltaTime*3;
        scaleStage = Mathf.Clamp01(scaleStage);

        float k = item == ItemType.JAM? .2f : -.1f;

        img.transform.localScale = (.75f + k*Mathf.Sin(Mathf.PI * scaleStage)) * Vector3.one;
    }

    void Awake()
    {
        complite = false;
    }
}
