/*
 * Runs a spin-up gun as a three-state machine driven by TryShoot and Update. A fresh trigger plays
 * the start clip and waits in Warmup for its length, then loops the firing clip and fires through
 * the base class while in Shooting. Update drops back to Inactive, playing the stop clip, once
 * TryShoot has not been called for 0.1 seconds. Each projectile takes the next prefab from a list
 * in turn.
 */
using UnityEngine;

namespace RALVONO.Weapons
{
    public class AlternatingShotWeapon : WeaponBase
    {
        [SerializeField] private GameObject[] _projectilePrefabs;
        [SerializeField] private AudioClip _startAudio;
        [SerializeField] private AudioClip _loopAudio;
        [SerializeField] private AudioClip _stopAudio;
        /// <summary>
        /// Index of the prefab the next shot spawns; it wraps to 0 after the last one, so with two
        /// prefabs shots go 0, 1, 0, 1.
        /// </summary>
        private int _projectileIndex;
        private State _currentState;
        /// <summary>
        /// Time of the last state change, stamped by the CurrentState setter; warm-up and restart
        /// delays are measured from it.
        /// </summary>
        private float _lastChangeTime;
        /// <summary>
        /// Time TryShoot was last called while Shooting, or when Shooting was entered; Update uses
        /// it to notice the trigger being released.
        /// </summary>
        private float _lastShootTime;


        public override bool ContinuousShooting =>  false;
        protected override bool PlaySound => false;
        public override Google2u.GSWeapons.rowIds WeaponType => Google2u.GSWeapons.rowIds.Gatling;

        protected override ParticleSystem MuzzleFlash =>
            THResources.Effects.FXMuzzleFlashMachineGun.Load().GetComponent<ParticleSystem>();


        public override float Range
        {
            get => base.Range * THUtils.SingletonAutoInstance<GlobalModifier>.Instance.WeaponRadiusGatling;
        }

        /// <summary>
        /// Every assignment, even to the current state, restamps _lastChangeTime.
        /// </summary>
        private State CurrentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                _currentState = value;
                _lastChangeTime = Time.time;
            }
        }

        protected void Update()
        {
            // No TryShoot for more than 0.1 s counts as release: play the stop clip, end the loop
            // and go Inactive.
            if (CurrentState == State.Shooting && Time.time - _lastShootTime > 0.1f)
            {
                THUtils.Singleton<AudioManager>.Instance.PlayEffect(_stopAudio, transform.position);
                THUtils.Singleton<AudioManager>.Instance.StopLoopingEffect(_loopAudio);
                CurrentState = State.Inactive;
            }
            // A warm-up whose trigger was let go never reaches Shooting; it ends without a sound.
            if (CurrentState == State.Warmup && Time.time - _lastChangeTime > _startAudio.length + 0.1f)
            {
                CurrentState = State.Inactive;
            }
        }

        public override bool TryShoot(Quaternion lookRotation, Transform target, Transform owner)
        {
            switch (CurrentState)
            {
                case State.Inactive:
                    // A trigger pulled again while the stop clip would still be playing skips
                    // warm-up and resumes the loop at once.
                    if (Time.time - _lastShootTime < _stopAudio.length)
                    {
                        THUtils.Singleton<AudioManager>.Instance.PlayEffect(_loopAudio, transform.position, true);
                        _lastShootTime = Time.time;
                        CurrentState = State.Shooting;
                    }
                    // Otherwise, once the stop clip's length has passed since the last state
                    // change, warm-up starts; the setter above resets _lastChangeTime, so both
                    // branches never run on the same call.
                    if (Time.time - _lastChangeTime > _stopAudio.length)
                    {
                        THUtils.Singleton<AudioManager>.Instance.PlayEffect(_startAudio, transform.position);
                        CurrentState = State.Warmup;
                    }
                    break;
                case State.Warmup:
                    // Warm-up ends only on a TryShoot call made after the start clip's length;
                    // earlier calls do nothing.
                    if (Time.time - _lastChangeTime > _startAudio.length)
                    {
                        THUtils.Singleton<AudioManager>.Instance.PlayEffect(_loopAudio, transform.position, true);
                        _lastShootTime = Time.time;
                        CurrentState = State.Shooting;
                    }
                    break;
                case State.Shooting:
                    // Stamped before the base call, so even a shot the base refuses keeps the gun
                    // spinning.
                    _lastShootTime = Time.time;
                    return base.TryShoot(lookRotation, target, owner);
                default:
                    break;
            }

            return false;
        }

        protected override void OnDespawn()
        {
            THUtils.Singleton<AudioManager>.Instance.StopLoopingEffect(_loopAudio);
        }

        protected override Transform DoFire(Quaternion lookRotation, Transform target, Transform owner)
        {
            return SpawnProjectile(lookRotation, owner, ProjectileSpawnPoint.position);
        }

        private Transform SpawnProjectile(Quaternion lookRotation, Transform owner, Vector3 spawnPosition)
        {
            var projectileTransform = PathologicalGames.PoolManager.Projectiles.Spawn(_projectilePrefabs[_projectileIndex++]);
            if (_projectileIndex == _projectilePrefabs.Length)
            {
                _projectileIndex = 0;
            }

            // Collisions between this projectile and the owner's collider are switched off.
            Physics.IgnoreCollision(owner.GetComponent<Collider>(), projectileTransform.GetComponent<Collider>(), true);

            projectileTransform.rotation = lookRotation;
            projectileTransform.position = spawnPosition;
            var projectile = projectileTransform.GetComponent<IProjectile>();
            if (projectile != null)
            {
                // The projectile gets the weapon's damage and speed, no target, and the damageable
                // found under _owner.
                projectile.Init(Damage, ProjectileSpeed, null, _owner.GetComponentInChildren<IDamagable>());
            }   

            return projectileTransform;
        }

        private enum State
        {
            Inactive,
            Warmup,
            Shooting
        }
    }
}
