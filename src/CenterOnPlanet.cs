using UnityEngine;

/// <summary>
/// Make the object stay centered on the planet regardless of parents.
/// </summary>
public class CenterOnPlanet : MonoBehaviour {
	
	void Update () {
        // Reset every frame, undoing any movement inherited from parents.
        transform.position = Vector3.zero;
	}
}
