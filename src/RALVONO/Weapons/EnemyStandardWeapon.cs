/*
 * Standard projectile weapon for enemies, with a red muzzle flash and a weapon id that can be set
 * per instance.
 */
using UnityEngine;

namespace RALVONO.Weapons
{
    public class EnemyStandardWeapon : StandardWeapon
    {
        [SerializeField] private Google2u.GSWeapons.rowIds _weaponType = Google2u.GSWeapons.rowIds.EnemyShooter;

        public override Google2u.GSWeapons.rowIds WeaponType => _weaponType;
        protected override ParticleSystem MuzzleFlash => THResources.Effects.FXMuzzleFlashBotRed.Load().GetComponent<ParticleSystem>();
    }
}
