/// <summary>
/// Perk that writes its defuse speed multiplier to GlobalModifier and gives the player drone an
/// extra defusal particle.
/// </summary>
public class FasterDefuseSpeed : PerkBase {

	[UnityEngine.SerializeField]
	private float _defuseSpeedMultiplier=1.3f;
	
	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DefuseSpeed = _defuseSpeedMultiplier;
		THUtils.Singleton<PlayerDrone>.Instance.SetAdditionalDefusalParticle();
	}
}
