/*
 * Runs in edit mode but only stores one serialized Transform reference, with no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlantMarker : MonoBehaviour
{

	[SerializeField]
	private Transform _editorSetWorldPosition;
	
}
