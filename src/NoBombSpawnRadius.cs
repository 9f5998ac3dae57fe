/*
 * On enable, scales this object to WaveManager's NoBombSpawnRadius when a WaveManager exists.
 */
using THUtils;
using UnityEngine;

public class NoBombSpawnRadius : MonoBehaviour {
	public void OnEnable() {
		if (WaveManager.Instance) {
			transform.localScale = WaveManager.Instance.NoBombSpawnRadius.ToVector3();
		}
	}
}
