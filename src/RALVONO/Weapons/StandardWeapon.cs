/*
 * Default projectile weapon: player copies get a Range scaled by a global modifier and switch to a
 * stronger projectile while the global default damage multiplier is above 1; other copies use base
 * values.
 */
using UnityEngine;
using THFramework;
using Google2u;

namespace RALVONO.Weapons
{
    public class StandardWeapon : ProjectileWeapon
    {
        [SerializeField] private GameObject _strongerProjectile;

        public override Google2u.GSWeapons.rowIds WeaponType => Google2u.GSWeapons.rowIds.Default;
        public override bool ContinuousShooting => true;
        protected override ParticleSystem MuzzleFlash =>
            THResources.Effects.FXMuzzleFlashMachineGun.Load().GetComponent<ParticleSystem>();
        protected override bool PlaySound => true;

        public override float Range
        {
            get
            {
                if (_isPlayerWeapon)
                {
                    return base.Range * THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusDefault;
                }
                else
                {
                    return base.Range;
                }
            }
        }

        protected override GameObject GetProjectileToSpawn()
        {
            // A multiplier of exactly 1 keeps the normal prefab.
            if (THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DefaultWeaponDamageMultiplier > 1 && _isPlayerWeapon)
            {
                return _strongerProjectile;
            }
            return base.GetProjectileToSpawn();
        }
    }
}
