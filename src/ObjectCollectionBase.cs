/*
 * Tracks live instances in a static list, adding them in Awake and removing them in OnDestroy.
 * Each T gets its own list, and InstanceCollection casts every entry to T, so each entry must be a
 * T.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectCollectionBase<T> : MonoBehaviour
{
    protected static List<ObjectCollectionBase<T>> _instanceCollection = new List<ObjectCollectionBase<T>>();

    /// <summary>
    /// A subclass that overrides this must call base, or the instance never enters the list.
    /// </summary>
    protected virtual void Awake()
    {
        _instanceCollection.Add(this);
    }

    protected virtual void OnDestroy()
    {
        _instanceCollection.Remove(this);
    }

    public static T[] InstanceCollection
    {
        get
        {
            return _instanceCollection.Cast<T>().ToArray();
        }
    }
}
