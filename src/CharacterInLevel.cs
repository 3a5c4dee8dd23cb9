/*
 * Spawns the active cat from its configuration under this object, and shows the pillow except for
 * "boxCat". It plays the happy trigger whenever the remaining goal count changes while the grid
 * loop is idle. It also feeds a random idle seed to the Animator every frame.
 */
using System.Linq;
using UnityEngine;

public class CharacterInLevel : MonoBehaviour {
    public bool bubbleShow { get; set; }
    private Animator animator;
    private Collector collector;
    private GridLoop loop;
    int lastTarget;

    int CurTarget {
        get {
            // Remaining items over all collector goals. For example, goals of 5 with 2 collected
            // and 3 with 3 collected give 3.
            return collector.children.Select(i=>(int)(i.target-i.collected)).Sum();
        }
    }

    private Cat cat;

    void Awake() {
        collector = GlobalCacheFinder.FindObjectOfType<Collector>();
        loop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
        var cat = CatPrefs.ActiveCatName;
        var conf = CatConf.Configs[cat];
        this.cat = conf.CreateCat();
        this.cat.transform.SetParent(transform, false);

        pillow.SetActive(this.cat.CatName != "boxCat");

        animator = this.cat.GetComponentInChildren<Animator>();
    }

    void Update() {
        if (animator==null || cat == null) {
            return;
        }
        // lastTarget starts at 0, so the first idle frame with items left also triggers happy.
        if (loop.state == GridLoop.LoopState.WAIT_CMD && CurTarget!=lastTarget) {
            lastTarget = CurTarget;
            Happy();
        }
        // Draws a new seed in [0, idleCount) on every frame.
        animator.SetInteger("seed", UnityEngine.Random.Range(0, cat.idleCount));
    }

    public GameObject pillow;

    public void Happy() {
        // Any exception from setting the trigger is swallowed.
        try {
            animator.SetTrigger("happy");
        } catch { }
    }
}
