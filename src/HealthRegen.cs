/// <summary>
/// Perk that sets GlobalModifier's HealthRegen flag and gives the player drone a healing beam
/// particle; HealthRegenSpeed and HealthRegenDelay expose its serialized rate and delay.
/// </summary>
public class HealthRegen : PerkBaseSingleton<HealthRegen> {
	
	[UnityEngine.SerializeField]
	private float _healthRegenSpeed=1f;
	[UnityEngine.SerializeField]
	private float _healthRegenDelay=2f;

	public float HealthRegenSpeed {
		get { return _healthRegenSpeed; }
	}

	public float HealthRegenDelay {
		get { return _healthRegenDelay; }
	}

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.HealthRegen = true;
		THUtils.Singleton<PlayerDrone>.Instance.SetHealingParticle(THResources.Effects.FXHealthBeam.Load().GetComponent<UnityEngine.ParticleSystem>());
	}
}
