// Stand-in for UnityEngine.UI's interactive parts: Selectable (highlight by pointer, Select), Button (onClick),
// Slider, Toggle, InputField, ContentSizeFitter and the GraphicRaycaster that finds the UI under the mouse
// for the EventSystem (a Graphic with raycastTarget whose rect holds the point; the last drawn is on top).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        bool pointer_inside, has_selection;
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        protected virtual void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { pointer_inside = false; }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        /// <summary>
        /// Only the flag is checked here; Unity also gives false when a parent CanvasGroup has
        /// interactable off.
        /// </summary>
        public virtual bool IsInteractable() { return interactable; }
        protected bool IsHighlighted(BaseEventData eventData) { return IsActive() && IsInteractable() && pointer_inside; }
        /// <summary>
        /// Always false here; Unity's Selectable reports true while the pointer is held down on it.
        /// </summary>
        protected bool IsPressed() { return false; }
        public bool IsActive() { return isActiveAndEnabled; }
        public virtual void OnPointerEnter(PointerEventData eventData) { pointer_inside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { pointer_inside = false; }
        public virtual void OnSelect(BaseEventData eventData) { has_selection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { has_selection = false; }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        // A press or a drag sets the value from where the pointer is along the slider (left = min, right = max).
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsActive() && IsInteractable()) SetFromPointer(eventData.position); }
        public virtual void OnDrag(PointerEventData eventData) { if (IsActive() && IsInteractable()) SetFromPointer(eventData.position); }
        /// <summary>
        /// Unity also honours the slider's direction and fill and handle rects; this stub maps only
        /// left to right over its own rect.
        /// </summary>
        void SetFromPointer(Vector2 screen)
        {
            var rt = transform as RectTransform;
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screen, null, out var local)) return;
            var r = rt.rect;
            normalizedValue = Mathf.Clamp01(r.width == 0 ? 0 : (local.x - r.xMin) / r.width);
        }
        public class SliderEvent : UnityEvent<float> { }
        float v;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get { return v; }
            set { float n = Mathf.Clamp(value, minValue, maxValue); if (wholeNumbers) n = Mathf.Round(n); if (n == v) return; v = n; onValueChanged.Invoke(v); }
        }
        public float normalizedValue { get { return maxValue == minValue ? 0 : (value - minValue) / (maxValue - minValue); } set { this.value = Mathf.Lerp(minValue, maxValue, value); } }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(on); } }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        string shown = "";
        bool replace;
        public string text { get { return shown; } set { shown = value ?? ""; if (textComponent != null) textComponent.text = shown; } }
        public Text textComponent { get; set; }
        // A field that shows its text is selected by a click; what is typed then replaces the text, then adds to it.
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable() && textComponent != null) { Select(); replace = true; } }
        protected virtual void Update()
        {
            if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject != gameObject || Input.inputString == "") return;
            text = (replace ? "" : text) + Input.inputString;
            replace = false;
        }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Never read in this stub; in Unity it makes the raycaster skip graphics facing away from
        /// the camera.
        /// </summary>
        public bool ignoreReversedGraphics { get; set; } = true;
        internal override bool is_ui { get { return true; } }
        // A canvas with no camera of its own is seen through the main camera.
        public override Camera eventCamera { get { var c = GetComponent<Canvas>(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera != null ? c.worldCamera : Camera.main; } }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // A screen-space camera canvas covers the screen as an overlay one does (its layout is in screen pixels),
            // but stands planeDistance in front of its camera, so what the camera sees nearer is hit first.
            var canvas = GetComponent<Canvas>();
            bool camera_space = canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera;
            var found = new List<Graphic>();
            Collect(transform, found);
            for (int i = found.Count - 1; i >= 0; i--)
                resultAppendList.Add(new RaycastResult { gameObject = found[i].gameObject, module = this, depth = i, index = resultAppendList.Count, distance = camera_space ? canvas.planeDistance : 0 });
            bool Hit(Graphic g) { return RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, camera_space ? null : eventCamera); }
            void Collect(Transform t, List<Graphic> into)
            {
                if (!t.gameObject.activeInHierarchy) return;
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts) return;
                var g = t.GetComponent<Graphic>();
                if (g != null && g.enabled && g.raycastTarget && g.rectTransform != null && Hit(g)) into.Add(g);
                foreach (Transform c in t) Collect(c, into);
            }
        }
    }
}
