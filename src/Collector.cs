/*
 * Tracks progress toward a level's goals. Assigning a descriptor rebinds the child items to its
 * targets. Each ItemCollected event plays a sound and counts toward the goal with the same item
 * type. When all goals are met for the first time, it waits for the grid loop to be idle and then
 * sends CollectionCompleted once.
 */
using UnityEngine;

public class Collector : MonoBehaviour {

    public CollectorItem[] children;
    private GridLoop loop;
    [SerializeField,ReadOnly]
    private bool _completed;
    /// <summary>
    /// Set on the first call that finds every goal met. Cleared only when a new descriptor is
    /// assigned.
    /// </summary>
    public bool completed { get { return _completed; } }

    void Awake() {
        loop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
        Broadcaster.Subscribe(gameObject, "ItemCollected");
    }

    LevelDescriptor _descriptor;
    public LevelDescriptor descriptor {
        get { return _descriptor; }
        set { 
            // The setter always rebinds, so even reassigning the same descriptor resets all
            // collected counts.
            _descriptor = value;
            ReLoad();
        }
    }

    void ReLoad() {
        var target = descriptor.target;
        // The first target.Length child items, hidden ones included, are reused in order; there
        // must be at least that many or indexing throws.
        children = new CollectorItem[target.Length];
        var elms = GetComponentsInChildren<CollectorItem>(true);
        for (var i=0;i<target.Length;i++) {
            var child = elms[i];
            child.target = target[i].count;
            child.collected = 0;
            child.item = target[i].itemType;
            children [i] = child;
        }
        // Shows the reused child items and hides the extra ones.
        for (int j = 0; j < elms.Length; j++) {
            elms[j].gameObject.SetActive(j<target.Length);
        }
        _completed = false;
    }

    public void ItemCollected(ItemType evt) {
        var completed = true;
        if(evt == ItemType.BOMB) {
            Broadcaster.Broadcast("PlayOneShot","wok");
        }
        if (evt == ItemType.THREE_BALL) {
            Broadcaster.Broadcast("PlayOneShot", "double");
        }
        foreach (var child in children) {
            if (evt == ItemType.THREE_BALL) {
                Broadcaster.Broadcast("PlayOneShot", "double");
            }
            switch (evt) {
                case ItemType.DIRTY_BASE1:
                case ItemType.DIRTY_BASE2:
                case ItemType.DIRTY_BASE3:
                case ItemType.DIRTY_BASE4:
                case ItemType.DIRTY_BASE5:
                case ItemType.DIRTY_BASE6:
                case ItemType.AL_DIRTY_EGG:
                    Broadcaster.Broadcast("PlayOneShot", "mud");
                    break;
                default:
                    Broadcaster.Broadcast("PlayOneShot", "Scored");
                    break;
            }
            // Only goals with a matching item type are incremented, so one event can advance
            // several goals of that type.
            if (child.item == evt) {
                child.collected++;
            }
            // Stays true only if every goal is met. For example, goals 3 and 2 with 3 and 1
            // collected give false.
            completed = child.collected >= child.target && completed;
        }
        
        // The _completed guard keeps the completion coroutine to one start per descriptor.
        if (completed && !_completed) {
            _completed = true;
            StartCoroutine(WaitAndComplete());
        }
    }

    /// <summary>
    /// Returns the collected count of the first goal with this type, or 0 if none has it.
    /// </summary>
    public uint GetCountCollectByType(ItemType type) {
        uint val = 0;
        foreach (var child in children) {
            if (child.item == type) {
                val = child.collected;
                break;
            }
        }
        return val;
    }

    System.Collections.IEnumerator WaitAndComplete() {
        // Polls each frame, so completion is only announced while the loop waits for a command.
        while (loop.state != GridLoop.LoopState.WAIT_CMD) { yield return null; }
        Broadcaster.SendEvent("CollectionCompleted");
    }
}
