/// <summary>
/// On activation, copies both damage settings into the GlobalModifier singleton and enables the
/// player's combat jetpack particles; EnemyPushForce exposes the push force separately.
/// </summary>
public class CombatJetpack : PerkBaseSingleton<CombatJetpack> {
	[UnityEngine.SerializeField]
	private float _jetpackTouchDamage;
	[UnityEngine.SerializeField]
	private float _jetpackActiveDamageMultiplier;
	[UnityEngine.SerializeField]
	private float _enemyPushForce=80f;

	public float EnemyPushForce {
		get { return _enemyPushForce; }
	}

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackTouchDamage = _jetpackTouchDamage;
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackActiveDamageMultiplier = _jetpackActiveDamageMultiplier;
		THUtils.Singleton<PhysicsPlayer>.Instance.EnableCombatJetpackParticles();
	}

}
