 using PathologicalGames;
using ProceduralToolkit;
using UnityEngine;

/// <summary>
/// This component is for easy environment objects variation, like lava cracks
/// </summary>
public class EnviObjectPosition : MonoBehaviour
{
    [SerializeField]
    private Transform _objectToPlace;
    [SerializeField]
    private Transform[] _positions;

    void Awake()
    {
        // Picks one of the candidate anchors at random each time it awakes, and resets the local
        // transform so the object sits exactly on it.
        _objectToPlace.SetParent(_positions.GetRandom());
        _objectToPlace.localPosition = Vector3.zero;
        _objectToPlace.localRotation = Quaternion.identity;
        _objectToPlace.localScale = Vector3.one;
    }

}
