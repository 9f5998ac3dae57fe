/// <summary>
/// Perk that sets the GlobalModifier's DroneShield flag, then calls the player's OnWaveWarmup with
/// 0; ShieldHealth exposes the configured shield health.
/// </summary>
public class DroneShield : PerkBaseSingleton<DroneShield> {
	[UnityEngine.SerializeField]
	private float _shieldHealth=30f;

	public float ShieldHealth {
		get { return _shieldHealth; }
	}

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DroneShield = true;
		THUtils.Singleton<PhysicsPlayer>.Instance.OnWaveWarmup(0);
	}
}
