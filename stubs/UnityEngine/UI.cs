// Stand-in for UnityEngine.UI: the uGUI components the game uses, as MonoBehaviours that keep their values
// (text, colour, sprite, toggle state...) and fire their UnityEvents; nothing is drawn.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// This helper keeps only positions and offers only Clear; Unity's VertexHelper also keeps
    /// colours, UVs, normals and triangle indices, and can fill a mesh.
    /// </summary>
    public class VertexHelper
    {
        readonly System.Collections.Generic.List<Vector3> positions = new System.Collections.Generic.List<Vector3>();
        public void Clear() => positions.Clear();
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        public bool raycastTarget = true;
        [NonSerialized] internal bool verticesDirty = true, materialDirty = true;

        public RectTransform rectTransform => transform as RectTransform;
        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual Material material { get { return m_Material; } set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual void SetVerticesDirty() => verticesDirty = true;
        public virtual void SetMaterialDirty() => materialDirty = true;
        /// <summary>
        /// This only clears the helper; Unity's Graphic fills it with a quad covering the rect in
        /// the graphic's colour.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; SetVerticesDirty(); } }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetVerticesDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

        /// <summary>Sizes the rect to the sprite's pixel size (100 pixels per unit on both sprite and canvas).</summary>
        public void SetNativeSize()
        {
            if (m_Sprite == null) return;
            var r = m_Sprite.rect;
            rectTransform.sizeDelta = new Vector2(r.width, r.height);
            SetVerticesDirty();
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetVerticesDirty(); } }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }

    public abstract class LayoutGroup : UIBehaviour { }
    public class VerticalLayoutGroup : LayoutGroup { }

    /// <summary>Base of the controls: interactable only when its own flag and every CanvasGroup above allow it.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable = true;

        public virtual bool IsInteractable() => interactable && CanvasGroup.Allows(gameObject, true, false);

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks the button here; Unity's Button reacts only to the left
            // button.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public ToggleGroup group
        {
            get { return m_Group; }
            set { m_Group = value; if (m_IsOn && value != null && IsActive()) value.NotifyToggleOn(this); }
        }

        /// <summary>Fires onValueChanged on a change; in a group, turning one on turns the others off, and the
        /// last one on cannot be turned off unless the group allows it.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()
                    && (m_IsOn || (!m_Group.allowSwitchOff && !m_Group.AnyTogglesOn())))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, any pointer button flips the toggle here, while Unity's Toggle
            // reacts only to the left button.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        Toggle[] Toggles() => FindObjectsOfType<Toggle>().Where(t => t.group == this).ToArray();
        internal bool AnyTogglesOn() => Toggles().Any(t => t.isOn);
        internal void NotifyToggleOn(Toggle on)
        {
            foreach (var t in Toggles()) if (t != on) t.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        /// <summary>Invoked by the host when the user finishes typing.</summary>
        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField] string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    /// <summary>Keeps the content rect; the normalized position is where the viewport (this rect) sits along
    /// the content, and onValueChanged fires after a frame in which the content moved.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        Vector3 lastContentPosition;

        public float horizontalNormalizedPosition
        {
            get
            {
                if (content == null) return 0f;
                Bounds(out var c0, out var c2, out var v0, out var v2);
                float hidden = (c2.x - c0.x) - (v2.x - v0.x);
                if (hidden <= 0) return v0.x > c0.x + 1e-4f ? 1f : 0f;
                return (v0.x - c0.x) / hidden;
            }
            set
            {
                if (content == null) return;
                Bounds(out var c0, out var c2, out var v0, out var v2);
                float hidden = (c2.x - c0.x) - (v2.x - v0.x);
                content.position += new Vector3(v0.x - value * hidden - c0.x, 0f, 0f);
            }
        }

        void Bounds(out Vector3 c0, out Vector3 c2, out Vector3 v0, out Vector3 v2)
        {
            var c = new Vector3[4];
            var v = new Vector3[4];
            content.GetWorldCorners(c);
            ((RectTransform)transform).GetWorldCorners(v);
            c0 = c[0]; c2 = c[2]; v0 = v[0]; v2 = v[2];
        }

        void LateUpdate()
        {
            if (content == null || content.localPosition == lastContentPosition) return;
            lastContentPosition = content.localPosition;
            Bounds(out var c0, out var c2, out var v0, out var v2);
            float hiddenY = (c2.y - c0.y) - (v2.y - v0.y);
            float y = hiddenY <= 0 ? (v0.y > c0.y + 1e-4f ? 1f : 0f) : (v0.y - c0.y) / hiddenY;
            onValueChanged.Invoke(new Vector2(horizontalNormalizedPosition, y));
        }
    }
}

/// <summary>Outline effect used by the game's buttons (a plug-in script in the original project).</summary>
public class BetterOutline : UnityEngine.UI.Shadow { }
