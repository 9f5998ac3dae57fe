/*
 * Makes a shooter variant that uses an empty shooting-blocker mask, tank effects, and a path mask
 * of EnemyCollision and CollisionObjects. The empty mask reaches every obstacle check the shooter
 * makes, both in spot validation and in the stop test.
 */
using Google2u;
using ProceduralToolkit;
using THUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EnemyTank : EnemyShooter
{
    protected override LayerMask ShootingBlockerLayers
    {
        // An empty mask includes no layers, so ObstacleInTheWay is given no layer to test against.
        get { return 0; }
    }

    public override LayerMask PathfindingLayers
    {
        // The same mask the jetpack uses. EnemySpitter adds Craters on top of it.
        get { return (1 << (int)THLayers.EnemyCollision) | (1 << (int)THLayers.CollisionObjects); }
    }

    protected override ParticleSystem DeathParticlePrefab
    {
        get { return THResources.Effects.FXEnemyTankDeath.Load().GetComponent<ParticleSystem>(); }
    }

    protected override ParticleSystem DeathParticlePrefabOnGround
    {
        get { return THResources.Effects.FXEnemyBotShooterDeathDecal.Load().GetComponent<ParticleSystem>(); }
    }

    protected override ParticleSystem ProjectileHit
    {
        get { return THResources.Effects.FXImpactMetal.Load().GetComponent<ParticleSystem>(); }
    }

    public override ParticleSystem SpawnEffect
    {
        get { return THResources.Effects.FXTeleportationEnemyBig.Load().GetComponent<ParticleSystem>(); }
    }
}
