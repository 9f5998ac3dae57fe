/*
 * Holds game-wide gameplay modifiers in one auto-created singleton that code such as perk
 * activation writes into. Its fields are all public, so any caller can read or change them
 * directly.
 */
using THUtils;
using UnityEngine;

public class GlobalModifier : SingletonAutoInstance<GlobalModifier> {
	/// <summary>
	/// Fields set to 1 here are neutral when used as factors; the rest start at their type
	/// defaults, false or 0.
	/// </summary>
	public float PlayerSpeed = 1;
	public float JetpackSpeed = 1;
	public float DefuseRadius = 1;
	public float DefuseSpeed = 1;
	public float WeaponRadiusDefault = 1;
	public float WeaponRadiusShotgun = 1;
	public float WeaponRadiusGatling = 1;
	public float WeaponRadiusElectro = 1;
	public float WeaponRadiusRocket = 1;
	public float DefaultWeaponDamageMultiplier = 1;
	public float JetpackRefuelSpeed = 1;
	public float JetpackFuelMultiplier = 1;
	public float WeaponDroprateMultiplier = 1;
	public bool JetpackAttack;
	public bool DroneGun;
	public bool HealthRegen;
	public float JetpackTouchDamage;
	public float JetpackActiveDamageMultiplier;
	public bool DroneShield;
	public int AdditionalHealthPoints;
	public float MoreWeaponPickupAmmo;
	public bool Berserker;
}
