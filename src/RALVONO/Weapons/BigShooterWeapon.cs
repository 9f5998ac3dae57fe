/*
 * Enemy shooter that fires in bursts: FireRate stays at the base rate within a magazine and drops
 * to one shot per reload time after each magazine's last shot, with size and reload time read from
 * CustomValue.
 */
using UnityEngine;
using System;

namespace RALVONO.Weapons
{
    public class BigShooterWeapon : EnemyStandardWeapon
    {
        private int _shotIndex;
        private int _magazineSize = 3;
        private float _reloadTime = 4f;
        private float _currentFireRate = 0.01f;

        public override float FireRate
        {
            get
            {
                return _currentFireRate;
            }
        }

        private float MagazineSize => CustomValue[0];
        
        private float MagazineReloadTime => CustomValue[1];
        protected override ParticleSystem MuzzleFlash => THResources.Effects.FXMuzzleFlashBotRedLarge.Load().GetComponent<ParticleSystem>();

        protected override void OnDespawn()
        {
            // Restarts the magazine count for the next spawn.
            _shotIndex = 0;
            base.OnDespawn();
        }
        protected override Transform DoFire(Quaternion lookRotation, Transform target, Transform owner)
        {
            _shotIndex++;
            // With MagazineSize 3 and reload 4, shots 1 and 2 keep base.FireRate; for shot 3, 3 %
            // 3 = 0, so FireRate becomes 0.25. The tolerance is there because MagazineSize is a
            // float.
            _currentFireRate = Math.Abs(_shotIndex % MagazineSize) < 0.0001f ? (1 / MagazineReloadTime) : base.FireRate;
            return base.DoFire(lookRotation, target, owner);
        }
    }
}
