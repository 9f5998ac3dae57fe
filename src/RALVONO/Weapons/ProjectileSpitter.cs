using PathologicalGames;
using UnityEngine;

namespace RALVONO.Weapons
{
    /// <summary>
    /// The spitter's acid glob from the Projectiles pool. SpitterWeapon throws it with an impulse;
    /// it falls toward the planet centre and, on landing or on touching the player, leaves an acid
    /// pool (Acid.Spawn) and returns to the pool. It lands anyway after _lifetime seconds.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class ProjectileSpitter : MonoBehaviour
    {
        [SerializeField] private float _gravity = 30f;
        [SerializeField] private float _landHeight = 0.5f;
        [SerializeField] private float _lifetime = 5f;

        private Rigidbody _rigidbody;
        private float _damage;
        private float _acidTime;
        private float _acidRadius;
        private float _landTime;

        private void OnEnable()
        {
            // A reused glob must not keep its last flight's speed before the new throw.
            _rigidbody = GetComponent<Rigidbody>();
            _rigidbody.useGravity = false;
            _rigidbody.velocity = Vector3.zero;
            _landTime = Time.time + _lifetime;
        }

        /// <summary>
        /// Acid damage per second, how long the pool lasts, and its radius.
        /// </summary>
        public void Init(float damage, float acidTime, float acidRadius)
        {
            _damage = damage;
            _acidTime = acidTime;
            _acidRadius = acidRadius;
        }

        private void FixedUpdate()
        {
            var position = transform.position;
            _rigidbody.AddForce(-position.normalized * _gravity, ForceMode.Acceleration);
            // Only on the way down, so a glob thrown from low on the surface is not caught at once.
            bool falling = Vector3.Dot(_rigidbody.velocity, position) < 0;
            if ((falling && position.magnitude <= PlanetMarker.Radius + _landHeight) || Time.time > _landTime)
            {
                Land();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<PhysicsPlayer>() != null)
            {
                Land();
            }
        }

        private void Land()
        {
            Acid.Spawn(Mathf.RoundToInt(_damage), _acidTime, _acidRadius, transform.position.normalized * PlanetMarker.Radius);
            PoolManager.Projectiles.Despawn(transform);
        }
    }
}
