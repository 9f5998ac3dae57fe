using PathologicalGames;
using UnityEngine;

namespace RALVONO.Weapons
{
    /// <summary>
    /// Plain bullet from the Projectiles pool. It homes on its target while the target is active,
    /// otherwise flies on along the planet at its height. The first damagable it
    /// touches on the side it shoots at (enemies, or with _hitsPlayer the player) takes the damage,
    /// and the bullet returns to the pool; so it does after _lifetime seconds.
    /// </summary>
    public class Projectile : MonoBehaviour, IProjectile
    {
        [SerializeField] private bool _hitsPlayer;
        [SerializeField] private float _lifetime = 3f;

        private float _damage;
        private float _speed;
        private Transform _target;
        private IDamagable _owner;
        private float _height;
        private float _despawnTime;

        public void Init(float damage, float speed, Transform target, IDamagable owner)
        {
            _damage = damage;
            _speed = speed;
            _target = target;
            _owner = owner;
            _height = transform.position.magnitude;
            _despawnTime = Time.time + _lifetime;
        }

        private void Update()
        {
            if (Time.time > _despawnTime)
            {
                PoolManager.Projectiles.Despawn(transform);
                return;
            }
            float step = _speed * Time.deltaTime;
            if (step <= 0)
            {
                return;
            }

            var position = transform.position;
            Vector3 next;
            if (_target != null && _target.gameObject.activeInHierarchy && Vector3.Distance(_target.position, position) > step)
            {
                next = position + (_target.position - position).normalized * step;
                _height = next.magnitude;
            }
            else
            {
                // A target that is gone or reached without a hit is dropped, and the bullet flies on.
                _target = null;
                next = (position + transform.forward * step).normalized * _height;
            }
            transform.rotation = Quaternion.LookRotation(next - position, next);
            transform.position = next;
        }

        private void OnTriggerEnter(Collider other)
        {
            var damagable = other.GetComponentInParent<IDamagable>();
            if (damagable == null || damagable == _owner || (damagable is EnemyBase) == _hitsPlayer || damagable.IsDead)
            {
                return;
            }

            damagable.Damage(_damage, transform.position, _hitsPlayer ? DamageType.Default : DamageType.Weapon, false, transform.forward);
            PoolManager.Projectiles.Despawn(transform);
        }
    }
}
