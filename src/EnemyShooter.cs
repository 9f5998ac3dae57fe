/*
 * Runs a ranged enemy that switches between moving to a shooting spot near its target and firing
 * from there. Candidate spots lie on an arc around the target, projected onto the planet sphere. A
 * spot is accepted if it is within StopDistanceMax of the target and passes the obstacle check on
 * ShootingBlockerLayers. The chosen spot is cached in _cachedTargetPoint and reused until it stops
 * validating or is reached. GoToOtherPosition is the one way back to pathfinding, and it resets
 * the shot counters and arc side. It is called after _shotsTillMove successful shots, when the
 * current spot fails validation, or when the target gets close. Start must spawn the weapon before
 * Attack uses it.
 */
using System.Collections;
using System.Collections.Generic;
using AdvancedInspector;
using Google2u;
using RALVONO.Weapons;
using THUtils;
using UnityEngine;
using ProceduralToolkit;
using Random = UnityEngine.Random;

public class EnemyShooter : EnemyBase
{
    /// <summary>
    /// A new non-escape spot must lie more than this many units from the last place the enemy shot
    /// from.
    /// </summary>
    private const float MinDistanceToNextShootingPosition = 25f;

    [SerializeField, Expandable(false)]
    protected Animator _animator;
    [SerializeField] private GSWeapons.rowIds _weapon = GSWeapons.rowIds.EnemyShooter;
    [SerializeField] private Transform _weaponParent;
    [SerializeField] private bool _big;
    private WeaponBase _weaponInstance;

    /// <summary>
    /// Null means no spot is chosen yet. The gizmo drawing shows it as a blue sphere when set.
    /// </summary>
    private Vector3? _cachedTargetPoint;
    private int _shotCount;
    private Vector3 _lastShootingPosition;
    /// <summary>
    /// Either +1 or -1. It mirrors the candidate arc, so successive moves can go to either side of
    /// the target.
    /// </summary>
    protected int _randomSign;

    /// <summary>
    /// The shot quota before moving again, drawn at random from the row's ChangePositionAfterShots
    /// list.
    /// </summary>
    private int _shotsTillMove;
    
    #region Properties

    protected override float AttackStunTime
    {
        get { return 0; }
    }

    public float EscapeDistance
    {
        get { return _row.EscapeDistance; }
    }

    protected List<int> PossibleShotsTillMove
    {
        get { return _row.ChangePositionAfterShots; }
    }

    public float PotentialPointDistance
    {
        get
        {
            // Sits 30% of the way from StopDistanceMin to StopDistanceMax. For example, with 10
            // and 30 this gives 16.
            return Mathf.Lerp(StopDistanceMin, StopDistanceMax, 0.3f);
        }
    } 

    protected virtual LayerMask ShootingBlockerLayers
    {
        get { return (1 << (int)THLayers.CollisionObjects); }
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
        get
        {
            return _big
                ? THResources.Effects.FXTeleportationEnemyBig.Load().GetComponent<ParticleSystem>()
                : THResources.Effects.FXTeleportationEnemySmall.Load().GetComponent<ParticleSystem>();
        }
    }
    #endregion

    private void Start()
    {
        // The weapon goes under _weaponParent when assigned, or under this transform otherwise.
        // Its local position and scale are then reset so it sits at the mount point.
        _weaponInstance = WeaponSettings.Instance.SpawnWeaponInstance(_weapon, false, transform);
        _weaponInstance.transform.SetParent(_weaponParent != null ? _weaponParent : transform);
        _weaponInstance.transform.localPosition = Vector3.zero;
        _weaponInstance.transform.localScale = Vector3.one;
        _shotsTillMove = RandomE.GetRandom(PossibleShotsTillMove);
        _cachedTargetPoint = null;
        _randomSign = 1;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        if (_cachedTargetPoint != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(_cachedTargetPoint.Value, 3);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (_target == null) return;

        // Draws the same ten non-escape candidates that the search tries. Blue means the obstacle
        // check passed and red means it failed.
        for (int i = 0; i < 10; i++)
        {
            var pos = GetPotentialPosition(i, false);
            if (!ObstacleInTheWay(pos, false, (int) ShootingBlockerLayers))
            {
                Gizmos.color = Color.blue;
            }
            else
            {
                Gizmos.color = Color.red;
            }
            Gizmos.DrawSphere(pos, 1);
        }
    }

    protected override void Stop()
    {
        if (_animator != null)
            _animator.SetBool("walk", false);
    }

    protected override void Go()
    {
        if (_animator != null)
            _animator.SetBool("walk", true);
    }

    #region Attack

    /// <summary>
    /// A coroutine. It reuses the cached spot while it still validates. Otherwise it tests up to
    /// ten candidates, waiting one frame after each rejected one. If none fit, it clears
    /// _lastShootingPosition to zero and paths to its own position.
    /// </summary>
    protected override IEnumerator DoRequestPathfinding(Vector3 targetPosition)
    {
        if (_cachedTargetPoint != null)
        {
            if (ValidatePathfindingTargetPoint(_cachedTargetPoint.Value, false))
            {
                targetPosition = _cachedTargetPoint.Value;
                yield return base.DoRequestPathfinding(targetPosition);
                yield break;
            }
            _cachedTargetPoint = null;
        }

        // When the target is closer than EscapeDistance, candidates are requested in escape mode
        // and the minimum-distance rule is waived.
        var doEscape = Vector3.Distance(transform.position, _target.position) < EscapeDistance;

        for (int i = 0; i < 10; i++)
        {
            targetPosition = GetPotentialPosition(i, doEscape);
            if (ValidatePathfindingTargetPoint(targetPosition, doEscape))
            {
                if (doEscape || 
                    Vector3.Distance(targetPosition, _lastShootingPosition) > MinDistanceToNextShootingPosition)
                {
                    _cachedTargetPoint = targetPosition;
                    yield return base.DoRequestPathfinding(targetPosition);
                    yield break;
                }
            }
            yield return null;
        }
        // Resetting this to zero makes the next search accept spots near where the enemy is now.
        _lastShootingPosition = Vector3.zero;
        yield return base.DoRequestPathfinding(transform.position);
    }

    private bool ValidatePathfindingTargetPoint(Vector3 targetPosition, bool doEscape)
    {
        // Rejects spots farther than StopDistanceMax from the target, so every accepted spot is
        // still in range.
        if (Vector3.Distance(_target.position, targetPosition) > StopDistanceMax)
        {
            return false;
        }
        if (ObstacleInTheWay(targetPosition, true, (int)ShootingBlockerLayers))
        {
            return false;
        }
        return true;
    }

    protected override void Attack()
    {
        // Does nothing until the weapon reports it can shoot. The position check and the shot both
        // wait for that.
        if (!_weaponInstance.CanShoot)
        {
            return;
        }

        var validForAttackPosition = ValidatePathfindingTargetPoint(transform.position, false);
        if (validForAttackPosition)
        {
            // Removes the part of the target position that lies along the spawn point's radial
            // direction. The result is used as forward, with that radial direction as up, so the
            // shot aims along the planet surface.
            var flatProjectionOnPlaneOfTarget = Vector3.ProjectOnPlane(_target.position, _weaponInstance.ProjectileSpawnPoint.position.normalized);
            var rot = Quaternion.LookRotation(flatProjectionOnPlaneOfTarget,
                _weaponInstance.ProjectileSpawnPoint.position.normalized);
            if (_weaponInstance.TryShoot(rot, _target, transform))
            {
                if (_animator != null)
                {
                    _animator.SetTrigger("shoot");
                }
                // Only shots that TryShoot accepts count toward the quota.
                _shotCount++;

                if (_shotCount >= _shotsTillMove)
                {   
                    GoToOtherPosition();
                }
            }
        }
        else
        {
            // A spot that no longer validates, because it is too far or blocked, sends the enemy
            // off to find a new one.
            GoToOtherPosition();
        }
    }

    protected override bool CloseEnoughForAttack()
    {
        return true;
    }

    protected override bool ShouldStopPathfinding()
    {
        // The enemy keeps moving while it is within 20 units of its last shooting spot, so it
        // cannot stop right where it just fired from.
        if (Vector3.Distance(_lastShootingPosition, transform.position) < 20)
        {
            return false;
        }
        var distToTarget = Vector3.Distance(_target.position, transform.position);
        if (distToTarget < EscapeDistance)
        {
            return false;
        }
        // Beyond DirectPathDistance it keeps going unless already inside StopDistanceMin.
        if (distToTarget > DirectPathDistance && distToTarget > StopDistanceMin)
        {
            return false;
        }
        // It stops only once every check passes, including a clear obstacle check from the current
        // position.
        if (ObstacleInTheWay(transform.position, true, (int)ShootingBlockerLayers))
        {
            return false;
        }
        return true;
    }

    #endregion

    protected override void OnWaypointEndReached()
    {
        // Clearing the cache makes the next search pick a new spot. The state switches to Attack
        // before the base handler runs.
        _cachedTargetPoint = null;
        State = EnemyState.Attack;
        base.OnWaypointEndReached();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (_animator != null)
        {
            // Resets the animator's local pose so it starts from the root on each enable.
            _animator.transform.localPosition = Vector3.zero;
            _animator.transform.localRotation = Quaternion.identity;

            _animator.SetTrigger("spawn");
        }
    }

    #region Pathfinding

    protected virtual Vector3 GetPotentialPosition(int i, bool fleePlayer)
    {
        // Maps i from 0 to 9 onto arc steps 0,1,2,3,4,5,-1,-2,-3,-4. It fans out on one side first
        // and then on the other, and _randomSign can mirror the whole pattern. fleePlayer is not
        // read here.
        if (i > 5)
        {
            i -= 5;
            i *= -1;
        }
        i *= _randomSign;

        // Each step is 0.2 radians. Step 0 lies on +Z, which the rotation below turns to point
        // from the target toward this enemy. For example, i=7 becomes -2, which gives -0.4
        // radians.
        var pos = new Vector3(Mathf.Sin(i*0.2f),0, Mathf.Cos(i*0.2f))*PotentialPointDistance;

        var rot = Quaternion.LookRotation(transform.position - _target.position, _target.position.normalized);
        pos = rot*pos;
        pos += _target.position;
        // Projects the point onto the planet surface at PlanetMarker.Radius.
        pos = (pos.normalized * PlanetMarker.Radius);

        return pos;
    }

    private void Update()
    {
        if (State != EnemyState.Pathfinding)
        {
            // The 7-unit margin inside EscapeDistance makes an enemy outside pathfinding move away
            // only when the target is clearly close. For example, with EscapeDistance 20 it moves
            // below 13 units.
            if (Vector3.Distance(_target.position, transform.position) < EscapeDistance - 7)
            {
                GoToOtherPosition();
            }
        }
    }

    private void GoToOtherPosition()
    {
        // Storing the current position makes the next non-escape spot lie more than
        // MinDistanceToNextShootingPosition away from it.
        _lastShootingPosition = transform.position;
        _shotCount = 0;
        _cachedTargetPoint = null;
        _randomSign = Random.value > 0.5 ? -1 : 1;
        _shotsTillMove = RandomE.GetRandom(PossibleShotsTillMove);
        State = EnemyState.Pathfinding;
    }

    #endregion
}
