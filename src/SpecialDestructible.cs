using UnityEngine;

/// <summary>
/// A special level structure that a special event blows into a crater.
/// </summary>
public class SpecialDestructible : MonoBehaviour
{
    /// <summary>
    /// Where the crater goes; the structure's placement object when not set.
    /// </summary>
    [SerializeField] private Transform _craterCenter;

    public Vector3 CraterPosition { get; private set; }

    /// <summary>
    /// Called once the structure is placed. The position is fixed here, on the planet surface, so
    /// every later use passes the identical Vector3 that the crater was prepared with.
    /// </summary>
    public void Init()
    {
        var center = _craterCenter != null ? _craterCenter : GetComponent<LevelStructure>().PlacementObject;
        CraterPosition = center.position.normalized * PlanetMarker.Radius;
    }
}
