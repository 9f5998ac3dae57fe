/*
 * Instant-hit shotgun: each shot damages every active enemy within Range inside a cone toward the
 * target, with damage falling off past a near distance, then pushes back the survivors and plays a
 * spread effect. No projectile is spawned.
 */
using THUtils;
using UnityEngine;
using System.Collections.Generic;

namespace RALVONO.Weapons
{
    public class ShotgunWeapon : WeaponBase
    {
        [SerializeField] private ParticleSystem _particle;
        [SerializeField] private ParticleSystem _enemyHitParticle;

        private Quaternion _lastLookRotation = Quaternion.identity;

        public override bool ContinuousShooting => false;
        public override Google2u.GSWeapons.rowIds WeaponType => Google2u.GSWeapons.rowIds.Shotgun;
        protected override ParticleSystem MuzzleFlash =>
            THResources.Effects.FXMuzzleFlashShotGun.Load().GetComponent<ParticleSystem>();

        public override float Range
        {
            get => base.Range * THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusShotgun;
        }

        protected override Transform DoFire(Quaternion lookRotation, Transform target, Transform owner)
        {
            _lastLookRotation = lookRotation;
            List<Tuple<EnemyBase, float>> hits = new List<Tuple<EnemyBase, float>>();
            for (int i = 0; i < Singleton<EnemySpawn>.Instance.ActiveEnemies.Count; i++)
            {
                var enemy = Singleton<EnemySpawn>.Instance.ActiveEnemies[i];
                var dist = Vector3.Distance(enemy.transform.position, transform.position);
                // CustomValue[0] is the full cone width, so 60 accepts enemies less than 30
                // degrees off the line to the target.
                if (dist < Range && Vector3.Angle(target.position - transform.position, enemy.transform.position - transform.position) < CustomValue[0] / 2)
                {
                    hits.Add(new Tuple<EnemyBase, float>(enemy, dist));
                }
            }

            // Hits are gathered first and damaged in a second pass, so the enemy list is walked
            // completely before any Damage call.
            for (int i = 0; i < hits.Count; i++)
            {
                var hit = hits[i]; 
                float damage = 0;
                // Enemies closer than CustomValue[1] take full Damage; e.g. with CustomValue[1] =
                // 3, an enemy 2 units away gets full Damage.
                if (hit.Item2 < CustomValue[1])
                {
                    damage = Damage;
                }
                else
                {
                    // Further out, a distance between CustomValue[1] and Range is mapped onto
                    // damage between Damage and CustomValue[2].
                    damage = UnityUtils.Map(hit.Item2, CustomValue[1], Range, Damage, CustomValue[2]);
                }
                hit.Item1.Damage(damage, transform.position, DamageType.ProjectileHit, false, hit.Item1.transform.position - transform.position);

                // Only survivors are pushed back, by CustomValue[3].
                if (!hit.Item1.IsDead)
                {
                    hit.Item1.DoPushback(CustomValue[3]);
                }
            }

            Singleton<ParticleManager>.Instance.PlayEffect(_particle, ProjectileSpawnPoint.position, Vector3.ProjectOnPlane(ProjectileSpawnPoint.forward, transform.position));
            return null;
        }
    }
}
