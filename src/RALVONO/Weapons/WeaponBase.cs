using System.Collections.Generic;
using Google2u;
using THUtils;
using UnityEngine;

namespace RALVONO.Weapons
{
    /// <summary>
    /// Base of every weapon. It takes its values from the weapon's GSWeapons row and wraps DoFire
    /// with the cooldown, ammo, muzzle flash and shot sound. Only the player's special weapons use
    /// ammo; enemy weapons, the drone gun and the player's Default gun never run out.
    /// </summary>
    public abstract class WeaponBase : MonoBehaviour
    {
        public Transform ProjectileSpawnPoint;
        [SerializeField] private Color _uiBarColor = Color.white;
        [SerializeField] private AudioClip[] _shootSounds;

        protected Transform _owner;
        protected float _timeToWait;
        protected bool _isPlayerWeapon;
        protected RandomBucket<AudioClip> _shootSoundBucket;

        private GSWeaponsRow _row;
        private EnemyBase _lastTarget;
        private float _lastShotTime;

        public abstract GSWeapons.rowIds WeaponType { get; }

        /// <summary>
        /// Continuous weapons spend ammo by the seconds they fire, the others one unit per shot.
        /// </summary>
        public abstract bool ContinuousShooting { get; }

        protected virtual ParticleSystem MuzzleFlash => null;
        protected virtual bool PlaySound => _shootSoundBucket != null;
        public virtual float Range => _row.Range;

        /// <summary>
        /// Shots per second; each shot waits 1 / FireRate before the next unless NoReloadTime.
        /// </summary>
        public virtual float FireRate => _row.FireRate;
        public virtual bool NoReloadTime => false;

        public float ProjectileSpeed => _row.ProjectileSpeed;
        public List<float> CustomValue => _row.CustomValue;
        public float CurrentAvailableTime { get; set; }

        /// <summary>
        /// Full ammo; the MoreWeaponPickupAmmo perk adds its amount to the player's weapons.
        /// </summary>
        public float AvailableTime =>
            _row.AvailableTime + (_isPlayerWeapon ? SingletonAutoInstance<GlobalModifier>.Instance.MoreWeaponPickupAmmo : 0);

        public bool IsReloading => _timeToWait > 0;
        public bool CanShoot => _timeToWait <= 0 && (!UsesAmmo || CurrentAvailableTime > 0);
        public Color UiBarColor => _uiBarColor;
        public Mesh UiMesh => WeaponSettings.Instance.GetWeaponPickupMesh(WeaponType);
        private bool UsesAmmo => _isPlayerWeapon && WeaponType != GSWeapons.rowIds.Default;

        /// <summary>
        /// Row damage; on the player's weapons the perks scale it: the Default gun by
        /// DefaultWeaponDamageMultiplier, Berserker by +DamageMultiplierPerLostHealth per lost health
        /// point (30 lost at 0.01 gives ×1.3), CombatJetpack by JetpackActiveDamageMultiplier while
        /// the jetpack is on (0 until the perk is taken, meaning no change).
        /// </summary>
        public float Damage
        {
            get
            {
                float damage = _row.Damage;
                if (!_isPlayerWeapon)
                {
                    return damage;
                }

                var modifier = SingletonAutoInstance<GlobalModifier>.Instance;
                var player = Singleton<PhysicsPlayer>.Instance;
                if (WeaponType == GSWeapons.rowIds.Default)
                {
                    damage *= modifier.DefaultWeaponDamageMultiplier;
                }
                if (modifier.Berserker)
                {
                    damage *= 1 + PerkBaseSingleton<Berserker>.Instance.DamageMultiplierPerLostHealth * (player.MaxHealth - player.Health);
                }
                if (player.JetpackActive && modifier.JetpackActiveDamageMultiplier > 0)
                {
                    damage *= modifier.JetpackActiveDamageMultiplier;
                }
                return damage;
            }
        }

        /// <summary>
        /// Called by WeaponSettings right after the weapon is instantiated; starts with full ammo.
        /// </summary>
        internal void Setup(GSWeaponsRow row, bool isPlayerWeapon, Transform owner)
        {
            _row = row;
            _isPlayerWeapon = isPlayerWeapon;
            _owner = owner;
            if (ProjectileSpawnPoint == null)
            {
                ProjectileSpawnPoint = transform;
            }
            if (_shootSounds != null && _shootSounds.Length > 0)
            {
                _shootSoundBucket = new RandomBucket<AudioClip>(1, false, _shootSounds);
            }
            CurrentAvailableTime = AvailableTime;
        }

        // LateUpdate, because AlternatingShotWeapon and ElectroWeapon declare their own Update.
        private void LateUpdate()
        {
            if (_timeToWait > 0)
            {
                _timeToWait -= Time.deltaTime;
            }
        }

        public virtual bool TryShoot(Quaternion lookRotation, Transform target, Transform owner)
        {
            if (!CanShoot)
            {
                return false;
            }

            DoFire(lookRotation, target, owner);
            var muzzleFlash = MuzzleFlash;
            if (muzzleFlash != null)
            {
                Singleton<ParticleManager>.Instance.PlayEffect(muzzleFlash, ProjectileSpawnPoint.position, ProjectileSpawnPoint.rotation);
            }
            if (PlaySound && _shootSoundBucket != null)
            {
                Singleton<AudioManager>.Instance.PlayEffect(_shootSoundBucket.Next, transform.position);
            }
            if (!NoReloadTime)
            {
                _timeToWait = 1 / FireRate;
            }
            if (UsesAmmo)
            {
                // Seconds of firing are the time since the last shot, capped so a pause costs nothing.
                CurrentAvailableTime -= ContinuousShooting ? Mathf.Min(Time.time - _lastShotTime, 0.1f) : 1;
                if (CurrentAvailableTime <= 0)
                {
                    Singleton<PhysicsPlayer>.Instance.EquipStandardWeapon();
                }
            }
            _lastShotTime = Time.time;
            return true;
        }

        /// <summary>
        /// The player's weapon locks onto the nearest attackable enemy in range, turns the player
        /// model toward it and fires once the model faces it.
        /// </summary>
        public virtual bool TryShootPlayer()
        {
            _lastTarget = Singleton<EnemySpawn>.Instance.GetNearestEnemy(transform.position, Range, _lastTarget);
            Singleton<Player>.Instance.SetViewTarget(_lastTarget);
            if (_lastTarget == null || !Singleton<Player>.Instance.LooksAtTarget)
            {
                return false;
            }

            var from = ProjectileSpawnPoint.position;
            var up = from.normalized;
            var look = Quaternion.LookRotation(Vector3.ProjectOnPlane(_lastTarget.transform.position - from, up), up);
            return TryShoot(look, _lastTarget.transform, _owner);
        }

        protected abstract Transform DoFire(Quaternion lookRotation, Transform target, Transform owner);

        public void ForceResetTimeToWait()
        {
            _timeToWait = 0;
        }

        public void Despawn()
        {
            OnDespawn();
            Destroy(gameObject);
        }

        protected virtual void OnDespawn()
        {
        }
    }
}
