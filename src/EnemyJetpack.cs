/*
 * Runs a flying variant of the shooter enemy. For a normal reposition it picks a random spot on a
 * forward-biased arc around the target, and it falls back to the shooter's arc only when escaping.
 * It never ends pathfinding early, so it always flies to its chosen spot. While moving it keeps
 * turning to face the target.
 */
using System;
using ProceduralToolkit;
using THUtils;
using UnityEngine;

public class EnemyJetpack : EnemyShooter
{
    public override LayerMask PathfindingLayers
    {
        get { return (1 << (int)THLayers.EnemyCollision) | (1 << (int)THLayers.CollisionObjects); }
    }

    protected override ParticleSystem DeathParticlePrefab
    {
        get { return THResources.Effects.FXEnemyBotShooterDeath.Load().GetComponent<ParticleSystem>(); }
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

    #region Pathfinding

    /// <summary>
    /// Returning false here skips the shooter's stop checks, so movement only ends when the
    /// waypoint is reached.
    /// </summary>
    protected override bool ShouldStopPathfinding()
    {
        return false;
    }

    /// <summary>
    /// The index i is ignored for normal moves. A random unit direction in XZ is scaled to
    /// PotentialPointDistance. It is then rotated into a frame facing from the target toward this
    /// enemy, offset by the target and pushed onto the planet sphere.
    /// </summary>
    protected override Vector3 GetPotentialPosition(int i, bool escape)
    {
        if (escape) return base.GetPotentialPosition(i, escape);
        //random vector
        var randomCirclePoint = (Vector3)(UnityEngine.Random.insideUnitCircle.normalized*PotentialPointDistance);
        // Maps the 2D circle point into the horizontal XZ plane.
        randomCirclePoint.z = randomCirclePoint.y;
        randomCirclePoint.y = 0;
        // Points more than 120 degrees from forward are mirrored. For example, (0,0,-d) at 180
        // degrees becomes (0,0,d), so the result stays on this enemy's side of the target.
        if (Vector3.Angle(randomCirclePoint, Vector3.forward) > 120)
        {
            randomCirclePoint *= -1;
        }
        var rot = Quaternion.LookRotation(transform.position - _target.position, _target.position.normalized);
        randomCirclePoint = rot*randomCirclePoint;
        randomCirclePoint += _target.position;
        // Normalising and scaling by PlanetMarker.Radius drops the point onto the planet surface.
        return randomCirclePoint.normalized*PlanetMarker.Radius;
    }

    protected override void DoMovement(Vector3 targetWaypointPosition)
    {
        base.DoMovement(targetWaypointPosition);
        // Turning after the base movement step keeps the jetpack facing the target while it moves
        // sideways.
        RotateToTarget(_target.position);
    }

    #endregion
}
