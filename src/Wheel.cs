/*
 * Fortune wheel window. Update turns the sectors by speed degrees per second, and the coroutines
 * steer that shared speed. Spin charges the price and speeds the wheel up; Stop slows it down;
 * ArrowArrange nudges the wheel until the arrow angle passes 125 degrees. After that the nearest
 * sector is highlighted and its boost shown, and Claim grants the boost, then re-initializes. The
 * arrange coroutine must be stopped before Spin takes over speed.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Wheel : ShadeWindow
{
    public Transform sectors;
    public Sprite activeSector;
    public Sprite inactiveSector;
    public Transform arrowCapitis;
    public SpriteRenderer resultIco;

    public Button spin;
    public Button stop;
    public Button claim;
    public GameObject freeSpin;
    public GameObject paidSpin;
    public Text spinPrice;
    public Button closeButton;

    public SpriteGroupColor spinRoot;

    public Text boosterCaption;
    public Text boosterInfo;

    public float speed = 10f;
    public float maxSpeed = 180f;

    private Animator animator;
    private Coroutine arrange;
    /// <summary>
    /// Re-evaluated on each use: the sector children that have a SpriteRenderer.
    /// </summary>
    private System.Collections.Generic.IEnumerable<SpriteRenderer> sectorRenderers { get { return sectors.OfType<Transform>().Select(i => i.GetComponent<SpriteRenderer>()).Where(i => i != null); } }

    private Collider2D[] sectorColliders = null;

    /// <summary>
    /// Direction from the wheel centre to the arrow point, in degrees from -180 to 180. A point
    /// straight above the centre gives 90.
    /// </summary>
    public float capitisAngle
    {
        get
        {
            var v = (Vector2)arrowCapitis.position - (Vector2)sectors.position;
            return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Random starting rotation of 0 to 359 whole degrees.
        sectors.eulerAngles -= new Vector3(0f, 0f, 1f) * Random.Range(0, 360);
        animator = transform.Find("main").Find("content").GetComponent<Animator>();
        sectorColliders = sectors.GetComponentsInChildren<Collider2D>();
        spin.onClick.AddListener(() => StartCoroutine(Spin()));
        stop.onClick.AddListener(() => StartCoroutine(Stop()));
        claim.onClick.AddListener(() => StartCoroutine(Claim()));
    }

    /// <summary>
    /// The sector whose angle is closest to the arrow angle. It also writes each sector's computed
    /// angle into its WheelSector while comparing.
    /// </summary>
    private SpriteRenderer currentSector
    {
        get
        {
            var a = capitisAngle;
            return sectorRenderers.OrderBy(i =>
            {
                var ca = SectorAngle(i);
                i.GetComponent<WheelSector>().angle = ca;
                return Mathf.Abs(ca - a);
            }).First();
        }
    }

    private float SectorAngle(Component i)
    {
        // Euler z lies between 0 and 360, so the sum lies between 112.5 and 472.5, and only the
        // lower loop ever applies. For z = 300, 412.5 becomes 52.5.
        var sa = i.transform.rotation.eulerAngles.z + 90f + 22.5f;
        while (sa < -180f) sa += 360f;
        while (sa > 180f) sa -= 360f;
        return sa;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Init();
    }

    /// <summary>
    /// Runs on every enable and after each claim. It restores the buttons and animator, shows the
    /// free or paid label, and starts the idle arrangement.
    /// </summary>
    private void Init()
    {
        animator.enabled = true;
        Reset();
        spinRoot.c = Color.white;
        animator.Rebind();
        spin.gameObject.SetActive(true);
        stop.gameObject.SetActive(false);
        claim.gameObject.SetActive(false);
        spin.interactable = true;
        closeButton.interactable = true;

        if (WheelPref.regenerated)
        {
            freeSpin.SetActive(true);
            paidSpin.SetActive(false);
        }
        else
        {
            freeSpin.SetActive(false);
            paidSpin.SetActive(true);
            spinPrice.text = WheelPref.spinCost.ToString();
        }

        arrange = StartCoroutine(ArrowArrange());
    }

    private void Update()
    {
        // Subtracting from z turns the wheel clockwise for positive speed and backwards for
        // negative speed.
        sectors.eulerAngles -= new Vector3(0f, 0f, 1f) * speed * Time.deltaTime;
        foreach (var i in sectorColliders)
        {
            // Above speed 70, sector colliders become triggers, so the arrow gets trigger events
            // instead of physical contacts.
            i.isTrigger = speed > 70;
        }

        var index = transform.GetSiblingIndex();
        var parent = transform.parent;
        bool spinRootActive = true;
        // Hides spinRoot while any later active sibling is tagged as a window or as needing the
        // top panel.
        for (var i = index + 1; i < parent.childCount; i++)
        {
            var t = parent.GetChild(i);
            if (t.gameObject.activeSelf)
            {
                if (t.gameObject.tag.Contains("window") || t.gameObject.tag.Contains("needTopPanel"))
                {
                    spinRootActive = false;
                }
            }
        }

        spinRoot.gameObject.SetActive(spinRootActive);
    }

    private IEnumerator Spin()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        var price = WheelPref.spinCost;
        // Kept for Claim, which passes the price of the last spin along with the granted boost.
        lastPrice = price;
        if (UserPrefs.crystals < price)
        {
            // Too few crystals opens the shop with the "Wheel" reference and cancels the spin.
            UIManager.UI<ShopWindow>().Show("Wheel");
            yield break;
        }
        new Net.OpLogConnector.WheelOpLog(price > 0 ? "PAID" : "FREE").Save();

        if (price > 0)
        {
            UserPrefs.DecCrystals((uint)price, "WHEEL");
            Broadcaster.Broadcast("PlayOneShot", "Buy_Shop");
        }
        WheelPref.AddSpin();
        spin.interactable = false;
        animator.Rebind();
        closeButton.interactable = false;

        // Stops the arrange coroutine so it no longer changes speed during the spin.
        StopCoroutine(arrange);
        speed = 0;
        foreach (var i in sectorRenderers)
        {
            i.sprite = inactiveSector;
        }

        // t grows by half a frame time, so speed reaches maxSpeed after about 2 seconds. With
        // maxSpeed 180, speed is 90 at t = 0.5.
        for (var t = 0f; t < 1f; t += Time.deltaTime / 2f)
        {
            speed = t * maxSpeed;
            yield return null;
        }

        spin.gameObject.SetActive(false);
        stop.gameObject.SetActive(true);
        stop.interactable = true;
        
    }

    private IEnumerator Stop()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        stop.interactable = false;
        // s is the number of degrees to coast. Slowing evenly from maxSpeed to zero over maxTime
        // covers maxSpeed·maxTime/2 = s degrees. With s = 900 and maxSpeed 180: maxTime is 10 s
        // and d is 18 degrees per second².
        var s = Random.Range(720, 1080);
        var maxTime = 2 * s / maxSpeed;
        var d = maxSpeed / maxTime;
        // Also ends once speed drops to 1 or below.
        for (var t = 0f; t < maxTime && speed > 1f; t += Time.deltaTime)
        {
            speed -= Time.deltaTime * d;
            yield return null;
        }
        yield return ArrowArrange();
        currentSector.sprite = activeSector;
        yield return new WaitForSeconds(0.5f);

        resultIco.sprite = currentSector.transform.Find("ico").GetComponent<SpriteRenderer>().sprite;
        var tp = currentSector.GetComponent<WheelSector>().boost;
        var cfg = Boosts.BoostsConfig.Instance.boostConfigList.Where(i => i.type == tp).First();
        boosterCaption.text = cfg.name;
        boosterInfo.text = cfg.description;
        animator.SetTrigger("show");
        Broadcaster.Broadcast("PlayOneShot", "Roullete_win");
        stop.gameObject.SetActive(false);
        claim.gameObject.SetActive(true);
        claim.interactable = true;
        
    }

    /// <summary>
    /// Leaves the arrow angle at 125 degrees or more with speed 0. Below a sector angle of 112, it
    /// runs the wheel backwards until the arrow passes 125, then lets speed climb back to zero.
    /// Otherwise it creeps forward at up to about 1, then brakes. Speed changes by 0.1 each frame.
    /// </summary>
    private IEnumerator ArrowArrange()
    {
        if (SectorAngle(currentSector) < 112)
        {
            while (capitisAngle < 125f)
            {
                speed -= 0.1f;
                yield return null;
            }
            while (speed < 0)
            {
                speed += 0.1f;
                yield return null;
            }
        }
        else
        {
            while (capitisAngle < 125f)
            {
                if (speed < 1)
                {
                    speed += 0.1f;
                }
                yield return null;
            }
            while (speed > 0)
            {
                speed -= 0.1f;
                yield return null;
            }
        }
        speed = 0f;
    }

    private IEnumerator Claim()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        animator.SetTrigger("hide");
        new BoostPrefs(currentSector.GetComponent<WheelSector>().boost).IncCount("WHEEL", 1, null, 0, lastPrice);
        // Waits until the base layer reaches the "idle" state before resetting the wheel.
        yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("idle"));
        Init();
    }

    private void Reset()
    {
        speed = 0f;
        foreach (var i in sectorRenderers)
        {
            i.sprite = inactiveSector;
        }
    }

    /// <summary>
    /// Price of the most recent spin; 0 for a free spin.
    /// </summary>
    public static int lastPrice = 0;
}
