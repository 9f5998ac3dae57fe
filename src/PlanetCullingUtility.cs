/*
 * Maps a local bounding box into world space through a transform.
 */
using UnityEngine;

public static class PlanetCullingUtility
{
    /// <summary>
    /// The 8 corners of local bounds, in world space.
    /// </summary>
    public static Vector3[] BoundsToVector3(Bounds bounds, Transform transform)
    {
        var corners = new Vector3[8];
        Vector3 min = bounds.min, max = bounds.max;
        for (var i = 0; i < 8; i++)
        {
            // Bits 0, 1 and 2 of i pick min or max on x, y and z; e.g. i = 5 gives (max.x, min.y,
            // max.z).
            corners[i] = transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
        }
        return corners;
    }
}
