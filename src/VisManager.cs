using UnityEngine;

/// <summary>
/// Holds no behaviour; CommanderShip only keeps a serialized reference to it.
/// </summary>
public class VisManager : MonoBehaviour
{
}
