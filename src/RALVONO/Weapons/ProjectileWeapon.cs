/*
 * Base for weapons that fire pooled projectiles: DoFire spawns the prefab chosen by
 * GetProjectileToSpawn at the spawn point, switches off its collisions with the shooter and hands
 * it damage, speed and target.
 */
using PathologicalGames;
using UnityEngine;

namespace RALVONO.Weapons
{
    public abstract class ProjectileWeapon : WeaponBase
    {
        [SerializeField] private GameObject _projectilePrefab;
        protected virtual GameObject GetProjectileToSpawn()
        {
            return _projectilePrefab;
        }

        protected override Transform DoFire(Quaternion lookRotation, Transform target, Transform owner)
        {
            var projectileTransform = PoolManager.Projectiles.Spawn(GetProjectileToSpawn());
            // Every collider under owner is ignored, so shooters built from several colliders are
            // covered.
            var colliders = owner.GetComponentsInChildren<Collider>();
            if (colliders != null)
            {
                foreach (var selfCollider in colliders)
                {
                    Physics.IgnoreCollision(selfCollider, projectileTransform.GetComponent<Collider>(), true);
                }
            }

            projectileTransform.rotation = lookRotation;
            projectileTransform.position = ProjectileSpawnPoint.position;
            var projectile = projectileTransform.GetComponent<IProjectile>();
            // Skipped for prefabs without an IProjectile component.
            if (projectile != null)
            {
                projectile.Init(Damage, ProjectileSpeed, target, _owner.GetComponentInChildren<IDamagable>());
            }
            return projectileTransform;
        }
    }
}
