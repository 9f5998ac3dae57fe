using UnityEngine;

/// <summary>
/// Anything that takes damage: enemies and the player.
/// </summary>
public interface IDamagable
{
    void Damage(float damage, Vector3 damageOrigin, DamageType damageType, bool continuous = false, Vector3 direction = default(Vector3));

    bool IsDead { get; }
}
