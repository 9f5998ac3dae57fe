/// <summary>
/// Perk that copies five per-weapon range multipliers, for the default, shotgun, gatling, electro
/// and rocket weapons, into the matching GlobalModifier fields when activated.
/// </summary>
public class WeaponRadius : PerkBaseSingleton<WeaponRadius> {
	
	/// <summary>
	/// Each multiplier defaults to 1.2 and can be tuned separately in the inspector.
	/// </summary>
	[UnityEngine.SerializeField]
	private float _rangeModifierDefault=1.2f;
	[UnityEngine.SerializeField]
	private float _rangeModifierShotgun=1.2f;
	[UnityEngine.SerializeField]
	private float _rangeModifierGatling=1.2f;
	[UnityEngine.SerializeField]
	private float _rangeModifierElectro=1.2f;
	[UnityEngine.SerializeField]
	private float _rangeModifierRocket=1.2f;
	
	public override void Activate(){
		// Assignment replaces rather than multiplies any value already held there.
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusDefault = _rangeModifierDefault;
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusShotgun = _rangeModifierShotgun;
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusGatling = _rangeModifierGatling;
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusElectro = _rangeModifierElectro;
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusRocket = _rangeModifierRocket;
	}
}
