using System;
using PathologicalGames;
using UnityEngine;

namespace RALVONO.Weapons
{
    /// <summary>
    /// Rocket from the Projectiles pool. It starts straight up from the planet and curves, ever
    /// more sharply, onto its target: an enemy it follows while the enemy is active, or a point
    /// (the target's position at launch). There, or after _lifetime seconds, it explodes with
    /// radial damage on the enemy layers (with _hitsPlayer on the player) and raises Exploded.
    /// </summary>
    public class ProjectileRocket : MonoBehaviour, IProjectile
    {
        [SerializeField] private bool _hitsPlayer;
        [SerializeField] private float _explosionRadius = 3f;
        [SerializeField] private float _turnSpeed = 2f;
        [SerializeField] private float _lifetime = 5f;
        [SerializeField] private ParticleSystem _explosionParticle;
        [SerializeField] private AudioClip _explosionSound;

        private float _damage;
        private float _speed;
        private Transform _target;
        private bool _followTarget;
        private Vector3 _targetPoint;
        private Vector3 _direction;
        private float _turn;
        private float _explodeTime;

        /// <summary>
        /// Raised with the target on explosion. Pooled rockets are reused, so Init drops the
        /// previous flight's handlers.
        /// </summary>
        public event Action<Transform> Exploded;

        public void Init(float damage, float speed, Transform target, IDamagable owner)
        {
            Exploded = null;
            _damage = damage;
            _speed = speed;
            _target = target;
            _followTarget = target.GetComponent<IDamagable>() != null;
            _targetPoint = target.position;
            _direction = transform.position.normalized;
            _turn = _turnSpeed;
            _explodeTime = Time.time + _lifetime;
        }

        private void Update()
        {
            if (_followTarget && _target.gameObject.activeInHierarchy)
            {
                _targetPoint = _target.position;
            }
            var toTarget = _targetPoint - transform.position;
            float step = _speed * Time.deltaTime;
            if (toTarget.magnitude <= step || Time.time > _explodeTime)
            {
                Explode();
                return;
            }
            if (step <= 0)
            {
                return;
            }

            _turn += _turnSpeed * Time.deltaTime;
            _direction = Vector3.Lerp(_direction, toTarget.normalized, Mathf.Min(1, _turn * Time.deltaTime)).normalized;
            transform.position += _direction * step;
            transform.rotation = Quaternion.LookRotation(_direction, transform.position);
        }

        private void Explode()
        {
            // 813760512 is the enemy layer mask RocketLauncher picks its targets with.
            DamageHelper.RadialDamageExplosion(transform.position, _explosionRadius, Mathf.RoundToInt(_damage),
                _hitsPlayer ? LayerMask.GetMask("Player", "Player_CombatJetpack") : 813760512, _explosionParticle, -1f);
            AudioManager.Instance.PlayEffect(_explosionSound, transform.position);
            if (Exploded != null)
            {
                Exploded(_target);
            }
            PoolManager.Projectiles.Despawn(transform);
        }
    }
}
