/*
 * Exposes the planet's size as static values taken from the singleton's x scale and cached on
 * first read, and moves the object onto the "Ground" layer on Awake, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
class PlanetMarker : THUtils.Singleton<PlanetMarker>
{
    public static float Radius
    {
        get
        {
            // Cached once: a scale x of 50 gives Radius 50 and Diameter 100, and later scale
            // changes are not picked up.
            if (_radius == null)
                _radius = Instance.transform.localScale.x;
            return (float)_radius;
        }
    }

    public static float LavaRadius
    {
        get { return 68f; }
    }

    public static float Diameter
    {
        get
        {
            if (_diameter == null)
                _diameter = 2f * Instance.transform.localScale.x;
            return (float)_diameter;
        }
    }

    private static float? _radius, _diameter;

    protected override void Awake()
    {
        base.Awake();
        Init();
    }

    public void Init()
    {
        gameObject.layer = LayerMask.NameToLayer("Ground");
    }
}
