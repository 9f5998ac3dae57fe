/*
 * Auto-aims at the nearest enemy within Range, firing flat along the owner's plane, and keeps its
 * projectiles from colliding with the player.
 */
using UnityEngine;
using THUtils;

namespace RALVONO.Weapons
{
    public class DroneWeapon : ProjectileWeapon
    {
        public override Google2u.GSWeapons.rowIds WeaponType => Google2u.GSWeapons.rowIds.DroneGun;
        public override bool ContinuousShooting => true;

        public override bool TryShootPlayer()
        {
            var nearestEnemy = Singleton<EnemySpawn>.Instance.GetNearestEnemy(transform.position, Range);
            if (nearestEnemy != null)
            {
                if (_timeToWait > 0)
                {
                    return false;
                }

                // The aim direction is flattened onto the plane perpendicular to the owner's up
                // axis, so height differences are ignored.
                var dir = Vector3.ProjectOnPlane(nearestEnemy.transform.position - transform.position, _owner.up);

                var look = Quaternion.LookRotation(dir, _owner.up);

                if (TryShoot(look, nearestEnemy.transform, _owner))
                {
                    return true;
                }
            }
            return false;
        }

        protected override Transform DoFire(Quaternion lookRotation, Transform target, Transform owner)
        {
            var fired = base.DoFire(lookRotation, target, owner);
            var playerCollider = Singleton<PhysicsPlayer>.Instance.GetComponent<Collider>();
            // The base class only ignores the owner's colliders; the player's collider is ignored
            // here as well.
            Physics.IgnoreCollision(playerCollider, fired.GetComponent<Collider>(), true);

            return fired;
        }
    }
}
