/*
 * Immutable pair with value equality. == compares the items with object.Equals, both Equals
 * overloads delegate to it, and the hash combines the hashes of both items.
 */
using System;

public sealed class Tuple<T1, T2>
{
    private readonly T1 item1;
    private readonly T2 item2;
    public Tuple(T1 item1, T2 item2)
    {
        this.item1 = item1;
        this.item2 = item2;
    }
    public T1 Item1 { get { return item1; } }
    public T2 Item2 { get { return item2; } }

    public override string ToString()
    {
        return string.Format("Tuple({0}, {1})", Item1, Item2);
    }
    public override int GetHashCode()
    {
        // Overflow wraps instead of throwing. A null item adds 0, so a pair of two nulls hashes to
        // (17 * 23) * 23 = 8993.
        unchecked
        {
            int hash = 17;
            hash = hash * 23 + (item1 == null ? 0 : item1.GetHashCode());
            hash = hash * 23 + (item2 == null ? 0 : item2.GetHashCode());
            return hash;
        }
    }
    public override bool Equals(object o)
    {
        if (!(o is Tuple<T1, T2>))
            return false;

        var that = (Tuple<T1, T2>)o;
        return this == that;
    }
    public bool Equals(Tuple<T1, T2> other)
    {
        return this == other;
    }
    public void Unpack(Action<T1, T2> unpackerDelegate)
    {
        unpackerDelegate(Item1, Item2);
    }

    public static bool operator ==(Tuple<T1, T2> a, Tuple<T1, T2> b)
    {
        // Two null references are equal; a null and a non-null pair are not.
        if (ReferenceEquals(a, null))
            return ReferenceEquals(b, null);
        if (ReferenceEquals(b, null))
            return false;

        if (a.item1 == null && b.item1 != null)
            return false;
        if (a.item2 == null && b.item2 != null)
            return false;

        // object.Equals handles null items, so two pairs with null in the same slot compare equal.
        return object.Equals(a.item1, b.item1) && object.Equals(a.item2, b.item2);
    }

    public static bool operator !=(Tuple<T1, T2> a, Tuple<T1, T2> b)
    {
        return !(a == b);
    }
}
