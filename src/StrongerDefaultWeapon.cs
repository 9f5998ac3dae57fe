/// <summary>
/// Perk that sets GlobalModifier's default weapon damage multiplier, 1.5 unless changed in the
/// inspector.
/// </summary>
public class StrongerDefaultWeapon : PerkBaseSingleton<StrongerDefaultWeapon> {
	
	[UnityEngine.SerializeField]
	private float _damageModifier=1.5f;

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DefaultWeaponDamageMultiplier = _damageModifier;
	}
}
