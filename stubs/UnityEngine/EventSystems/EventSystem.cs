// Stand-in for UnityEngine.EventSystems: the event data, the handler interfaces, the raycasters and an EventSystem
// that turns the runner's mouse and keys into pointer events (enter/exit, down/up/click, drag, scroll) for the object
// under the mouse (screen-space UI first, then what a camera's Physics2DRaycaster hits), and submit (Return, pad A)
// and cancel (Escape, pad B) for the selected object. Handlers are found up the hierarchy, as ExecuteEvents does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public class BaseEventData
    {
        public bool used { get; private set; }
        public void Use() { used = true; }
        public void Reset() { used = false; }
        /// <summary>
        /// Read-only here and taken from EventSystem.current; Unity's BaseEventData gets it from
        /// the EventSystem passed to its constructor and can also set it.
        /// </summary>
        public GameObject selectedObject { get { return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null; } }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
        public Vector2 position, delta, pressPosition, scrollDelta;
        public bool dragging, eligibleForClick;
        public int clickCount;
        public GameObject pointerEnter, pointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast;
        public List<GameObject> hovered = new List<GameObject>();
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int index, depth, sortingLayer, sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
        public bool isValid { get { return gameObject != null; } }
    }

    public abstract class BaseRaycaster : MonoBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public virtual Camera eventCamera { get { return null; } }
        internal virtual bool is_ui { get { return false; } }
    }

    public class Physics2DRaycaster : BaseRaycaster
    {
        int event_mask = -1;
        protected Physics2DRaycaster() { }
        public LayerMask eventMask { get { return event_mask; } set { event_mask = value; } }
        public int finalEventMask { get { var cam = eventCamera; return cam != null ? cam.cullingMask & event_mask : -1; } }
        public override Camera eventCamera { get { return GetComponent<Camera>(); } }
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera;
            if (cam == null) return;
            var ray = cam.ScreenPointToRay(eventData.position);
            // Each hit gets only its object, module, distance and index; Unity also fills
            // worldPosition, screenPosition and the sorting values of the hit's renderer.
            foreach (var hit in Physics2D.GetRayIntersectionAll(ray, cam.farClipPlane - cam.nearClipPlane, finalEventMask))
                resultAppendList.Add(new RaycastResult { gameObject = hit.collider.gameObject, module = this, distance = hit.distance, index = resultAppendList.Count });
        }
    }

    public static class ExecuteEvents
    {
        public static GameObject GetEventHandler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }
        public static bool Execute<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            var handlers = go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var h in handlers) try { call(h); } catch (Exception e) { Debug.LogException(e); }   // logged, and the frame goes on
            return handlers.Count > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : IEventSystemHandler
        {
            var target = GetEventHandler<T>(go);
            if (target != null) Execute(target, call);
            return target;
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public bool sendNavigationEvents { get; set; } = true;
        /// <summary>
        /// Defaults to 5 here; Unity's default is 10 pixels.
        /// </summary>
        public int pixelDragThreshold { get; set; } = 5;
        readonly PointerEventData[] pointers = { new PointerEventData { button = PointerEventData.InputButton.Left }, new PointerEventData { button = PointerEventData.InputButton.Right }, new PointerEventData { button = PointerEventData.InputButton.Middle } };
        readonly List<GameObject> hovered = new List<GameObject>();
        Vector2 last_position;

        /// <summary>
        /// The last one enabled becomes current, and disabling it leaves none; Unity keeps every
        /// enabled EventSystem in a list whose first entry is current, so enabling a second one
        /// does not make it current.
        /// </summary>
        protected virtual void OnEnable() { current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }
        protected virtual void Start() { if (currentSelectedGameObject == null && firstSelectedGameObject != null) SetSelectedGameObject(firstSelectedGameObject); }

        public void SetSelectedGameObject(GameObject go)
        {
            if (go == currentSelectedGameObject) return;
            var data = new BaseEventData();
            ExecuteEvents.Execute<IDeselectHandler>(currentSelectedGameObject, h => h.OnDeselect(data));
            currentSelectedGameObject = go;
            ExecuteEvents.Execute<ISelectHandler>(go, h => h.OnSelect(data));
        }

        // Everything under the screen point: UI graphics of the screen-space canvases (topmost first), then the
        // world raycasters' hits.
        public void RaycastAll(PointerEventData data, List<RaycastResult> results)
        {
            results.Clear();
            var modules = FindObjectsOfType<BaseRaycaster>().Where(m => m.isActiveAndEnabled).OrderBy(m => m.is_ui ? 0 : 1).ToList();
            foreach (var m in modules) m.Raycast(data, results);
            // Overlay UI is on top of everything; the rest by its camera (the higher depth first), then the nearer first.
            var sorted = results.OrderBy(r => r.module.is_ui && r.module.eventCamera == null ? 0 : 1)
                .ThenByDescending(r => r.module.eventCamera != null ? r.module.eventCamera.depth : float.MaxValue)
                .ThenBy(r => r.module.is_ui && r.module.eventCamera == null ? 0 : r.distance).ToList();
            results.Clear();
            results.AddRange(sorted);
        }

        protected virtual void Update()
        {
            // Unity's EventSystem hands input to a BaseInputModule such as StandaloneInputModule;
            // here Update reads the mouse and keys itself.
            if (current != this) return;
            Vector2 pos = Input.mousePosition;
            var results = new List<RaycastResult>();
            var probe = new PointerEventData { position = pos };
            RaycastAll(probe, results);
            var hit = results.Count > 0 ? results[0] : new RaycastResult();
            var over = hit.gameObject;
            foreach (var p in pointers) { p.position = pos; p.delta = pos - last_position; p.pointerCurrentRaycast = hit; p.Reset(); }
            last_position = pos;
            Hover(pointers[0], over);
            for (int b = 0; b < 3; b++) Press(pointers[b], b, over);
            if (Input.mouseScrollDelta != Vector2.zero)
            {
                var p = pointers[0];
                p.scrollDelta = Input.mouseScrollDelta;
                ExecuteEvents.ExecuteHierarchy<IScrollHandler>(over, h => h.OnScroll(p));
            }
            // Only submit and cancel go to the selected object; Unity's module also sends move
            // events from the axes and an update-selected event each frame.
            if (!sendNavigationEvents) return;
            var data = new BaseEventData();
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Joystick1Button0))
                ExecuteEvents.Execute<ISubmitHandler>(currentSelectedGameObject, h => h.OnSubmit(data));
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Joystick1Button1))
                ExecuteEvents.Execute<ICancelHandler>(currentSelectedGameObject, h => h.OnCancel(data));
        }

        void Hover(PointerEventData p, GameObject over)
        {
            var chain = new List<GameObject>();
            for (var t = over != null ? over.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (var go in hovered.ToList())
                if (!chain.Contains(go) || !go)
                {
                    hovered.Remove(go);
                    p.hovered = hovered;
                    if (go) ExecuteEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(p));
                }
            for (int i = chain.Count - 1; i >= 0; i--)
                if (!hovered.Contains(chain[i]))
                {
                    hovered.Add(chain[i]);
                    p.hovered = hovered;
                    ExecuteEvents.Execute<IPointerEnterHandler>(chain[i], h => h.OnPointerEnter(p));
                }
            p.pointerEnter = over;
            foreach (var q in pointers) q.hovered = hovered;
        }

        void Press(PointerEventData p, int button, GameObject over)
        {
            if (Input.GetMouseButtonDown(button))
            {
                p.pressPosition = p.position;
                p.eligibleForClick = true;
                p.dragging = false;
                var down = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(p));
                p.pointerPress = down ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            }
            else if (Input.GetMouseButton(button) && p.pointerDrag != null)
            {
                if (!p.dragging && (p.position - p.pressPosition).magnitude >= pixelDragThreshold)
                {
                    p.dragging = true;
                    ExecuteEvents.Execute<IBeginDragHandler>(p.pointerDrag, h => h.OnBeginDrag(p));
                }
                if (p.dragging && p.delta != Vector2.zero) ExecuteEvents.Execute<IDragHandler>(p.pointerDrag, h => h.OnDrag(p));
            }
            if (Input.GetMouseButtonUp(button))
            {
                ExecuteEvents.Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
                var click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                // clickCount only grows here, one per click, and is never reset; Unity's module
                // sets it on each press, counting quick repeated presses of the same object.
                if (p.eligibleForClick && click != null && click == p.pointerPress) { p.clickCount++; ExecuteEvents.Execute<IPointerClickHandler>(click, h => h.OnPointerClick(p)); }
                if (p.dragging && p.pointerDrag != null) ExecuteEvents.Execute<IEndDragHandler>(p.pointerDrag, h => h.OnEndDrag(p));
                p.dragging = false; p.eligibleForClick = false; p.pointerPress = null; p.pointerDrag = null;
            }
        }
    }
}
