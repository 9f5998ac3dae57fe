// Stand-in for UnityQuery (npruehs/unity-query): its Log.WithTimestamp helper.
using System.Globalization;
using UnityEngine;

namespace UnityQuery
{
    public static class Log
    {
        // "[012.345] message", the time in seconds since the start.
        public static string WithTimestamp(this string s)
            => "[" + Time.realtimeSinceStartup.ToString("000.000", CultureInfo.InvariantCulture) + "] " + s;
    }
}
