// Stand-in for MoreMountains.Tools events (MMEventManager, MMEventListener, MMGameEvent): not the
// real MoreMountains library. Each triggered event is delivered to the listeners of its type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public interface MMEventListenerBase { }
    public interface MMEventListener<T> : MMEventListenerBase { void OnMMEvent(T eventType); }

    public static class MMEventManager
    {
        static readonly Dictionary<Type, List<MMEventListenerBase>> _listeners = new Dictionary<Type, List<MMEventListenerBase>>();

        static MMEventManager() { EngineLoop.Resetting += () => _listeners.Clear(); }

        public static void AddListener<E>(MMEventListener<E> listener) where E : struct
        {
            if (!_listeners.TryGetValue(typeof(E), out var list)) _listeners[typeof(E)] = list = new List<MMEventListenerBase>();
            if (!list.Contains(listener)) list.Add(listener);
        }

        public static void RemoveListener<E>(MMEventListener<E> listener) where E : struct
        {
            if (_listeners.TryGetValue(typeof(E), out var list)) list.Remove(listener);
        }

        public static void TriggerEvent<E>(E newEvent) where E : struct
        {
            if (!_listeners.TryGetValue(typeof(E), out var list)) return;
            // Listeners run over a copy of the list, first subscriber first, whereas the real
            // manager walks its live list from the last subscriber back.
            foreach (MMEventListenerBase listener in list.ToArray()) ((MMEventListener<E>)listener).OnMMEvent(newEvent);
        }
    }

    public static class EventRegister
    {
        public static void MMEventStartListening<E>(this MMEventListener<E> caller) where E : struct { MMEventManager.AddListener(caller); }
        public static void MMEventStopListening<E>(this MMEventListener<E> caller) where E : struct { MMEventManager.RemoveListener(caller); }
    }

    public struct MMGameEvent
    {
        public string EventName;
        public MMGameEvent(string newName) { EventName = newName; }
        public static void Trigger(string newName) { MMEventManager.TriggerEvent(new MMGameEvent(newName)); }
    }

    [Serializable] public class MMTweenType { }

    public struct MMFadeInEvent
    {
        public float Duration;
        public int ID;
        /// <summary>
        /// This stub drops tween, ignoreTimeScale and worldPosition, which the real event carries.
        /// </summary>
        public static void Trigger(float duration, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            MMEventManager.TriggerEvent(new MMFadeInEvent { Duration = duration, ID = id });
        }
    }

    public struct MMFadeOutEvent
    {
        public float Duration;
        public int ID;
        public static void Trigger(float duration, MMTweenType tween, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = new Vector3())
        {
            MMEventManager.TriggerEvent(new MMFadeOutEvent { Duration = duration, ID = id });
        }
    }
}
