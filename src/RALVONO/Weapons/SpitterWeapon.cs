/*
 * Lobs a physics projectile at the target after a short delay, with an impulse scaled to the
 * target's distance.
 */
using UnityEngine;
using THUtils;
namespace RALVONO.Weapons
{
    public class SpitterWeapon : ProjectileWeapon
    {
        [SerializeField] private float _projectileSpawnDelay = 0.3f;

        public override Google2u.GSWeapons.rowIds WeaponType => Google2u.GSWeapons.rowIds.Spitter;
        public override bool ContinuousShooting => true;

        protected override Transform DoFire(Quaternion lookRotation, Transform target, Transform owner)
        {
            // The spawn happens after _projectileSpawnDelay, so DoFire returns null; target and
            // owner must still exist by then.
            this.DelayExec(_projectileSpawnDelay, () =>
            {
                var dir = Vector3.ProjectOnPlane(target.position - owner.position, owner.position).normalized;

                var fired = base.DoFire(lookRotation, target, owner);
                var rb = fired.GetComponent<Rigidbody>();
                dir = rb.transform.InverseTransformDirection(dir);
                // A fixed upward component gives the arc; the vector is then scaled by the
                // distance, e.g. a target 10 units away gives a factor between 10 and 11.
                dir.y = 0.4f;
                dir *= (target.position - owner.position).magnitude * Random.Range(1f, 1.1f);
                rb.AddRelativeForce(dir
                    , ForceMode.Impulse);
                fired.GetComponent<ProjectileSpitter>().Init(Damage, CustomValue[1], CustomValue[0]);
            }, false, false);
            return null;
        }
    }
}
