/// <summary>
/// Perk base giving each subclass a static Instance, set to its most recently enabled asset.
/// </summary>
public abstract class PerkBaseSingleton<T> : PerkBase where T : PerkBaseSingleton<T> {
	private static PerkBaseSingleton<T> _instance;
	public static T Instance {
		get {
			return _instance as T;
		}
	}

	private void OnEnable() {
		_instance = this;
	}
}
