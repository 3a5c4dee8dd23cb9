/*
 * Base for a furniture picker panel with three toggle slots, each showing one variant of a room
 * slot. Show fills the slot icons from FurnitureConf and arms polling. Update then watches the
 * toggles; on each change it builds the chosen furniture into the room and overlays a pulsing copy
 * tinted by Lightning. Close plays the close animation, waits for the "closed" state, releases the
 * overlay and deactivates the panel. Room syncing is switched off while the panel is enabled, so
 * the preview is not overwritten.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractFurnitureSelector : MonoBehaviour {
    /// <summary>
    /// Nested component added to the overlay copy of the previewed furniture. It blends its images
    /// with the given material and pulses their alpha.
    /// </summary>
    public class Lightning : MonoBehaviour {
        Image[] images;
        float t;

        void Awake() {
            // Images are gathered once here, so children added later are never tinted.
            images = GetComponentsInChildren<Image>();
        }

        public void SetMaterial(Material additive) {
            foreach(var image in images) {
                image.material = additive;
            }
            // Calls Update once so the first tint is applied at once, not on the next frame.
            Update();
        }

        void Update() {
            // Alpha is sin(t * 6) / 10, so it swings between -0.1 and 0.1 with a period of about
            // 1.05 s; at t = 0.26, sin(1.56) ≈ 1 gives alpha ≈ 0.1.
            var color = new Color(1, 1, 1, Mathf.Sin(t * 6) / 10);
            foreach (var image in images) {
                if (image != null) {
                    image.color = color;
                }
            }
            t += Time.deltaTime;
        }

        void OnDisable() {
            foreach (var image in images) {
                image.material = null;
                image.color = Color.white;
            }
            // Clears the images and removes this component, so a reused instance comes back
            // untinted and unpulsed.
            Destroy(this);
        }
    }

    protected const int SLOT_COUNT = 3;

    public Image[] imageSlots;
    public Toggle[] toggles;
    public Material lightMaterial;

    Animator ani;

    protected string selected;
    bool needSelect;

    Lightning lights;

    /// <summary>
    /// Subclasses must supply at least SLOT_COUNT names, each a key in FurnitureConf.Configs; Show
    /// and Update index it from 0 to 2.
    /// </summary>
    protected abstract string[] Variants { get; }

    protected static Room room {
        get { return GlobalCacheFinder.FindObjectOfType<Room>(); }
    }

    protected virtual void Awake() {
        ani = GetComponent<Animator>();
    }

    public virtual void Show() {
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        ani.Rebind();

        for (int i = 0; i < SLOT_COUNT; i++) {
            var conf = FurnitureConf.Configs[Variants[i]];
            imageSlots[i].sprite = conf.Icon;
        }

        // Resetting selected to null makes the next Update treat whatever toggle is on as a change
        // and rebuild the preview.
        selected = null;
        needSelect = true;

        room.CentrifySlot(FurnitureConf.Configs[Variants[0]].RoomSlotName);
    }

    protected virtual void Update() {
        if (!needSelect)
            return;

        string nextSelected = null;
        // If several toggles are on, the highest index wins, because later matches overwrite
        // nextSelected.
        for (int i = 0; i < SLOT_COUNT; i++) {
            if (toggles[i].isOn) {
                nextSelected = Variants[i];
            }
        }

        if (nextSelected != selected) {
            selected = nextSelected;
            var conf = FurnitureConf.Configs[selected];
            var inst = conf.CreateFurniture();

            // The overlay is built only when SetupSlot reports success. The previous overlay is
            // released first, so at most one exists.
            if (GlobalCacheFinder.GetComponentCached<SlotConf>(room).SetupSlot(conf.RoomSlotName, inst.transform, true)) {
                if (lights != null) lights.PoolRelease();
                var lightGo = conf.CreateFurniture();
                // The copy takes the parent of the placed instance, with worldPositionStays false,
                // so it keeps its local placement under that parent.
                lightGo.transform.SetParent(inst.transform.parent, false);
                lights = lightGo.AddComponent<Lightning>();
                lights.SetMaterial(lightMaterial);
            }
        }
    }

    protected void Close() {
        // Clearing needSelect first stops Update from building new previews during the close
        // animation.
        needSelect = false;
        ani.SetTrigger("close");
        StartCoroutine(WaitAndDisable());
    }

    IEnumerator WaitAndDisable() {
        yield return new WaitUntil(() => ani.GetCurrentAnimatorStateInfo(0).IsName("closed"));

        if (lights != null) {
            lights.PoolRelease();
        }

        gameObject.SetActive(false);
    }

    void OnEnable() {
        room.syncEnabled = false;
    }

    void OnDisable() {
        // Turning sync back on and calling Sync at once lets the room replace the preview with its
        // synced state.
        room.syncEnabled = true;
        room.Sync();
    }
}
