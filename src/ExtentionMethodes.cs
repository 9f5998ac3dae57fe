/*
 * Moves a transform onto the sphere of PlanetMarker.Radius centred on the world origin, and can
 * also turn it so its local up points outward.
 */
using UnityEngine;

public static class ExtentionMethodes
{
    //Transform extension methods
    public static void PlaceOnPlanetSurface(this Transform t, bool alsoRotation = false)
    {
		t.position = t.position.normalized * PlanetMarker.Radius;
		if (alsoRotation)
		{
			t.rotation = Quaternion.identity;
			t.rotation = Quaternion.LookRotation(t.position);
			t.Rotate( new Vector3 ( 90, 0, 0 ));
		}
	}
}
