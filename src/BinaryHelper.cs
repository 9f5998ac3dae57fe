/*
 * Converts between an int and a bool array with the lowest bit first. For example, GetBitArray(6,
 * 3) gives false, true, true, and BitArrayToIndex turns that array back into 6. Bits above the
 * given length are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public struct BinaryHelper
{
    public static bool[] GetBitArray(int index, int length)
    {
        var i = index;
        var l = new List<bool>();

        for (int iLength = 0; iLength < length; iLength++)
        {
            l.Add(i % 2 == 1);

            i -= i % 2;
            i /= 2;

        }

        return l.ToArray();
    }

    public static int BitArrayToIndex(bool[] flags)
    {
        var index = 0;

        for (int i = 0; i < flags.Length; ++i)
        {
            if (flags[i])
                index += Mathf.RoundToInt(Mathf.Pow(2, i));
        }

        return index;
    }
}
