/*
 * Static helpers that attach a parameterless Action to a Unity EventSystems EventTrigger component
 * for pointer-down, pointer-up, drag or end-drag. Each helper builds a new Entry with the event
 * type, wraps the action in a listener that ignores the event data, and appends the entry to the
 * component's triggers list. A null component is ignored. Calling a helper twice adds two entries,
 * so the action then runs twice per event.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Entity
{
    /// <summary>
    /// This class shares its name with the Unity component, which is why the parameters spell out
    /// UnityEngine.EventSystems.EventTrigger in full.
    /// </summary>
    public class EventTrigger
    {
        public static void SetButtonDownEvent(UnityEngine.EventSystems.EventTrigger eventTrigger, Action f)
        {
            if (eventTrigger == null)
            {
                return;
            }
            UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            // The BaseEventData argument is discarded, and f runs when the event fires, not now.
            entry.callback.AddListener(delegate (BaseEventData ev) { f(); });
            eventTrigger.triggers.Add(entry);
        }

        public static void SetButtonUpEvent(UnityEngine.EventSystems.EventTrigger eventTrigger, Action f)
        {
            if (eventTrigger == null)
            {
                return;
            }
            UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback.AddListener(delegate (BaseEventData ev) { f(); });
            eventTrigger.triggers.Add(entry);
        }

        public static void SetButtonDragEvent(UnityEngine.EventSystems.EventTrigger eventTrigger, Action f)
        {
            if (eventTrigger == null)
            {
                return;
            }
            UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry();
            entry.eventID = EventTriggerType.Drag;
            entry.callback.AddListener(delegate (BaseEventData ev) { f(); });
            eventTrigger.triggers.Add(entry);
        }

        public static void SetButtonEndDragEvent(UnityEngine.EventSystems.EventTrigger eventTrigger, Action f)
        {
            if (eventTrigger == null)
            {
                return;
            }
            UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry();
            entry.eventID = EventTriggerType.EndDrag;
            entry.callback.AddListener(delegate (BaseEventData ev) { f(); });
            eventTrigger.triggers.Add(entry);
        }
    }
}
