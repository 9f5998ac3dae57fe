/// <summary>
/// Perk whose activation only switches on GlobalModifier's JetpackAttack flag; its damage,
/// explosion radius and force, cooldown and particle prefab are exposed as read-only properties for
/// other code.
/// </summary>
public class JetpackAttack : PerkBaseSingleton<JetpackAttack> {

	[UnityEngine.SerializeField]
	private int _damage=1;
	[UnityEngine.SerializeField]
	private float _explosionRadius=50f;
	[UnityEngine.SerializeField]
	private float _explosionForce=150f;
	[UnityEngine.SerializeField]
	private float _cooldownTime=1f;

	public float Cooldown {
		get { return _cooldownTime; }
	}

	public int Damage {
		get { return _damage; }
	}

	public float ExplosionForce {
		get { return _explosionForce; }
	}

	public float ExplosionRadius {
		get { return _explosionRadius; }
	}

	/// <summary>
	/// Loads the attack effect prefab on each read and returns its ParticleSystem component.
	/// </summary>
	public UnityEngine.ParticleSystem ParticlePrefab {
		get { return THResources.Effects.FXJetPackAttack.Load().GetComponent<UnityEngine.ParticleSystem>(); }
	}


	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackAttack = true;
	}
}
