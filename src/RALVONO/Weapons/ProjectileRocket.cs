using System;
using PathologicalGames;
using UnityEngine;

namespace RALVONO.Weapons
{
    /// <summary>
    /// Rocket from the Projectiles pool. It flies at its speed along an arc that rises _arcHeight
    /// above its launch point and comes down on its target: an enemy it follows while the enemy is
    /// active, or a point (the target's position at launch). There it explodes with radial damage
    /// on the enemy layers (with _hitsPlayer on the player) and raises Exploded.
    /// </summary>
    public class ProjectileRocket : MonoBehaviour, IProjectile
    {
        [SerializeField] private bool _hitsPlayer;
        [SerializeField] private float _explosionRadius = 3f;
        [SerializeField] private float _arcHeight = 10f;
        [SerializeField] private ParticleSystem _explosionParticle;
        [SerializeField] private AudioClip _explosionSound;

        private float _damage;
        private float _speed;
        private Transform _target;
        private bool _followTarget;
        private Vector3 _start;
        private Vector3 _control;
        private Vector3 _targetPoint;
        private float _progress;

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
            _start = transform.position;
            _control = _start + _start.normalized * _arcHeight;
            _progress = 0;
        }

        private void Update()
        {
            float step = _speed * Time.deltaTime;
            if (step <= 0)
            {
                return;
            }
            if (_followTarget && _target.gameObject.activeInHierarchy)
            {
                _targetPoint = _target.position;
            }

            // A quadratic Bezier from the launch point over the control point onto the target; the
            // progress step is the flown distance over the curve's approximate length.
            _progress = Mathf.Min(1, _progress + step / (Vector3.Distance(_start, _control) + Vector3.Distance(_control, _targetPoint)));
            float t = _progress;
            var next = (1 - t) * (1 - t) * _start + 2 * (1 - t) * t * _control + t * t * _targetPoint;
            var delta = next - transform.position;
            if (delta.sqrMagnitude > 0)
            {
                transform.rotation = Quaternion.LookRotation(delta, next);
            }
            transform.position = next;
            if (_progress >= 1)
            {
                Explode();
            }
        }

        private void Explode()
        {
            DamageHelper.RadialDamageExplosion(transform.position, _explosionRadius, Mathf.RoundToInt(_damage),
                _hitsPlayer ? LayerMask.GetMask("Player", "Player_CombatJetpack") : Mask.RocketTarget, _explosionParticle, -1f);
            AudioManager.Instance.PlayEffect(_explosionSound, transform.position);
            if (Exploded != null)
            {
                Exploded(_target);
            }
            PoolManager.Projectiles.Despawn(transform);
        }
    }
}
