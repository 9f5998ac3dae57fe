/*
 * Player rocket launcher that locks onto enemies near the player. Each call fires at most one
 * rocket, at the first eligible enemy a sphere overlap finds. A static list shared by all
 * instances stops an enemy from being targeted twice until its rocket explodes or it deactivates.
 * CurrentAvailableTime serves as the ammo count.
 */
using System.Collections.Generic;
using THUtils;
using UnityEngine;
using RALVONO.Weapons;

public class RocketLauncher : ProjectileWeapon
{
    private static List<EnemyBase> _hitEnemies = new List<EnemyBase>();
    public override bool ContinuousShooting => false;
    public override Google2u.GSWeapons.rowIds WeaponType => Google2u.GSWeapons.rowIds.RocketLauncher;

    public override float Range
    {
        get => base.Range * THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusRocket;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();
        // Clears the static list for every instance.
        _hitEnemies.Clear();
    }

    public override bool TryShootPlayer()
    {
        if (_timeToWait > 0)
        {
            return false;
        }
        var playerPos = Singleton<Player>.Instance.transform.position;
        // The search is centred on the Player's position, not the launcher's.
        Collider[] gottenHits = Physics.OverlapSphere(playerPos, Range, Mask.RocketTarget);
        for (int i = 0; i < gottenHits.Length; i++)
        {
            if (CurrentAvailableTime <= 0)
            {
                return false;
            }
            var collider = gottenHits[i];
            var hitEnemy = collider.attachedRigidbody.GetComponent<EnemyBase>();
            // Skips colliders without an EnemyBase, dead enemies, enemies still inside the
            // post-spawn grace time, enemies already targeted and enemies that cannot be attacked.
            if (hitEnemy == null || hitEnemy.IsDead || hitEnemy.SpawnTime + Singleton<EnemySpawn>.Instance.NotAttackableAfterSpawnTime > Time.time || _hitEnemies.Contains(hitEnemy) || !hitEnemy.IsAttackable)
            {
                continue;
            }

            CurrentAvailableTime--;
            _hitEnemies.Add(hitEnemy);
            hitEnemy.Deactivate += OnDeactivate;
            var fired = DoFire(Quaternion.identity, collider.attachedRigidbody.transform, Singleton<PhysicsPlayer>.Instance.transform);
            fired.GetComponent<ProjectileRocket>().Exploded += OnExploded;
            _timeToWait = 1 / FireRate;

            // E.g. with 1 rocket left, this shot drops the count to 0 and the player switches back
            // to the standard weapon.
            if (CurrentAvailableTime <= 0 && _isPlayerWeapon && WeaponType != Google2u.GSWeapons.rowIds.Default)
            {
                Singleton<PhysicsPlayer>.Instance.EquipStandardWeapon();
            }
            return true;
        }
        return false;
    }

    private void OnExploded(Transform t)
    {
        var enemy = t.GetComponent<EnemyBase>();
        // The enemy stays reserved for another 0.5 s after the explosion.
        this.DelayExec(0.5f, () => _hitEnemies.Remove(enemy), false, false);
    }

    private static void OnDeactivate(EnemyBase enemy, float delay)
    {
        enemy.Deactivate -= OnDeactivate;
        _hitEnemies.Remove(enemy.GetComponent<EnemyBase>());
    }
}
