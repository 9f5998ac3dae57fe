using System;
using UnityEngine;

/// <summary>
/// Passes its GameObject's trigger messages on to listeners elsewhere, together with that GameObject.
/// </summary>
public class EventForwarder : MonoBehaviour
{
    public event Action<GameObject, Collider> onTriggerEnter;
    public event Action<GameObject, Collider> onTriggerExit;
    public event Action<GameObject, Collider> onTriggerStay;

    /// <summary>
    /// The forwarder on the GameObject, added on first use.
    /// </summary>
    public static EventForwarder Get(GameObject go)
    {
        var forwarder = go.GetComponent<EventForwarder>();
        return forwarder != null ? forwarder : go.AddComponent<EventForwarder>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (onTriggerEnter != null) onTriggerEnter(gameObject, other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (onTriggerExit != null) onTriggerExit(gameObject, other);
    }

    private void OnTriggerStay(Collider other)
    {
        if (onTriggerStay != null) onTriggerStay(gameObject, other);
    }
}
