using UnityEngine;

namespace RALVONO.Weapons
{
    /// <summary>
    /// A projectile prefab that ProjectileWeapon and AlternatingShotWeapon hand their shot values to.
    /// </summary>
    public interface IProjectile
    {
        void Init(float damage, float speed, Transform target, IDamagable owner);
    }
}
