/// <summary>
/// Perk that writes its speed multiplier to GlobalModifier's JetpackSpeed, enables the player's
/// overdrive particles and shows the overdrive icon on the jetpack bar.
/// </summary>
public class JetpackOverdrive : PerkBaseSingleton<JetpackOverdrive> {

	[UnityEngine.SerializeField]
	private float _speedModifier=1.3f;

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackSpeed = _speedModifier;
		THUtils.Singleton<PhysicsPlayer>.Instance.EnableJetpackOverdriveParticles();
		THUtils.Singleton<JetpackBar>.Instance.ActivateJetpackOverdriveIcon();
	}
}
