/*
 * Base for enemies that walk on a planet centred at the world origin. FixedUpdate runs a state
 * machine: initial stun, pathfinding, a straight approach once the target is near and unblocked,
 * attack, stun and pushback. Paths come from PathFindingManager through a coroutine that schedules
 * a request and a callback that stores the waypoints, with one request in flight at a time. When
 * damage brings health to zero, Die raises KilledByDamage and OnDeactivate plays effects, spawns a
 * pickup, raises Deactivate and removes blockers. BeamOutKill takes the same exit without a
 * pickup. Movement forces are projected onto the plane tangent to the surface.
 */
using AdvancedInspector;
using Google2u;
using RALVONO.Pickup;
using ProceduralToolkit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using THUtils;
using UnityEngine;

public abstract class EnemyBase : MonoBehaviour, IDamagable
{
    /// <summary>
    /// Squared once in Awake for the check in OnReceivePath; DoPathfinding compares the plain distance.
    /// </summary>
    protected const float NextWaypointThreshold = 7f;
    /// <summary>
    /// ShouldStopPathfinding only looks for a straight approach when the target is within this
    /// distance or within StopDistanceMin.
    /// </summary>
    protected const float DirectPathDistance = 35f;
    /// <summary>
    /// DoPathfinding asks for a fresh path once the current one is older than this many seconds.
    /// </summary>
    private const float RequestNewPathTime = 0.3f;

    //Enemy stats
    [SerializeField]
    private GSEnemies.rowIds _type;

    [SerializeField]
    private AudioClip[] _damageTakenSound;

    [SerializeField]
    private AudioClip[] _deathSound;

    //variables
    protected float _currentHealth;
    protected bool _isDead;
    protected bool _lastFrameCloseEnough;
    protected GSEnemiesRow _row;
    protected EnemyState _state;
    protected float _stunTime;

    protected bool _allowReSpawnWhenOutOfRange = true;

    protected float _attackStunTime = 1;
    protected bool _autoKillDistance = true;
    protected bool _isAttackable = true;
    protected bool _rotateTowardsEnemy = true;

    [Inspect]
    [ReadOnly]
    protected Transform _target;

    protected bool _walkWhileAttacking;
    protected Rigidbody _rigidbody;
    private float _spawnTime;
    // respawn variables
    private bool _walking;
    private bool _initialStun;

    // path finding request vars
    private NavPath _path;
    private NavPathRequest _pathRequest;
    private Vector3[] _waypoints;
    private Vector3 _lerpedWaypoint;
    private BlockerRequest _removeSelfBlockedNodesTask;
    private int _currentWaypointIndex;
    private float _nextWaypointThresholdSqr;
    /// <summary>
    /// Set while DoRequestPathfinding runs. FixedUpdate does nothing, and no new request starts,
    /// until the flag clears one frame after scheduling.
    /// </summary>
    private bool _waitForCoroutine;
    
    /// <summary>
    /// DoMovement multiplies MaxSpeed by this value, so 1 means normal speed.
    /// </summary>
    private float _speedModifier = 1;
    /// <summary>
    /// The float argument is 1 for a beam-out and 0 otherwise.
    /// </summary>
    public event Action<EnemyBase, float> Deactivate;
    public event Action<EnemyBase> KilledByDamage;

    protected virtual Vector3 DeathScaling
    {
        get
        {
            return new Vector3(1,1,1);
        }
    }

    protected virtual float AttackStunTime
    {
        get { return _attackStunTime; }
    }

    protected virtual bool BlockLocalNodes { get { return true; } }

    public bool CanSpawnInCrater
    {
        get
        {
            return Row.CanSpawnInCrater;
        }
    }

    protected List<float> CustomValues
    {
        get
        {
            return this.Row.CustomValue;
        }
    }

    public float Health
    {
        get { return this._currentHealth; }
    }

    public float InitialHealth
    {
        get { return this.Row.Health; }
    }

    public bool IsAttackable
    {
        get { return this._isAttackable; }
    }

    public bool IsDead
    {
        get { return this._isDead; }
    }

    public bool IsRobot
    {
        get { return !Row.SpawnWhenNotNearBomb; }
    }

    public virtual float MaxSpeed
    {
        get { return Row.MaxSpeed; }
    }

    public string Name
    {
        get
        {
            return this._type.ToString();
        }
    }

    [Inspect]
    public virtual LayerMask PathfindingLayers
    {
        get
        {
            // Robots add the bullet layers to this base mask. Enemies that do not block local
            // nodes add the blocker layers instead.
            int layermask = 2560;
            if (IsRobot)
            {
                layermask |= 134217728; // Shooting Bullets
            }
            if (!BlockLocalNodes)
            {
                layermask |= 805306368; // Blocker Layers
            }
            return layermask;
        }
    }

    protected GSEnemiesRow Row
    {
        get
        {
            // Fetches the sheet row again when the cached row is missing or reads zero health.
            if (this._row == null ||  _row.Health == 0)
            {
                this._row = GSEnemies.Instance.GetRow(this.EnemyType);
            }
            return this._row;
        }
    }

    public virtual ParticleSystem SpawnEffect
    {
        get
        {
            return null;
        }
    }

    public float SpawnTime
    {
        get { return this._spawnTime; }
    }

    public bool SpawnWhenNotNearBomb
    {
        get { return Row.SpawnWhenNotNearBomb; }
    }

    public float StopDistanceMax
    {
        get { return Row.StopDistanceMax; }
    }

    public float StopDistanceMin
    {
        get { return Row.StopDistanceMin; }
    }

    public int MaxCountPerWave { get { return _row.MaxCountPerWave; } }

    public virtual EnemyState State
    {
        get { return this._state; }
        protected set
        {
            this._state = value;
        }
    }

    public GSEnemies.rowIds EnemyType
    {
        get { return this._type; }
    }

    protected virtual ParticleSystem DeathParticlePrefab
    {
        get { return null; }
    }

    protected virtual ParticleSystem DeathParticlePrefabOnGround
    {
        get { return null; }
    }

    protected virtual ParticleSystem ProjectileHit
    {
        get { return null; }
    }

    protected abstract void Attack();

    protected virtual void Awake()
    {
        this._row = GSEnemies.Instance.GetRow(this.EnemyType);
        // The rigidbody is cached here and used by OnEnable, movement and pushback, so overrides
        // of Awake must call the base.
        this._rigidbody = GetComponent<Rigidbody>();
        _nextWaypointThresholdSqr = NextWaypointThreshold * NextWaypointThreshold;
    }

    protected virtual void FixedUpdate()
    {
        if (_waitForCoroutine) return;
        // No state changes happen while the player is dead.
        if (PhysicsPlayer.Instance.IsDead) return;

        var oldState = State;

        switch (State)
        {
            case EnemyState.InitialStun:
                // The enemy stands still until _stunTime, which OnEnable takes from the spawner's
                // not-attackable time, drops below zero.
                this.ChangeWalking(walk: false);
                this._stunTime -= Time.deltaTime;

                if (this._stunTime < 0f)
                {
                    State = EnemyState.Pathfinding;
                }
                break;

            case EnemyState.Pathfinding:
                // find direct path is true, stop pathfinding
                if (this.ShouldStopPathfinding())
                {
                    this.GoToDirectPath();
                }
                else
                {
                    // keep pathfinding
                    this.DoPathfinding();

                    // allow attack
                    if (this._walkWhileAttacking && this.CloseEnoughForAttack())
                    {
                        this.State = EnemyState.Attack;
                    }
                }
                break;

            case EnemyState.DirectPath:
                // close enough for attack
                if (this.CloseEnoughForAttack())
                {
                    this.State = EnemyState.Attack;
                }
                else
                {
                    // cancel direct path
                    if (this.ShouldCancelDirectPath())
                    {
                        this.State = EnemyState.Pathfinding;
                    }
                    else
                    {
                        // go direct
                        this.DoMovement(this._target.position);
                    }
                }
                break;

            case EnemyState.Attack:
                // if not walking, attack and stop
                if (!this._walkWhileAttacking)
                {
                    this.ChangeWalking(false);

                    // stun
                    if (this.AttackStunTime > 0f)
                    {
                        this.State = EnemyState.Stun;
                        this._stunTime = this.AttackStunTime;
                    }

                    // out of range
                    if (!this.CloseEnoughForAttack())
                    {
                        // This can replace the Stun set just above, so an attacker that ends up
                        // out of range goes straight back to DirectPath.
                        this.State = EnemyState.DirectPath;
                    }
                }
                else
                {
                    // walk towards target while attacking
                    this.DoMovement(this._target.position);

                    // Walking attackers fall back to Pathfinding every step, and Pathfinding moves
                    // them to Attack again while they stay close enough.
                    this.State = EnemyState.Pathfinding;
                }

                // Attack runs in the same step whatever state was just picked. A standing attacker
                // with a stun time therefore attacks once and then waits out the stun.
                this.RotateToTarget(this._target.position);
                this.Attack();
                break;

            case EnemyState.Stun:
                this.ChangeWalking(false);

                this._stunTime -= Time.deltaTime;

                this.RotateToTarget(this._target.position);
                if (this._stunTime < 0f)
                {
                    this.State = EnemyState.DirectPath;
                }
                break;

            case EnemyState.Pushback:
                // if its not moving anymore, move towards player
                if (this._rigidbody.velocity.magnitude < 1f)
                {
                    this.State = EnemyState.Pathfinding;
                }
                break;

            case EnemyState.Dead:
                this.ChangeWalking(false);
                break;
        }

        // The physics layer only depends on whether the state is Pathfinding, so it is only reset
        // when the state changes.
        if (State != oldState)
        {
            SetLayer();
        }

        if (this._autoKillDistance)
        {
            // When the target is farther than the row's AutoDestroyDistance, the enemy beams out.
            // If respawn is allowed, the spawner queues the same type after 1, as long as it is
            // still active.
            var dist = Vector3.Distance(this._target.position, transform.position);
            if (dist > this._row.AutoDestroyDistance)
            {
                BeamOutKill();
                if (_allowReSpawnWhenOutOfRange)
                {
                    EnemySpawn.Instance.DelayExec(1, () => {

                        if(EnemySpawn.Instance.Active)
                            EnemySpawn.Instance.StartCoroutine(EnemySpawn.Instance.SpawnEnemyOfType(this._type));
                    });
                }
            }
        }
    }

    protected virtual void OnDrawGizmos()
    {
        if (_waypoints != null)
        {
            Gizmos.color = Color.white;
            List<Vector3> waypoints = _waypoints.ToList();
            // Draws a line between each pair of neighbouring waypoints.
            for (int i = 0; i < waypoints.Count - 1; i++)
            {
                Gizmos.DrawLine(waypoints[i], waypoints[i + 1]);
            }
        }

        switch (this.State)
        {
            case EnemyState.InitialStun:
                Gizmos.color = Color.grey;
                break;

            case EnemyState.Pathfinding:
                Gizmos.color = Color.yellow;
                Gizmos.DrawCube(_lerpedWaypoint, Vector3.one * 3);
                break;

            case EnemyState.DirectPath:
                Gizmos.color = Color.blue;
                break;

            case EnemyState.Attack:
                Gizmos.color = Color.red;
                break;

            case EnemyState.Stun:
                Gizmos.color = Color.grey;
                break;

            case EnemyState.Dead:
                Gizmos.color = Color.black;
                break;
        }
        Color col = Gizmos.color;
        col.a = 0.5f;
        Gizmos.color = col;
        Gizmos.DrawSphere(this.transform.position, 5f);
    }

    protected virtual void OnEnable()
    {
        // Nothing is reset when there is no spawner or level generation is running.
        if (EnemySpawn.Instance == null || LevelGenerationSetup.Generating) return;

        this._currentHealth = this.InitialHealth;
        this._isDead = false;
        this._spawnTime = Time.time;
        _isAttackable = true;
        _walking = false;
        _stunTime = EnemySpawn.Instance.NotAttackableAfterSpawnTime;
        _initialStun = true;
        State = EnemyState.InitialStun;
        _stunTime = EnemySpawn.Instance.NotAttackableAfterSpawnTime;
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        _waitForCoroutine = false;

        // Snaps the enemy onto the planet surface along its direction from the origin.
        transform.position = transform.position.normalized * PlanetMarker.Radius;

        if (BlockLocalNodes)
        {
            // Blocking enemies register as moving blockers. OnDeactivate removes them again.
            PathFindingManager.Instance.RegisterMovingBlocker(transform, 12);
        }
    }

    public virtual void Damage(float damage, Vector3 damageOrigin, DamageType damageType, bool continuousDamage = false, Vector3 damageDirection = default(Vector3))
    {
        // Dead or non-attackable enemies ignore damage completely.
        if (_isDead) return;

        if (!_isAttackable)
        {
            return;
        }
        _currentHealth -= damage;

        // Hits marked as continuous play no hurt sound.
        if (!continuousDamage)
        {
            if (_damageTakenSound != null && _damageTakenSound.Length > 0)
            {
                AudioManager.Instance.PlayEffect(_damageTakenSound.GetRandom(), transform.position);
            }
        }

        if (damageType == DamageType.Weapon)
        {
            // The hit effect starts at the collider point nearest the damage origin, or at the
            // centre if there is no sphere collider. It is rescaled to the origin's distance from
            // the planet centre and faces back along the hit direction, flattened to the surface.
            Vector3 p = transform.position;
            SphereCollider col = GetComponent<SphereCollider>();
            if (col != null)
            {
                p = col.ClosestPointOnBounds(damageOrigin);
            }
            p = p.normalized * damageOrigin.magnitude;
            ParticleManager.Instance.PlayEffect(ProjectileHit, p, Vector3.ProjectOnPlane(-damageDirection, transform.position));
        }

        if (this._currentHealth <= 0f)
        {
            this.Die(damageType, damageDirection);
        }
    }

    protected virtual void Die(DamageType damageType,Vector3 damageDirection)
    {
        // Marking the enemy dead first makes later Damage calls return at once. The pickup is
        // allowed on this path.
        _isDead = true;
        OnKilledByDamage(this);
        OnDeactivate(true, damageType, false, damageDirection);
    }

    public void BeamOutKill()
    {
        if (_isDead) return;

        _isDead = true;
        // A beam-out allows no pickup, and its flag makes OnDeactivate play the spawn effect.
        OnDeactivate(false, DamageType.None, true);
    }

    public void SetTarget(Transform target)
    {
        this._target = target;
        // The first facing is applied through DelayExec. It looks at the target position with its
        // component along this enemy's position direction removed, using the position as up.
        this.DelayExec(0, () =>
        {
            Vector3 relativePos = Vector3.ProjectOnPlane(this._target.position, transform.position);
            transform.rotation = Quaternion.LookRotation(relativePos, transform.position);
        });
    }

    public void SetSpeedModifier(float modifier = 1)
    {
        _speedModifier = modifier;
    }

    protected void GoToDirectPath()
    {
        State = EnemyState.DirectPath;
        // Marks the waypoints as used up, so a later return to Pathfinding requests a fresh path.
        if (_waypoints != null)
            _currentWaypointIndex = _waypoints.Length;
        _path = null;
        _pathRequest = null;
    }

    protected virtual void SetLayer()
    {
        if (BlockLocalNodes)
        {
            // Enemies in Pathfinding sit on the OnPath layer variants. Blocking enemies use the
            // Big layers.
            UnityUtils.SetLayer(gameObject, State == EnemyState.Pathfinding ? "BigEnemyOnPath" : "BigEnemy");
        }
        else
        {
            UnityUtils.SetLayer(gameObject, State == EnemyState.Pathfinding ? "EnemyOnPath" : "Enemy");
        }
    }

    protected virtual void Stop() { }

    protected virtual void Go() { }

    protected virtual bool ObstacleInTheWay(Vector3 fromPosition, bool shooting, int customSpherecastLayers = -1)
    {
        // Passing -1 selects PathfindingLayers for the sweep. The overlap check always uses
        // PathfindingLayers.
        if (customSpherecastLayers == -1)
            customSpherecastLayers = (int) PathfindingLayers;

        RaycastHit hit;
        Vector3 direction = (this._target.position - fromPosition).normalized;
        var distToTarget = Vector3.Distance(fromPosition, _target.position);
        // The sweep stops 5 units short of the target. For example, a target 30 units away, when
        // not shooting, gets a radius-4 sphere swept for 25 units.
        var maxDistance = distToTarget - 5;
        Debug.DrawRay(fromPosition, direction * maxDistance);

        float distanceOffsetForBig = shooting ? .8f : 4;
        bool sphereCast = Physics.SphereCast(fromPosition, distanceOffsetForBig, direction, out hit, maxDistance,customSpherecastLayers);
        bool obstacleInTheWay = Physics.CheckSphere(fromPosition, distanceOffsetForBig, (int) PathfindingLayers);
        return sphereCast || obstacleInTheWay;
    }

    protected virtual void OnKilledByDamage(EnemyBase obj)
    {
        var handler = this.KilledByDamage;
        if (handler != null)
        {
            handler(obj);
        }
    }

    protected virtual bool ShouldStopPathfinding()
    {
        float distToTarget = Vector3.Distance(_target.position, transform.position);
        // For example, with StopDistanceMin 10, a target 40 units away keeps pathfinding, while
        // one 30 units away goes on to the obstacle check.
        if (distToTarget > DirectPathDistance && distToTarget > StopDistanceMin)
        {
            return false;
        }

        return !ObstacleInTheWay(transform.position, false);
    }

    protected virtual bool CloseEnoughForAttack()
    {
        // Hysteresis: once close, the enemy counts as close until it passes StopDistanceMax. With
        // min 8 and max 12, an attack starts under 8 and ends beyond 12.
        var thresholdDistance = _lastFrameCloseEnough ? StopDistanceMax : StopDistanceMin;
        bool closeEnough = Vector3.Distance(_target.position, transform.position) < thresholdDistance;
        _lastFrameCloseEnough = closeEnough;
        return closeEnough;
    }

    protected virtual void DoMovement(Vector3 targetWaypointPosition)
    {
        var dirToTarget = RotateToTarget(targetWaypointPosition);
        var vel = dirToTarget;

        // The target speed is MaxSpeed × modifier × deltaTime, for example 20 × 1 × 0.02 = 0.4.
        // Only the difference from the current velocity, flattened to the tangent plane, is
        // applied, so radial velocity is left as it is.
        float movementSpeed = MaxSpeed * _speedModifier * Time.deltaTime;
        vel = vel.normalized * movementSpeed;

        Debug.DrawRay(transform.position, _rigidbody.velocity, Color.red);

        Vector3 dif = (vel - _rigidbody.velocity);

        dif = Vector3.ProjectOnPlane(dif, transform.position);

        _rigidbody.AddForce(dif, ForceMode.VelocityChange);
        ChangeWalking(walk: true);
    }

    protected Vector3 RotateToTarget(Vector3 targetPosition)
    {
        Vector3 relativePos = Vector3.ProjectOnPlane(targetPosition, transform.position);

        // Without _rotateTowardsEnemy the direction is still returned, but the enemy does not
        // turn.
        if (!_rotateTowardsEnemy) return relativePos;
        transform.rotation = Quaternion.LookRotation(relativePos,transform.position);

        return relativePos;
    }

    private bool ShouldCancelDirectPath()
    {
        // dont do direct path or player too far away
        if (Vector3.Distance(_target.position, transform.position) > 45f)
        {
            return true;
        }

        return ObstacleInTheWay(transform.position, false);
    }

    private void ChangeWalking(bool walk)
    {
        // Stop and Go only fire when the walking flag changes, not on every call.
        if (_walking && !walk)
        {
            Stop();
        }
        else
        {
            if (!_walking && walk)
            {
                Go();
            }
        }
        _walking = walk;
    }

    protected virtual void OnDeactivate(bool canSpawnPickup, DamageType damageType, bool beamOut = false, Vector3 damageDirection = default(Vector3))
    {
        // Beam-outs and bomb explosions show the spawn effect. Every other death shows the death
        // effect.
        if (beamOut || damageType == DamageType.BombExplosion)
        {
            ParticleManager.Instance.PlayEffect(SpawnEffect, transform.position, transform.rotation);
        }
        else
        {
            ParticleManager.Instance.PlayEffect(DeathParticlePrefab, transform.position, transform.rotation, null, DeathScaling);

            // The ground effect plays when a ground collider lies within 2 units.
            if (DeathParticlePrefabOnGround && Physics.CheckSphere(transform.position, 2,1 << LayerIndex.Ground.Index))
            {
                ParticleManager.Instance.PlayEffect(DeathParticlePrefabOnGround, transform.position, transform.rotation,null, DeathScaling);
            }
        }

        // The death sound and pickup are only produced when a pickup is allowed, which means the
        // Die path.
        if (canSpawnPickup)
        {
            if (_deathSound != null && _deathSound.Length > 0)
            {
                AudioManager.Instance.PlayEffect(_deathSound.GetRandom(), transform.position);
            }
            SingletonAutoInstance<PickupManager>.Instance.OnEnemyDies(this, damageDirection);
        }
       
        CallDespawnEvent(beamOut);

        // Schedules the stored blocked-node removal task, if there is one.
        if (this._removeSelfBlockedNodesTask != null)
        {
            PathFindingManager.Instance.ScheduleRequest(this._removeSelfBlockedNodesTask);
        }

        if (BlockLocalNodes)
        {
            PathFindingManager.Instance.RemoveMovingBlocker(transform);
        }
    }

    protected virtual void CallDespawnEvent(bool beamOut)
    {
        if(Deactivate != null)
            Deactivate(this, beamOut ? 1 : 0);
    }

    private void DoPathfinding()
    {
        // A new path is needed when there is none, when the path is older than RequestNewPathTime,
        // or when the waypoints are empty or used up. Requesting ends the step without any
        // movement.
        if (_path == null
            || Time.time - _path.CreationTime > RequestNewPathTime
            || _waypoints.Length == _currentWaypointIndex
            || _waypoints.Length == 0)
        {
            if (this._pathRequest == null && !_waitForCoroutine)
            {
                this.RequestNewPath();
                return;
            }
        }

        // follow path if exists
        if (_path != null && _currentWaypointIndex < _waypoints.Length)
        {
            // Skips every waypoint that is already within NextWaypointThreshold, raising
            // OnWaypointEndReached when the last one is passed.
            while (_currentWaypointIndex < _waypoints.Length && Vector3.Distance(_waypoints[_currentWaypointIndex], transform.position) < NextWaypointThreshold)
            {
                _currentWaypointIndex++;
                if (_waypoints.Length == _currentWaypointIndex)
                {
                    OnWaypointEndReached();
                }
            }

            if (_waypoints.Length == _currentWaypointIndex) return;

		    // The steering point eases towards the waypoint. For example, 0.02 × 5 / 1100 × 22 ≈
		    // 0.002 of the gap per step.
		    _lerpedWaypoint = Vector3.Lerp(_lerpedWaypoint, _waypoints[_currentWaypointIndex], (Time.deltaTime * 5 / 1100 * MaxSpeed));
            DoMovement(_lerpedWaypoint);
        }
    }

    protected virtual void OnWaypointEndReached()
    {
    }

    private void RequestNewPath()
    {
        if (!_waitForCoroutine)
        {
            _waitForCoroutine = true;
            StartCoroutine(DoRequestPathfinding(_target.position));
        }
    }

    protected virtual IEnumerator DoRequestPathfinding(Vector3 targetPosition)
    {
        // Storing the request keeps DoPathfinding from starting another one until OnReceivePath
        // clears it.
        this._pathRequest = new NavPathRequest(transform.position, targetPosition, OnReceivePath, (int)PathfindingLayers, 0, this,transform);
        PathFindingManager.Instance.ScheduleRequest(this._pathRequest);

        // The flag clears one frame after scheduling, not when the path arrives.
        yield return null;
        _waitForCoroutine = false;
    }

    private void OnReceivePath(NavPath navPath)
    {
        this._pathRequest = null;
        
        this._path = navPath;
        this._waypoints = _path.Waypoints;
        // The steering point restarts at the enemy's own position for each new path.
        _lerpedWaypoint = transform.position;

        // follow waypoint
        this._currentWaypointIndex = 0;

        // Skips leading waypoints that are already within reach.
        while(this._currentWaypointIndex < this._waypoints.Length && Vector3.SqrMagnitude(this._waypoints[this._currentWaypointIndex] - transform.position) < _nextWaypointThresholdSqr)
        {
            this._currentWaypointIndex++;
        }

        if (_waypoints.Length == _currentWaypointIndex)
        {
            OnWaypointEndReached();
        }
    }

    public virtual void DoPushback(float force)
    {
        // Pushes away from the player, flattened to the tangent plane at the enemy's position.
        Vector3 relPos = transform.position - PhysicsPlayer.Instance.transform.position;
        relPos = relPos.normalized;
        relPos = Vector3.ProjectOnPlane(relPos,transform.position.normalized * PlanetMarker.Radius);

        _rigidbody.AddForce(relPos * force, ForceMode.VelocityChange);
        // Stunned enemies get the velocity change but stay in Stun.
        if (this._state != EnemyState.Stun)
        {
            this.State = EnemyState.Pushback;
        }
    }

    public enum EnemyState
    {
        InitialStun = 0,
        Pathfinding,
        DirectPath,
        Attack,
        Pushback,
        Stun,
        Dead,
    }
}
