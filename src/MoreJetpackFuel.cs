/// <summary>
/// Perk that sets GlobalModifier's fuel multiplier and rescales the jetpack bar by a fixed 1.3.
/// </summary>
public class MoreJetpackFuel : PerkBase {

	[UnityEngine.SerializeField]
	private float _fuelModifier=1.3f;
	
	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.JetpackFuelMultiplier = _fuelModifier;
		THUtils.Singleton<JetpackBar>.Instance.RescaleBar(1.3f);
	}
}
