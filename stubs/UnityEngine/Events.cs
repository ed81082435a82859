// Stand-in for the Unity engine: UnityEvent/UnityAction (listeners really invoked) and the EventSystems pointer interfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);
    public delegate void UnityAction<T0, T1, T2>(T0 a, T1 b, T2 c);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d);
    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    /// <summary>Holds runtime listeners (no persistent ones: scenes are not read).</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(Delegate d) { var i = listeners.FindLastIndex(x => x.Equals(d)); if (i >= 0) listeners.RemoveAt(i); }
        protected void Fire(params object[] args) { foreach (var d in listeners.ToArray()) d.DynamicInvoke(args); }
        public void RemoveAllListeners() => listeners.Clear();
        /// <summary>
        /// Always 0 in this stub, because persistent listeners are never loaded, whereas Unity
        /// returns the number of listeners serialized on the event.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        public string GetPersistentMethodName(int index) => "";
        /// <summary>
        /// Always null in this stub, unlike Unity, which returns the target object of the
        /// persistent listener at that index.
        /// </summary>
        public Object GetPersistentTarget(int index) => null;
        /// <summary>
        /// Does nothing in this stub, whereas Unity turns the persistent listener at that index on
        /// or off.
        /// </summary>
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        /// <summary>Test hook: how many runtime listeners are attached.</summary>
        public int ListenerCount => listeners.Count;
    }
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (var d in listeners.ToArray()) ((UnityAction)d)(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 a) { foreach (var d in listeners.ToArray()) ((UnityAction<T0>)d)(a); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 a, T1 b) { foreach (var d in listeners.ToArray()) ((UnityAction<T0, T1>)d)(a, b); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 a, T1 b, T2 c) { foreach (var d in listeners.ToArray()) ((UnityAction<T0, T1, T2>)d)(a, b, c); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);
        public void Invoke(T0 a, T1 b, T2 c, T3 d) { foreach (var x in listeners.ToArray()) ((UnityAction<T0, T1, T2, T3>)x)(a, b, c, d); }
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnValidate() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnCanvasGroupChanged() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() => used = true;
        public void Reset() => used = false;
        public GameObject selectedObject { get => m_EventSystem ? m_EventSystem.currentSelectedGameObject : null; set { if (m_EventSystem) m_EventSystem.SetSelectedGameObject(value); } }
    }
    public struct RaycastResult
    {
        public GameObject gameObject; public float distance, index; public int depth, sortingLayer, sortingOrder;
        public Vector3 worldPosition, worldNormal; public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int pointerId { get; set; } = -1;
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        /// <summary>
        /// Both event cameras are always null in this stub, whereas Unity takes them from the
        /// raycast module that hit the object.
        /// </summary>
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0;
    }
    public class AxisEventData : BaseEventData { public AxisEventData(EventSystem e) : base(e) { } public Vector2 moveVector { get; set; } }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;
        public bool sendNavigationEvents = true;
        public int pixelDragThreshold = 10;
        /// <summary>The first enabled EventSystem; a loaded scene without one gets a blank "EventSystem".</summary>
        public static EventSystem current
        {
            get
            {
                var e = FindObjectsOfType<EventSystem>().FirstOrDefault(x => x.isActiveAndEnabled);
                // When no enabled EventSystem exists, this stub creates a placeholder one as soon
                // as a scene is active, whereas Unity simply returns null.
                if (e == null && Engine.ActiveScene != "") e = new GameObject("EventSystem") { placeholder = true }.AddComponent<EventSystem>();
                return e;
            }
            // The setter ignores its value here, whereas Unity's setter makes the given system the
            // current one.
            set { }
        }
        public GameObject currentSelectedGameObject => selected;
        public GameObject firstSelectedGameObject { get; set; }
        public bool alreadySelecting => false;
        public void SetSelectedGameObject(GameObject g) => selected = g;
        /// <summary>
        /// The event data is ignored, and no deselect or select handlers are called on the old or
        /// new object, unlike Unity, which sends both.
        /// </summary>
        public void SetSelectedGameObject(GameObject g, BaseEventData d) => selected = g;
        /// <summary>
        /// Always false in this stub, because nothing is raycast, whereas Unity reports whether the
        /// pointer is over a UI object.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
        /// <summary>
        /// Only empties the list in this stub, whereas Unity fills it with the hits from every
        /// raycaster and sorts them.
        /// </summary>
        public void RaycastAll(PointerEventData d, List<RaycastResult> results) => results.Clear();
    }
    public abstract class BaseInputModule : UIBehaviour { }
    public class StandaloneInputModule : BaseInputModule { }
    public abstract class BaseRaycaster : UIBehaviour { }
    public class PhysicsRaycaster : BaseRaycaster { }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }
    /// <summary>
    /// Move, UpdateSelected and InitializePotentialDrag entries never fire here, because this stub
    /// does not implement those handlers, whereas Unity's EventTrigger does.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler, ISelectHandler, IDeselectHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID = EventTriggerType.PointerClick; public TriggerEvent callback = new TriggerEvent(); }
        [SerializeField] List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ??= new List<Entry>(); set => m_Delegates = value; }
        [Obsolete] public List<Entry> delegates { get => triggers; set => triggers = value; }
        void Run(EventTriggerType id, BaseEventData d) { foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback?.Invoke(d); }
        public virtual void OnPointerEnter(PointerEventData d) => Run(EventTriggerType.PointerEnter, d);
        public virtual void OnPointerExit(PointerEventData d) => Run(EventTriggerType.PointerExit, d);
        public virtual void OnPointerDown(PointerEventData d) => Run(EventTriggerType.PointerDown, d);
        public virtual void OnPointerUp(PointerEventData d) => Run(EventTriggerType.PointerUp, d);
        public virtual void OnPointerClick(PointerEventData d) => Run(EventTriggerType.PointerClick, d);
        public virtual void OnBeginDrag(PointerEventData d) => Run(EventTriggerType.BeginDrag, d);
        public virtual void OnDrag(PointerEventData d) => Run(EventTriggerType.Drag, d);
        public virtual void OnEndDrag(PointerEventData d) => Run(EventTriggerType.EndDrag, d);
        public virtual void OnDrop(PointerEventData d) => Run(EventTriggerType.Drop, d);
        public virtual void OnScroll(PointerEventData d) => Run(EventTriggerType.Scroll, d);
        public virtual void OnSelect(BaseEventData d) => Run(EventTriggerType.Select, d);
        public virtual void OnDeselect(BaseEventData d) => Run(EventTriggerType.Deselect, d);
        public virtual void OnSubmit(BaseEventData d) => Run(EventTriggerType.Submit, d);
        public virtual void OnCancel(BaseEventData d) => Run(EventTriggerType.Cancel, d);
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler => (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag((PointerEventData)d);
        public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);
        /// <summary>Calls the handler on every enabled behaviour of the object that has it; true if any did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData data, EventFunction<T> f) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var hs = target.comps.Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToArray();
            // An exception thrown by a handler propagates to the caller here and skips the
            // remaining handlers, whereas Unity catches it, logs it and continues.
            foreach (var h in hs) f(h, data);
            return hs.Length > 0;
        }
        /// <summary>Walks up from the object to the first one with a handler and runs it there.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData data, EventFunction<T> f) where T : IEventSystemHandler
        {
            for (var t = root ? root.transform : null; t != null; t = t.parent) if (Execute(t.gameObject, data, f)) return t.gameObject;
            return null;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root ? root.transform : null; t != null; t = t.parent) if (t.gameObject.comps.Any(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled))) return t.gameObject;
            return null;
        }
    }
}
