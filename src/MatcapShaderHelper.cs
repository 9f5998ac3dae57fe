/*
 * In play mode, builds a world-to-matcap matrix each frame from this object's rotation plus a slow
 * roll, and publishes it as a global shader matrix.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MatcapShaderHelper : MonoBehaviour {
	public static Matrix4x4 WorldToMatcapSpace;

	private static float _startRotationOffset;

	private static void UpdateMatcapMatrix(Quaternion rotation) {
		// The roll grows 3 degrees per second of Time.time around Z.
		rotation *= Quaternion.Euler(0,0, Time.time*3+_startRotationOffset);
		WorldToMatcapSpace = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one).inverse;
		WorldToMatcapSpace *= Matrix4x4.TRS(Vector3.one, Quaternion.identity, Vector3.one * 0.5f);
		Shader.SetGlobalMatrix("_MatCapProjection", WorldToMatcapSpace);
	}

	void Update() {
		if (Application.isPlaying) {
			UpdateMatcapMatrix(transform.rotation);
		}
	}

	void OnEnable() {
		// Integer Range, so the offset is a whole number from -45 to 44.
		_startRotationOffset = Random.Range(-45, 45);
	}
}
