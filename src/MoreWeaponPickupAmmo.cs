/// <summary>
/// Perk that writes its extra pickup ammo value, 4 by default, to GlobalModifier.
/// </summary>
public class MoreWeaponPickupAmmo : PerkBase {
	
	[UnityEngine.SerializeField]
	private float _moreAmmo=4f;

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.MoreWeaponPickupAmmo = _moreAmmo;
	}
}
