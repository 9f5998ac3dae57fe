/// <summary>
/// Perk that writes its refuel speed multiplier to GlobalModifier and recolors the player's jetpack
/// time display with one serialized color.
/// </summary>
public class FasterJetpackRefuel : PerkBase {
	[UnityEngine.SerializeField]
	private UnityEngine.Color _jetpackUpgradeColor;
	
	[UnityEngine.SerializeField]
	private float _refuelSpeedMultiplier=1.3f;

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackRefuelSpeed = _refuelSpeedMultiplier;
		THUtils.Singleton<PhysicsPlayer>.Instance.JetpackTimeDisplay.SetColor(_jetpackUpgradeColor);
		// The glow prefab's ParticleSystem and that same color drive the jetpack bar's refuel
		// effect.
		THUtils.Singleton<JetpackBar>.Instance.FasterRefuelEffect(THResources.Effects.FXSolarFuelGlow.Load().GetComponent<UnityEngine.ParticleSystem>(),
		                                         				  _jetpackUpgradeColor);
	}
}
