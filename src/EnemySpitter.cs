/*
 * Uses spitter and goop effects in place of the tank's, shows no on-ground death effect, and after
 * the base kill handling spawns acid at its position with values read from the Spitter weapon row.
 */
using System;
using Google2u;
using THUtils;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Tank variant whose paths also avoid the Craters layer, and that leaves acid where it dies.
/// </summary>
public class EnemySpitter : EnemyTank
{
    public override LayerMask PathfindingLayers
    {
        // Keeps the tank's pathfinding layers and adds Craters to them.
        get { return base.PathfindingLayers | (1 << (int)THLayers.Craters); }
    }

    protected override ParticleSystem DeathParticlePrefab
    {
        get { return THResources.Effects.FXEnemySpitterDeath.Load().GetComponent<ParticleSystem>(); }
    }

    protected override ParticleSystem DeathParticlePrefabOnGround
    { 
        get { return null; }
    }

    protected override ParticleSystem ProjectileHit
    {
        get { return THResources.Effects.FXImpactGoopMedium.Load().GetComponent<ParticleSystem>(); }
    }

    public override ParticleSystem SpawnEffect
    {
        get { return THResources.Effects.FXEnemySpitterSpawn.Load().GetComponent<ParticleSystem>(); }
    }

    protected override void OnKilledByDamage(EnemyBase obj)
    {
        base.OnKilledByDamage(obj);
        var row = GSWeapons.Instance.GetRow(GSWeapons.rowIds.Spitter);
        // The third argument doubles CustomValue[0] of the row, so a value of 3 becomes 6. The
        // damage comes from the same row.
        Acid.Spawn(row.Damage, row.CustomValue[1], row.CustomValue[0]*2, transform.position, true);
        
    }
}
