/*
 * Beam weapon that attaches a chain of LightningPropagation segments to its target and deals
 * Damage per second along it. A static map, shared by all instances and filled by the segments,
 * records which segment currently ends at each enemy. Firing at a new target, or after the chain
 * has ended, stops the old chain and builds a new root; the root's callback stops the loop sound
 * and sets a cooldown when its enemy died.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PathologicalGames;
using THFramework;
namespace RALVONO.Weapons
{
    public class ElectroWeapon : WeaponBase
    {
        [SerializeField] private AudioClip _startShootSound;
        [SerializeField] private AudioClip _switchTargetSound;
        [SerializeField] private AudioClip _additionalTarget;
        [SerializeField] private AudioClip _loopShooting;
        /// <summary>
        /// The key is the enemy transform and the value is the segment ending at it, so each enemy
        /// has at most one segment.
        /// </summary>
        private static readonly Dictionary<Transform, LightningPropagation> _enemiesInUse = new Dictionary<Transform, LightningPropagation>();
        private Transform _currentFocused;
        private LightningPropagation _lightningInstance;



        public static void RegisterConnection(LightningPropagation lightningPropagation, Transform to)
        {
            // A second segment to the same enemy replaces the first one, which is stopped.
            if (_enemiesInUse.ContainsKey(to))
            {
                _enemiesInUse[to].Stop();
                _enemiesInUse.Remove(to);
            }
            _enemiesInUse.Add(to, lightningPropagation);
        }

        public static bool IsAlreadyConnected(Transform enemy, out LightningPropagation lightningPropagation)
        {
            if (_enemiesInUse.ContainsKey(enemy))
            {
                lightningPropagation = _enemiesInUse[enemy];
                return true;
            }
            lightningPropagation = null;
            return false;
        }

        public override bool ContinuousShooting => true;
        public override bool NoReloadTime => true;
        public override Google2u.GSWeapons.rowIds WeaponType => Google2u.GSWeapons.rowIds.Electro;
        public override float Range
        {
            get => base.Range * THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusElectro;
        }

        protected void Update()
        {
            if (_lightningInstance)
            {
                // Damage is scaled by frame time, so it is per second; the root passes the same
                // amount on to every child segment.
                _lightningInstance.ApplyDamage(Damage * Time.deltaTime);
            }
        }

        protected override Transform DoFire(Quaternion lookRotation, Transform target, Transform owner)
        {
            // The same target with a live chain does nothing; a destroyed chain compares equal to
            // null, so the next shot rebuilds it.
            if (target != _currentFocused || _lightningInstance == null)
            {
                FocusEnemy(target);
                _currentFocused = target;
            }
            return null;
        }

        protected override void OnDespawn()
        {
            if (_lightningInstance != null)
            {
                _lightningInstance.Stop();
            }
        }

        public void OnFocussingAdditionalTarget(Transform target)
        {
            THUtils.Singleton<AudioManager>.Instance.PlayEffect(_additionalTarget, target.position);
        }

        private void FocusEnemy(Transform target)
        {
            if (_lightningInstance != null)
            {
                // The old chain is stopped before the loop sound restarts, because its stop
                // callback also stops the loop.
                _lightningInstance.Stop();
                THUtils.Singleton<AudioManager>.Instance.PlayEffect(_switchTargetSound, transform.position);
            }
            else
            {
                THUtils.Singleton<AudioManager>.Instance.PlayEffect(_startShootSound, transform.position);
            }

            // Cleared after the old chain has stopped, so the new root's RegisterConnection finds
            // no stale entry.
            _enemiesInUse.Clear();
            THUtils.Singleton<AudioManager>.Instance.StopLoopingEffect(_loopShooting);
            THUtils.Singleton<AudioManager>.Instance.PlayEffect(_loopShooting, transform.position, true);
            _lightningInstance = THResources.Effects.FXLightningPropagation.Instantiate().GetComponent<LightningPropagation>();
            // The root starts at the spawn point, has no parent, uses the loaded prefab for
            // children and waits CustomValue[3] before its first damage; a kill sets the cooldown
            // to CustomValue[2].
            _lightningInstance.Init(ProjectileSpawnPoint, target, Range, THResources.Effects.FXLightningPropagation.Load().GetComponent<LightningPropagation>(), this, null, CustomValue[3], (bool enemyKilled) =>
                {
                    THUtils.Singleton<AudioManager>.Instance.StopLoopingEffect(_loopShooting);
                    if (enemyKilled)
                    {
                        _timeToWait = CustomValue[2];
                    }
                });

        }
    }
}
