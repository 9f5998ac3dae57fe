/*
 * Keeps a list that pairs meshes with UV scale vectors. A lookup matches by mesh name and vertex
 * count, not by reference, and returns null when the list is missing or no entry matches.
 */
using System.Collections.Generic;
using System.Linq;
using THUtils;
using UnityEngine;

public class MeshUVScaleSettings : ScriptableSingleton<MeshUVScaleSettings> {
	[SerializeField] public List<Setting> _settings;

	[System.Serializable]
	public class Setting {
		public Mesh MeshToScale;
		public Vector4 ScaleVector;

		public override string ToString() {
			return string.Format("{0} -> {1}", MeshToScale, ScaleVector);
		}
	}

	public Setting GetSetting(Mesh mesh) {
		if (_settings == null) {
			return null;
		}
		return _settings.FirstOrDefault(setting => setting.MeshToScale.name == mesh.name && setting.MeshToScale.vertexCount == mesh.vertexCount);
	}
}
