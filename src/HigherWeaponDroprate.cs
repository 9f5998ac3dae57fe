/// <summary>
/// Perk that writes its serialized drop rate multiplier, 1.3 by default, into GlobalModifier.
/// </summary>
public class HigherWeaponDroprate : PerkBase {
	
	[UnityEngine.SerializeField]
	private float _weaponDroprateMultiplier=1.3f;

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponDroprateMultiplier = _weaponDroprateMultiplier;
	}
}
