/// <summary>
/// Perk that sets GlobalModifier's PlayerSpeed to its multiplier and calls the footstep manager's
/// OnPerkEnable.
/// </summary>
public class HigherSpeed : PerkBase {
	
	[UnityEngine.SerializeField]
	private float _speedModifier=1.3f;

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.PlayerSpeed = _speedModifier;
		THUtils.Singleton<PlayerFootstepManager>.Instance.OnPerkEnable();
	}
}
