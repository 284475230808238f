/*
 * A global message hub: listeners register a callback per EventType, and Broadcast calls every
 * callback registered for that type with the given arguments. A callback whose argument types do
 * not match those already registered for the type is refused.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// These are the four listener shapes, with zero to three arguments; all listeners of one event
/// share a single shape.
/// </summary>
public delegate void CallBack();
public delegate void CallBack<T>(T arg);
public delegate void CallBack<T, X>(T arg1, X arg2);
public delegate void CallBack<T, X, Y>(T arg1, X arg2, Y arg3);

public class EventCenter
{
    /// <summary>
    /// Each event maps to one multicast delegate that holds all of its listeners.
    /// </summary>
    private static Dictionary<EventType, Delegate> m_EventTable = new Dictionary<EventType, Delegate>();

    private static void OnListenerAdding(EventType eventType, Delegate callBack)
    {
        // A null entry lets the cast in AddListener succeed, because adding a callback to null
        // yields the callback itself.
        if (!m_EventTable.ContainsKey(eventType))
        {
            m_EventTable.Add(eventType, null);
        }
        Delegate d = m_EventTable[eventType];
        // The delegate type must match exactly: with a CallBack<int> registered, adding a
        // CallBack<float> for the same event throws and leaves the table as it was.
        if (d != null && d.GetType() != callBack.GetType())
        {
            throw new Exception(string.Format("event {0} carries {1}, not {2}", eventType, d.GetType(), callBack.GetType()));
        }
    }

    private static void OnListenerRemoved(EventType eventType)
    {
        // Dropping the emptied entry lets the event take listeners of another shape later.
        if (m_EventTable.ContainsKey(eventType) && m_EventTable[eventType] == null)
        {
            m_EventTable.Remove(eventType);
        }
    }

    public static void AddListener(EventType eventType, CallBack callBack)
    {
        OnListenerAdding(eventType, callBack);
        // Adding the same callback twice registers it twice, and it then runs twice per Broadcast.
        m_EventTable[eventType] = (CallBack)m_EventTable[eventType] + callBack;
    }
    public static void AddListener<T>(EventType eventType, CallBack<T> callBack)
    {
        OnListenerAdding(eventType, callBack);
        m_EventTable[eventType] = (CallBack<T>)m_EventTable[eventType] + callBack;
    }
    public static void AddListener<T, X>(EventType eventType, CallBack<T, X> callBack)
    {
        OnListenerAdding(eventType, callBack);
        m_EventTable[eventType] = (CallBack<T, X>)m_EventTable[eventType] + callBack;
    }
    public static void AddListener<T, X, Y>(EventType eventType, CallBack<T, X, Y> callBack)
    {
        OnListenerAdding(eventType, callBack);
        m_EventTable[eventType] = (CallBack<T, X, Y>)m_EventTable[eventType] + callBack;
    }

    public static void RemoveListener(EventType eventType, CallBack callBack)
    {
        if (!m_EventTable.ContainsKey(eventType)) return;
        // Subtraction removes the last matching registration and leaves the delegate unchanged if
        // the callback is absent; if the stored listeners have another shape, this cast throws.
        m_EventTable[eventType] = (CallBack)m_EventTable[eventType] - callBack;
        OnListenerRemoved(eventType);
    }
    public static void RemoveListener<T>(EventType eventType, CallBack<T> callBack)
    {
        if (!m_EventTable.ContainsKey(eventType)) return;
        m_EventTable[eventType] = (CallBack<T>)m_EventTable[eventType] - callBack;
        OnListenerRemoved(eventType);
    }
    public static void RemoveListener<T, X>(EventType eventType, CallBack<T, X> callBack)
    {
        if (!m_EventTable.ContainsKey(eventType)) return;
        m_EventTable[eventType] = (CallBack<T, X>)m_EventTable[eventType] - callBack;
        OnListenerRemoved(eventType);
    }
    public static void RemoveListener<T, X, Y>(EventType eventType, CallBack<T, X, Y> callBack)
    {
        if (!m_EventTable.ContainsKey(eventType)) return;
        m_EventTable[eventType] = (CallBack<T, X, Y>)m_EventTable[eventType] - callBack;
        OnListenerRemoved(eventType);
    }

    public static void Broadcast(EventType eventType)
    {
        Delegate d;
        // Broadcast does nothing when nobody listens or the shapes differ; type arguments come
        // from the call, so Broadcast(e, 5) reaches CallBack<int> listeners but not
        // CallBack<float> ones.
        if (m_EventTable.TryGetValue(eventType, out d) && d is CallBack callBack) callBack();
    }
    public static void Broadcast<T>(EventType eventType, T arg)
    {
        Delegate d;
        // An exception thrown by one listener stops the listeners after it from running.
        if (m_EventTable.TryGetValue(eventType, out d) && d is CallBack<T> callBack) callBack(arg);
    }
    public static void Broadcast<T, X>(EventType eventType, T arg1, X arg2)
    {
        Delegate d;
        if (m_EventTable.TryGetValue(eventType, out d) && d is CallBack<T, X> callBack) callBack(arg1, arg2);
    }
    public static void Broadcast<T, X, Y>(EventType eventType, T arg1, X arg2, Y arg3)
    {
        Delegate d;
        if (m_EventTable.TryGetValue(eventType, out d) && d is CallBack<T, X, Y> callBack) callBack(arg1, arg2, arg3);
    }
}
