/*
 * Applies area damage and optional physics pushes to each collider a sphere overlap finds, then
 * optionally spawns a particle effect at the center. The four public overloads differ only in the
 * explosion flag and whether a particle rotation is passed, and all of them go through
 * RadialDamageInternal. The overloads without a rotation use Euler (90, 0, 0).
 */
using UnityEngine;
using MiveRix;

public static class DamageHelper
{
    /// <summary>
    /// One buffer is shared by every call, so at most 100 colliders are handled per query and any
    /// further hits are dropped.
    /// </summary>
    static Collider[] _colliders = new Collider[100];

    public static ParticleSystem RadialDamageExplosion(Vector3 position, float radius, int damage, LayerMask layerMask, ParticleSystem particlePrefab = null, float explosionForce = -1, float enemyDamageMultiplier = 1)
    {
        return RadialDamageInternal(position, radius, damage, layerMask, true, particlePrefab, new Vector3(90, 0, 0), explosionForce, enemyDamageMultiplier);
    }
    public static ParticleSystem RadialDamageExplosion(Vector3 position, float radius, int damage, LayerMask layerMask, ParticleSystem particlePrefab = null, Vector3 particleRotation = default(Vector3), float explosionForce = -1, float enemyDamageMultiplier = 1)
    {
        return RadialDamageInternal(position, radius, damage, layerMask, true, particlePrefab, particleRotation, explosionForce, enemyDamageMultiplier);
    }
    public static ParticleSystem RadialDamageUniform(Vector3 position, float radius, int damage, LayerMask layerMask, ParticleSystem particlePrefab = null, float force = -1, float enemyDamageMultiplier = 1)
    {
        return RadialDamageInternal(position, radius, damage, layerMask, false, particlePrefab, new Vector3(90,0,0), force, enemyDamageMultiplier);
    }
    public static ParticleSystem RadialDamageUniform(Vector3 position, float radius, int damage, LayerMask layerMask, ParticleSystem particlePrefab = null, Vector3 particleRotation = default(Vector3), float force = -1, float enemyDamageMultiplier = 1)
    {
        return RadialDamageInternal(position, radius, damage, layerMask, false, particlePrefab, particleRotation, force, enemyDamageMultiplier);
    }

    private static ParticleSystem RadialDamageInternal(Vector3 position, float radius, int damage, LayerMask layerMask, bool explosion, ParticleSystem particlePrefab, Vector3 particleRotation, float force, float enemyDamageMultiplier = 1)
    {
        int hits = Physics.OverlapSphereNonAlloc(position, radius, _colliders, layerMask);
        for (int i = 0; i < hits; i++)
        {
            Collider col = _colliders[i];

            // Zero or negative damage skips damage entirely, so a call can be used just to push
            // rigidbodies.
            if (damage > 0)
            {
                IDamagable damagable = col.GetComponentInParent<IDamagable>();
                if (damagable != null)
                {
                    // Only enemies get the scaled amount: damage 10 with multiplier 1.5 deals 15
                    // to an EnemyBase and 10 to anything else.
                    if (damagable is EnemyBase)
                    {
                        damagable.Damage(damage * enemyDamageMultiplier, position, DamageType.None);
                    }
                    else
                    {
                        damagable.Damage(damage, position, DamageType.None);
                    }
                }
            }

            // A force of zero or below, such as the -1 default, turns pushing off. Colliders
            // without a rigidbody are never pushed.
            if (force > 0 && col.attachedRigidbody != null)
            {
                // Explosion mode lets Unity scale the push by distance within the radius. Uniform
                // mode applies the same velocity change along the line from the center to each
                // collider, so near and far bodies move alike.
                if (explosion)
                {
                    col.attachedRigidbody.AddExplosionForce(force, position, radius);
                }
                else
                {
                    col.attachedRigidbody.AddForce((col.transform.position - position).normalized * force, ForceMode.VelocityChange);
                }
            }
        }

        // Returns the effect from ParticleManager, or null when no prefab was given.
        if (particlePrefab != null)
        {
            return ParticleManager.Instance.PlayEffect(particlePrefab, position, position, Quaternion.Euler(particleRotation));
        }
        else
        {
            return null;
        }
    }
}
