using UnityEngine;

/// <summary>
/// Perk that will be shown after destroying bombs.
/// Doesnt derive from SingularScriptableObject because this will be used as a variant of perks that will only occur once.
/// </summary>
public abstract class PerkBase : ScriptableObject {
	[SerializeField] private Mesh _mesh;
	[SerializeField] private string _name;
	[SerializeField] private Transform _additionalDescriptionContentPrefab;

	/// <summary>
	/// Activate runs once when the perk joins PerkManager's active list. After that, Update runs
	/// every frame while the perk stays active.
	/// </summary>
	public abstract void Activate();
	public virtual void Update() {}

	/// <summary>
	/// Perks returning false are left out of the selection offers.
	/// </summary>
	public virtual bool CanBePicked {
		get { return true; }
	}

	public Mesh Mesh {
		get { return _mesh; }
	}

	public string Name {
		get { return _name; }
	}

	public Transform AdditionalDescriptionContentPrefab {
		get { return _additionalDescriptionContentPrefab; }
	}
}
