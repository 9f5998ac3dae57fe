// Stand-in for the Advanced Inspector asset (AdvancedInspector): its inspector attributes and enums (editor-only, no
// behaviour here), RangeFloat, RangeInt and the serializable dictionary UDictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedInspector
{
    public class InspectAttribute : Attribute { }
    public class ReadOnlyAttribute : Attribute { }
    public class SpacingAttribute : Attribute { }
    public class DontAllowSceneObjectAttribute : Attribute { }
    /// <summary>
    /// This stub drops the name; the Advanced Inspector attribute keeps it to group fields in the
    /// inspector.
    /// </summary>
    public class GroupAttribute : Attribute { public GroupAttribute(string name) { } }
    public class RangeValueAttribute : Attribute { public RangeValueAttribute(float min, float max) { } }
    public class ExpandableAttribute : Attribute { public ExpandableAttribute(bool expandable) { } }
    public class ConstructorAttribute : Attribute { public ConstructorAttribute(string methodName) { } }
    public class EnumAttribute : Attribute { public EnumAttribute(bool masked) { } }
    public class HelpAttribute : Attribute { public HelpAttribute(HelpType type, HelpPosition position, string message) { } }

    public class CollectionAttribute : Attribute
    {
        public CollectionAttribute(CollectionDisplay display) { }
        public int Size { get; set; }
        public bool ExpandElements { get; set; }
    }

    public enum CollectionDisplay { List }
    public enum HelpType { Info }
    public enum HelpPosition { After }

    [Serializable]
    public struct RangeFloat
    {
        public float min, max;
        public RangeFloat(float min, float max) { this.min = min; this.max = max; }
    }

    [Serializable]
    public struct RangeInt
    {
        public int min, max;
        public RangeInt(int min, int max) { this.min = min; this.max = max; }
    }

    // A dictionary whose entries live in two serialized lists, so Unity serialization (and Instantiate) copies them.
    [Serializable]
    public class UDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        [SerializeField] private List<TKey> keys = new List<TKey>();
        [SerializeField] private List<TValue> values = new List<TValue>();

        public ICollection<TKey> Keys => keys;

        public TValue this[TKey key]
        {
            get { int i = IndexOf(key); if (i < 0) throw new KeyNotFoundException(key + " not found"); return values[i]; }
            set { int i = IndexOf(key); if (i < 0) Add(key, value); else values[i] = value; }
        }

        public void Add(TKey key, TValue value)
        {
            if (IndexOf(key) >= 0) throw new ArgumentException("An item with the same key has already been added: " + key);
            keys.Add(key);
            values.Add(value);
        }

        public bool ContainsKey(TKey key) => IndexOf(key) >= 0;

        public bool TryGetValue(TKey key, out TValue value)
        {
            int i = IndexOf(key);
            value = i < 0 ? default(TValue) : values[i];
            return i >= 0;
        }

        int IndexOf(TKey key) => keys.FindIndex(k => EqualityComparer<TKey>.Default.Equals(k, key));

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            for (int i = 0; i < keys.Count; i++) yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
