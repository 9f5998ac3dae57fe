/*
 * Fires one rocket per trigger at the given target, but only once the cooldown has run out and the
 * player is alive; each shot plays a sound when enabled and restarts the cooldown.
 */
using UnityEngine;
using RALVONO.Weapons;
using THUtils;

public class EnemyRocketLauncherWeapon : RALVONO.Weapons.ProjectileWeapon
{
    [SerializeField] private Google2u.GSWeapons.rowIds _weaponType = Google2u.GSWeapons.rowIds.EnemyRocketLauncher;
    public override bool ContinuousShooting => false;
    public override Google2u.GSWeapons.rowIds WeaponType => _weaponType;

    public override bool TryShoot(Quaternion lookRotation, Transform target, Transform owner)
    {
        if (_timeToWait > 0)
        {
            return false;
        }
        var playerInstance = Singleton<PhysicsPlayer>.Instance;
        if (playerInstance.IsDead)
        {
            return false;
        }

        if (PlaySound)
        {
            THUtils.Singleton<AudioManager>.Instance.PlayEffect(_shootSoundBucket.Next, transform.position);
        }

        DoFire(Quaternion.identity, target, _owner);
        // Cooldown is the inverse of FireRate, e.g. FireRate 0.5 gives a 2 second wait.
        _timeToWait = 1 / FireRate;
        return true;
    }
}
