/*
 * Weapon pickup whose type and mesh are set through SetWeapon; collecting it equips that weapon on
 * the player.
 */
using RALVONO.Weapons;
using UnityEngine;

namespace RALVONO.Pickup
{
	public class WeaponPickup : PickupBase
	{
		[SerializeField]
		private Google2u.GSWeapons.rowIds _weaponType;
		public Google2u.GSWeapons.rowIds WeaponType => _weaponType;

		[SerializeField]
		private MeshFilter _meshFilter;
		
		public void SetWeapon(Google2u.GSWeapons.rowIds type)
		{
			_weaponType = type;
			_meshFilter.mesh = THUtils.ScriptableSingleton<WeaponSettings>.Instance.GetWeaponPickupMesh(type);
		}

		protected override void OnCollect()
		{
			THUtils.Singleton<PhysicsPlayer>.Instance.EquipWeapon(_weaponType);
		}

		protected override bool PreventPickup()
		{
			if (THUtils.Singleton<PhysicsPlayer>.Instance.IsDead)
				return false;
			
			// Collection is blocked only while the player is alive, already holds this weapon type
			// and has a full available time; in every other case it is allowed.
			WeaponBase weapon = THUtils.Singleton<PhysicsPlayer>.Instance.ActiveWeapon;
			if (weapon.WeaponType != _weaponType)
				return false;
			
			// check if time is full
			if (weapon.CurrentAvailableTime < weapon.AvailableTime)
				return false;

			return true;
		}
	}
}
