 /*
  * Periodically spawns groups of enemies on the surface of a spherical planet around the player,
  * following the spawn settings of the current wave. Update starts the SpawnEnemies coroutine
  * whenever _timer reaches _interval, and CheckBombNear sets _interval to zero when the player
  * first comes near a bomb, which forces an immediate spawn. SetSpawnValues must run before
  * spawning, because it builds the weighted prefab list, the per-type caps and the ranges that
  * SpawnEnemies reads. Every spawned enemy is added to ActiveEnemies and subscribed to
  * EnemyDeactivated, which removes it, raises EnemyKilled and returns it to the pool.
  * GetNearestEnemy and GetEnemiesInRange answer targeting queries from that same list.
  */
 using AdvancedInspector;
using Google2u;
using PathologicalGames;
using ProceduralToolkit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using THUtils;
using THUtils.Commands;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemySpawn : Singleton<EnemySpawn>
{
    private const int PlanetSurfaceLayerMask = 512;
    private const int CratersLayerMask = 2048;
    private const int EnemySpawnPointLayerMask = 4194304;
    private const int EnemyAndPlanetSurfaceLayerMask = 134218240;

    /// <summary>
    /// Ring around the player where spawn positions are rolled. The max also bounds the spawn point
    /// search, and positions closer than half the min are rejected.
    /// </summary>
    [SerializeField]
    [RangeValue(0,50)]
    private RangeInt _distanceToPlayerRange;

    [SerializeField]
    private EnemyBase[] _enemyPrefabs;
    [SerializeField]
    private EnemyBase _enemyDebug;

    [SerializeField]
    private float _notAttackableAfterSpawnTime = 0.5f;

    [SerializeField]
    private float _nearBombSpawnRobotsDistance = 40f;

    [SerializeField]
    private float _veryCloseEnemyThreshold = 10f;

    [SerializeField]
    private float _delayEnemyBeamout = 1f;

    /// <summary>
    /// Update starts a spawn once _timer reaches _interval. SpawnEnemies rolls a new interval and
    /// resets the timer, and CheckBombNear sets the interval to zero to force a spawn.
    /// </summary>
    private float _interval;
    private float _timer;
    private int _enemies;

    private bool _active;
    private Transform _placeTransform;

    /// <summary>
    /// Every pooled enemy spawned here is added to this list. EnemyDeactivated removes it, so the
    /// list drives the alive caps and the targeting queries.
    /// </summary>
    [ReadOnly]
    public List<EnemyBase> ActiveEnemies = new List<EnemyBase>();

    private RangeInt _inGroupAmountRange;
    private RangeInt _groupAmountRange;
    private RangeFloat _spawnDelayRange;
    private int _groups;
    /// <summary>
    /// Weighted choice list, rebuilt by each SetSpawnValues call. An item whose type reaches
    /// MaxCountPerWave has its probability set to zero for the rest of the wave.
    /// </summary>
    private List<ProbabilityItem<EnemyBase>> _probabilityItems;
    /// <summary>
    /// Set only when GetNearestEnemy finishes a full scan. NearestEnemy keeps this enemy as the
    /// target while it stays within _veryCloseEnemyThreshold.
    /// </summary>
    private EnemyBase _lastFocussedEnemy;

    private RangeInt _notNearBombGroupRange;

    private RangeInt _notNearBombEnemiesRange;

    private int _maxEnemiesAlive;
    /// <summary>
    /// Eight offsets, 10 units along the axes and diagonals, around a group centre. Each follow-up
    /// enemy of a group takes one of them, in the local frame of _placeTransform.
    /// </summary>
    private readonly Vector3[] _innerSpawnPositions = new Vector3[8];
    /// <summary>
    /// Optional per-name cap on how many enemies of a type may be alive at once. It is filled only
    /// for names whose wave column is not empty.
    /// </summary>
    private readonly Dictionary<string, int> _maxAlive = new Dictionary<string, int>();
    public event Action<EnemyBase> EnemyKilled;
    /// <summary>
    /// Maps a prefab name to its item in _probabilityItems, so SpawnEnemies can pass excluded items
    /// to ChooseRandom.
    /// </summary>
    private readonly Dictionary<string, ProbabilityItem<EnemyBase>> _probabilityItemMapping = new Dictionary<string, ProbabilityItem<EnemyBase>>();

    /// <summary>
    /// Counts spawns per type within the current wave, for the MaxCountPerWave limit.
    /// SetSpawnValues clears it.
    /// </summary>
    private Dictionary<GSEnemies.rowIds, int> _spawnsOfType;

    /// <summary>
    /// Share of the total wave probability that belongs to prefabs able to spawn in craters.
    /// </summary>
    private float _lavaSpawnProbability;

    public bool Active
    {
        get { return _active; }
    }

    public float NotAttackableAfterSpawnTime
    {
        get { return _notAttackableAfterSpawnTime; }
    }

    /// <summary>
    /// When true, SpawnEnemies treats the player as near a bomb, so it uses the larger group ranges
    /// and skips the 1.5x interval.
    /// </summary>
    public bool OverrideNearBombSpawning { get; set; }

    void Start()
    {
        // Helper transform that is moved to each group centre, so the ring offsets can be turned
        // into the local surface frame.
        _placeTransform = new GameObject("Placer").transform;
        float ringOffset = 10;
        _innerSpawnPositions[0] = new Vector3(ringOffset, 0, ringOffset);
        _innerSpawnPositions[1] = new Vector3(0, 0, ringOffset);
        _innerSpawnPositions[2] = new Vector3(-ringOffset, 0, ringOffset);
        _innerSpawnPositions[3] = new Vector3(ringOffset, 0, 0);
        _innerSpawnPositions[4] = new Vector3(-ringOffset, 0, 0);
        _innerSpawnPositions[5] = new Vector3(ringOffset, 0, -ringOffset);
        _innerSpawnPositions[6] = new Vector3(0, 0, -ringOffset);
        _innerSpawnPositions[7] = new Vector3(-ringOffset, 0, -ringOffset);
        // Runs for the whole lifetime of the object. While spawning is inactive it only idles.
        StartCoroutine(CheckBombNear());
        _spawnsOfType = new Dictionary<GSEnemies.rowIds, int>();
    }

    void Update()
    {
        if (!Active)
            return;
        _timer += Time.deltaTime;

        // With a debug prefab set, no new spawn starts while any enemy is alive, so only one debug
        // enemy exists at a time.
        if (_enemyDebug != null && ActiveEnemies.Count > 0)
        {
            return;
        }

        if (_timer >= _interval)
        {
            // Started by name, so SetActive and BeamOutKillAllEnemies can stop it with
            // StopCoroutine("SpawnEnemies"). If SpawnEnemies exits before resetting _timer, this
            // condition stays true and it is started again on the next frame.
            StartCoroutine("SpawnEnemies");
        }
    }

    /// <summary>
    /// Spawns one enemy of the given type outside the wave logic and reports it through onFinished.
    /// Nothing is reported if the type has no prefab or no free spot is found. Spawns made here do
    /// not count toward MaxCountPerWave.
    /// </summary>
    public IEnumerator SpawnEnemyOfType(GSEnemies.rowIds enemyType, bool important = false, Action<EnemyBase> onFinished = null)
    {
        var ai = _enemyPrefabs.FirstOrDefault(o => o.EnemyType == enemyType);
        if (ai == null)
            yield break;
        Vector3 spawnposition;
        if (enemyType == GSEnemies.rowIds.Worm)
        {
            // Worms go to the point of the planet opposite the player: the player's direction
            // negated and scaled to the planet radius.
            spawnposition = Singleton<Player>.Instance.transform.position.normalized * -PlanetMarker.Radius;
        }
        else
        {
            spawnposition = default(Vector3);
            bool check = true;
            // Important spawns retry practically forever. Others give up silently after 60 failed
            // tries.
            var count = important ? int.MaxValue : 60;
            while (check)
            {
                // Rolls a direction in the player's local horizontal plane and a distance. The
                // integer Range excludes its upper bound, so the +1 makes max reachable. The point
                // is then moved to world space, placed relative to the player and projected onto
                // the planet sphere.
                spawnposition = Random.insideUnitCircle.normalized * Random.Range(_distanceToPlayerRange.min, _distanceToPlayerRange.max + 1);
                spawnposition = new Vector3(spawnposition.x, 0, spawnposition.y);
                spawnposition = Singleton<PhysicsPlayer>.Instance.transform.TransformDirection(spawnposition);
                spawnposition += Singleton<PhysicsPlayer>.Instance.transform.position;
                spawnposition = spawnposition.normalized * PlanetMarker.Radius;
                // A spot is accepted only if a 15-unit sphere there touches none of the prefab's
                // pathfinding layers, it lies more than half the min distance from the player, and
                // it is outside a crater unless the prefab may spawn in one.
                if (!Physics.CheckSphere(spawnposition, 15, ai.PathfindingLayers))
                {
                    if (Vector3.Distance(spawnposition, Singleton<PhysicsPlayer>.Instance.transform.position) > _distanceToPlayerRange.min / 2f)
                    {
                        if (ai.CanSpawnInCrater || !Physics.CheckSphere(spawnposition, 15, CratersLayerMask))
                        {
                            check = false;
                        }
                    }
                }
                if (check)
                {
                    count--;
                    if (count <= 0)
                    {
                        yield break;
                    }
                }
                // One try per frame, so a long search is spread over many frames.
                yield return null;
            }
        }
        var enemy = SpawnEnemyManually(spawnposition, ai);
        if (onFinished != null)
        {
            onFinished(enemy);
        }
        
    }

    /// <summary>
    /// Spawns the prefab at the given position projected onto the planet surface. The enemy is
    /// registered like a wave spawn, but no caps or per-wave counts are checked.
    /// </summary>
    public EnemyBase SpawnEnemyManually(Vector3 spawnposition, EnemyBase enemyPrefab)
    {
        spawnposition = spawnposition.normalized * PlanetMarker.Radius;
        var spawn = PoolManager.Enemies.Spawn(enemyPrefab.transform);
        var enemy = spawn.GetComponent<EnemyBase>();
        // Pooled instances are reused, so the handler is removed before it is added again. Without
        // this, a reused enemy would call EnemyDeactivated once per earlier spawn.
        enemy.Deactivate -= this.EnemyDeactivated;
        enemy.Deactivate += this.EnemyDeactivated;
        enemy.SetTarget(Singleton<PhysicsPlayer>.Instance.transform);
        this.ActiveEnemies.Add(enemy);
        enemy.transform.position = spawnposition;
        if (enemy.SpawnEffect)
        {
            Singleton<ParticleManager>.Instance.PlayEffect(enemy.SpawnEffect, spawn.position, Vector3.ProjectOnPlane(spawn.forward, spawn.position).normalized);
        }
        return enemy;
    }

    /// <summary>
    /// Returns all active enemies that are within the passed distance from the player
    /// </summary>
    /// <param name="maxDistance">Distance</param>
    /// <returns>int with the number of enemies near the player</returns>
    public int GetEnemyNearPlayerCount(float maxDistance)
    {
        // Comparing squared distances avoids a square root. An enemy exactly at maxDistance is not
        // counted.
        float sqrMaxDistance = maxDistance * maxDistance;
        Vector3 position = Singleton<PhysicsPlayer>.Instance.transform.position;
        int count = 0;
        for (int i = 0; i < this.ActiveEnemies.Count; i++)
        {
            float sqrDistance = Vector3.SqrMagnitude(this.ActiveEnemies[i].transform.position - position);
            if (sqrDistance < sqrMaxDistance)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    ///     Returns the enemy closest to the player
    /// </summary>
    /// <returns>The closest enemy, can be null if none found</returns>
    public EnemyBase GetNearestEnemy(Vector3 playerPosition, float maxLockDistance, EnemyBase lastlockedEnemy = null)
    {
        EnemyBase nearestEnemy = null;
        float nearestDistance = float.MaxValue;
        EnemyBase closestEnemy = null;
        // A still-valid previous lock wins over any closer enemy. NearestEnemy sets closestEnemy
        // only if that enemy is targetable, within maxLockDistance and not hidden by the planet.
        if (lastlockedEnemy != null)
        {
            NearestEnemy(playerPosition, lastlockedEnemy, maxLockDistance, ref nearestDistance, ref closestEnemy);
            if (closestEnemy != null)
                return closestEnemy;
        }

        for (var i = 0; i < ActiveEnemies.Count; i++)
        {
            var enemy = ActiveEnemies[i];

            // NearestEnemy returns true only for the last focused enemy within the very-close
            // threshold, so the scan stops there at once. Otherwise the closest visible enemy
            // within lock distance wins, for example one at 12 over one at 20 with a lock distance
            // of 30.
            if (NearestEnemy(playerPosition, enemy, maxLockDistance, ref nearestDistance, ref nearestEnemy))
                return nearestEnemy;
        }

        // Not updated on the early returns above, so a kept lock leaves the focus unchanged.
        _lastFocussedEnemy = nearestEnemy;
        return nearestEnemy;
    }


    /// <summary>
    /// Returns the transforms of enemies strictly closer than secondaryRange to position. Dead
    /// enemies and those still inside the post-spawn window are skipped, but there is no
    /// line-of-sight test.
    /// </summary>
    public List<Transform> GetEnemiesInRange(Vector3 position, float secondaryRange)
    {
        var result = new List<Transform>();
        for(int i = 0; i < ActiveEnemies.Count; i++)
        {
            var enemy = ActiveEnemies[i];
            if (enemy.IsDead || enemy.SpawnTime + NotAttackableAfterSpawnTime > Time.time)
                continue;
            var distance = Vector3.Distance(enemy.transform.position, position);
            if (distance < secondaryRange)
            {
                result.Add(enemy.transform);
            }
        }
        return result;
    }

    public void SetActive(bool active)
    {
        this._active = active;
        // Stops only the running wave spawn. CheckBombNear keeps looping and just idles while
        // inactive.
        if (!Active)
            StopCoroutine("SpawnEnemies");
    }

    /// <summary>
    /// Reads one wave row into the spawn ranges, the weighted prefab list and the per-type caps,
    /// replacing the previous wave's values.
    /// </summary>
    public void SetSpawnValues(GSWavesRow wave)
    {
        _spawnDelayRange = new RangeFloat(wave.EnemySpawnDelayMin, wave.EnemySpawnDelayMax);
        _inGroupAmountRange = new RangeInt(wave.EnemyGroupAmountMin, wave.EnemyInGroupAmountMax);
        _groupAmountRange = new RangeInt(wave.EnemyGroupAmountMin, wave.EnemyGroupAmountMax);
        this._probabilityItems = new List<ProbabilityItem<EnemyBase>>();
        _notNearBombGroupRange = new RangeInt(wave.NotNearBombGroupMin, wave.NotNearBombGroupMax);
        _notNearBombEnemiesRange = new RangeInt(wave.NotNearBombEnemiesMin, wave.NotNearBombEnemiesMax);
        _maxEnemiesAlive = wave.MaxEnemiesAlive;
        _probabilityItemMapping.Clear();
        _maxAlive.Clear();
        float spawnProb = 0f;
        float craterProb = 0f;
        for (var i = 0; i < _enemyPrefabs.Length; i++)
        {
            var enemy = _enemyPrefabs[i];
            var name = enemy.Name;
            // Each prefab needs a probability column named after it. float.Parse throws if the
            // column is missing or is not a number, and Add throws on duplicate prefab names.
            var probability = float.Parse(wave.GetStringData(name + "Probability"), CultureInfo.InvariantCulture);
            var item = new ProbabilityItem<EnemyBase>(probability, enemy);
            _probabilityItemMapping.Add(name, item);
            this._probabilityItems.Add(item);

            // An empty value means no alive cap for this type.
            var maxAlive = wave.GetStringData("Max" + name + "Alive");
            if (!string.IsNullOrEmpty(maxAlive))
                _maxAlive.Add(name, int.Parse(maxAlive));

            if (enemy.CanSpawnInCrater)
            {
                craterProb += probability;
            }
            else
            {
                spawnProb += probability;
            }
            
        }
        // For example, crater weights of 1 and other weights of 3 give 0.25. If all weights are
        // zero the result is NaN, and the random comparison in SpawnEnemies is then never true.
        _lavaSpawnProbability = craterProb / (craterProb + spawnProb);
        // The debug prefab gets a huge weight, so it wins almost every choice.
        if (_enemyDebug)
            this._probabilityItems.Add(new ProbabilityItem<EnemyBase>(100000000000f, _enemyDebug));
        _spawnsOfType.Clear();
    }

    /// <summary>
    /// Handler for an enemy's Deactivate event. With a delay, the enemy stays in ActiveEnemies, and
    /// so counts toward the alive caps, for that time. The kill event and the despawn happen at
    /// once either way.
    /// </summary>
    public void EnemyDeactivated(EnemyBase enemy, float delay)
    {
        if (delay > 0)
        {
            this.DelayExec(delay, () => { this.ActiveEnemies.Remove(enemy); });
        }
        else
        {
            ActiveEnemies.Remove(enemy);
        }
        this.OnEnemyKilled(enemy);
        PoolManager.Enemies.Despawn(enemy.transform);
    }

    /// <summary>
    /// Stops the running wave spawn, then after _delayEnemyBeamout calls BeamOutKill on every
    /// active enemy not listed in except. Update can start spawning again while spawning is still
    /// active.
    /// </summary>
    public void BeamOutKillAllEnemies(params EnemyBase[] except)
    {
        StopCoroutine("SpawnEnemies");
        this.DelayExec(_delayEnemyBeamout, () =>
        {
            for (int i = 0; i < ActiveEnemies.Count; i++)
            {
                var a = ActiveEnemies[i];
                if (except.Contains(a))
                    continue;
                a.BeamOutKill();
            }
        });
    }

    private bool NearestEnemy(Vector3 playerPosition, EnemyBase enemy, float maxLockDistance, ref float nearestDistance, ref EnemyBase closestEnemy)
    {
        // Dead or unattackable enemies are skipped, as are those spawned less than
        // NotAttackableAfterSpawnTime ago.
        if (enemy.IsDead || !enemy.IsAttackable || enemy.SpawnTime + NotAttackableAfterSpawnTime > Time.time)
            return false;

        var dist = Vector3.Distance(enemy.transform.position, playerPosition);

        if (dist < _veryCloseEnemyThreshold && enemy == _lastFocussedEnemy)
        {
            closestEnemy = enemy;
            return true;
        }

        // The ray is cast only over the player-to-enemy distance. A hit on the planet surface
        // layer means the planet lies between them, so the enemy cannot be locked.
        if (dist < maxLockDistance && dist < nearestDistance)
        {
            //lock can not get on the other side of the planet
            bool overPlanet = Physics.Raycast(new Ray(playerPosition, enemy.transform.position - playerPosition), dist,
                PlanetSurfaceLayerMask, QueryTriggerInteraction.Ignore
                );

            if (overPlanet)
                return false;

            closestEnemy = enemy;
            nearestDistance = dist;
        }
        return false;
    }


    private IEnumerator CheckBombNear()
    {
        bool nearLastTime = false;
        while (true)
        {
            if (!Active)
            {
                yield return new WaitForSeconds(1f);
                continue;
            }
            // Only the change from far to near forces a spawn. The 4-second wait keeps the forced
            // spawn from repeating at once.
            bool near = Singleton<BombSpawner>.Instance.PlayerNearBomb(_nearBombSpawnRobotsDistance);
            if(near && !nearLastTime)
            {
                _interval = 0f;
                Debug.Log("Force Spawn Near Bomb");
                yield return new WaitForSeconds(4f);
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }
            nearLastTime = near;
        }
    }

    /// <summary>
    /// Spawns one wave batch: it picks several group locations, then places several enemies per
    /// group. Locations come from nearby environment spawn points or from random surface points.
    /// </summary>
    private IEnumerator SpawnEnemies()
    {
        _interval = Random.Range(_spawnDelayRange.min, _spawnDelayRange.max);

        // This exits before _timer is reset, so Update keeps retrying every frame while the player
        // is dead or the alive cap is reached.
        if (Singleton<PhysicsPlayer>.Instance.IsDead || ActiveEnemies.Count >= _maxEnemiesAlive)
            yield break;
        var nearBomb = OverrideNearBombSpawning || Singleton<BombSpawner>.Instance.PlayerNearBomb(_nearBombSpawnRobotsDistance);
        // Away from bombs, spawns come less often, for example a rolled 6 s becomes 9 s, and the
        // smaller not-near-bomb group and enemy ranges are used.
        if (!nearBomb)
            _interval *= 1.5f;
        _timer = 0;
        if (!nearBomb)
            _groups = UnityUtils.RandomBetween(_notNearBombGroupRange);
        else
            _groups = UnityUtils.RandomBetween(_groupAmountRange);

        List<EnemySpawnPoint> specialSpawns = new List<EnemySpawnPoint>();
        // Collects spawn point groups whose parent lies within the distance ring. Child colliders
        // resolve to their parent, and duplicates are dropped.
        foreach (var c in Physics.OverlapSphere(Singleton<PhysicsPlayer>.Instance.transform.position, _distanceToPlayerRange.max, EnemySpawnPointLayerMask))
        {
            var parent = c.GetComponent<EnemySpawnPoint>().SelfOrParentCollider;
            var distance = Vector3.Distance(Singleton<PhysicsPlayer>.Instance.transform.position, parent.transform.position);
            if(UnityUtils.IsBetween(_distanceToPlayerRange, distance))
            {
                var spawn = parent.GetComponent<EnemySpawnPoint>();
                if (!specialSpawns.Contains(spawn))
                    specialSpawns.Add(spawn);
            }
        }
        Dictionary<string, ProbabilityItem<EnemyBase>> stops = new Dictionary<string, ProbabilityItem<EnemyBase>>();
        for (int i = 0; i < _groups; i++)
        {
            if(_enemyDebug != null)
            {
                // With a debug prefab, the loop counter jumps to the end, so only this one group
                // runs.
                i = _groups;
            }

            if (!nearBomb)
                _enemies = UnityUtils.RandomBetween(_notNearBombEnemiesRange);
            else
                _enemies = UnityUtils.RandomBetween(_inGroupAmountRange);

            Vector3 spawnposition;

            spawnposition = default(Vector3);
            bool check = true;
            var count = 0;
            bool specialSpawn = false;

            List<Vector3> specialSpawnPoints = new List<Vector3>();
            bool inCrater = false;
            while (check)
            {
                // The chance of using a spawn point group grows with failed tries: 0.3 at 0 tries
                // and about 0.996 at 60. PopRandom removes the group, so each group is used at
                // most once per batch.
                if(specialSpawns.Count > 0 && Random.value < count * 0.0116f + 0.3f)
                {
                    //with a certain probability start spawning at enviro spawn points
                    specialSpawnPoints.AddRange(specialSpawns.PopRandom().GetSpawnPoints());
                    specialSpawn = true;
                    check = false;
                    continue;
                }
                spawnposition = Random.insideUnitCircle.normalized * Random.Range(_distanceToPlayerRange.min, _distanceToPlayerRange.max + 1);
                spawnposition = new Vector3(spawnposition.x, 0, spawnposition.y);
                spawnposition = Singleton<PhysicsPlayer>.Instance.transform.TransformDirection(spawnposition);
                spawnposition += Singleton<PhysicsPlayer>.Instance.transform.position;
                spawnposition = spawnposition.normalized * PlanetMarker.Radius;
                // A random spot must lie more than half the min distance from the player, and a
                // 15-unit sphere there must touch nothing on the combined mask.
                if (Vector3.Distance(spawnposition, Singleton<PhysicsPlayer>.Instance.transform.position) > _distanceToPlayerRange.min / 2f &&
                        !Physics.CheckSphere(spawnposition, 15, EnemyAndPlanetSurfaceLayerMask
                        ))
                {
                    //crater might be on enemies required position, check if crater bool is set
                    inCrater = Physics.CheckSphere(spawnposition, 15, CratersLayerMask);
                    if (!inCrater)
                    {
                        //has no enemy and no crater
                        check = false;
                        specialSpawn = false;
                    }
                    else
                    {
                        //only lava enemies?
                        if (_probabilityItems.Any(o => o.Item.CanSpawnInCrater && o.Probability > 0))
                        {
                            //try around 50 times, after 55 just stop to avoid endless looping
                            //also do this with a probability proportional to the amount of enemies left to spawn
                            //this is for edge cases where there is only one group of enemies that can only spawn in craters. 
                            if (count > 55 || _lavaSpawnProbability > UnityEngine.Random.value)
                            {
                                // A crater spot is accepted only if some crater-capable prefab has
                                // weight. Acceptance then happens with chance
                                // _lavaSpawnProbability, or always once more than 55 tries have
                                // failed.
                                check = false;
                                specialSpawn = false;
                            }
                        }
                    }
                }

                if (check)
                {
                    count++;
                    // More than 60 failed tries end the whole batch, so the remaining groups are
                    // skipped as well. Every fifth failure yields a frame.
                    if (count > 60)
                    {
                        yield break;
                    }
                    else if (count % 5 == 0)
                        yield return null;
                }
            }

            _placeTransform.position = spawnposition;
            // The placer's up axis points along the surface normal, so ring offsets transformed by
            // it lie tangent to the planet.
            _placeTransform.rotation = Quaternion.LookRotation(Vector3.forward, spawnposition);

            List<int> possiblePositions = new List<int>(Enumerable.Range(0, 8));

            for (var j = 0; j < _enemies; j++)
            {
                // Rebuilt for each enemy, because the alive counts change as enemies spawn. A
                // prefab is excluded if it may not spawn away from bombs or if its type has
                // reached its _maxAlive cap.
                stops.Clear();
                for (int index = 0; index < _enemyPrefabs.Length; index++)
                {
                    var preFabHolder = _enemyPrefabs[index];
                    if (!nearBomb && !preFabHolder.SpawnWhenNotNearBomb 
                        || _maxAlive.ContainsKey(preFabHolder.Name) && ActiveEnemies.Count(o => o.EnemyType == preFabHolder.EnemyType) >= _maxAlive[preFabHolder.Name])
                    {
                        stops.Add(preFabHolder.Name, _probabilityItemMapping[preFabHolder.Name]);
                    }
                }
                // In a crater, every prefab that cannot spawn in craters is excluded as well.
                if (inCrater)
                {
                    for (var k = 0; k < _enemyPrefabs.Length; k++)
                    {
                        var enemyPrefabHolder = _enemyPrefabs[k];
                        if (!enemyPrefabHolder.CanSpawnInCrater && !stops.ContainsKey(enemyPrefabHolder.Name))
                        {
                            stops.Add(enemyPrefabHolder.Name, _probabilityItemMapping[enemyPrefabHolder.Name]);
                        }
                    }
                }
                // When every prefab is excluded, the group ends early.
                if (stops.Count == _probabilityItems.Count)
                {
                    break;
                }
                //if we could not find good spawn points end wave
                if (specialSpawn && specialSpawnPoints.Count == 0)
                    break;
                // Weighted pick from _probabilityItems, ignoring the excluded items.
                var enemyPrefab = _probabilityItems.ChooseRandom(stops.Values.ToArray());
                if (_enemyDebug != null)
                {
                    enemyPrefab = _enemyDebug;
                    // A debug spawn ends the enemy loop after this enemy.
                    j = _enemies;
                }
                var spawn = PoolManager.Enemies.Spawn(enemyPrefab.transform);
                var enemy = spawn.GetComponent<EnemyBase>();
                enemy.Deactivate -= this.EnemyDeactivated;
                enemy.Deactivate += this.EnemyDeactivated;
                enemy.SetTarget(Singleton<PhysicsPlayer>.Instance.transform);
                this.ActiveEnemies.Add(enemy);
                if (enemy.MaxCountPerWave > 0)
                {
                    if (!this._spawnsOfType.ContainsKey(enemy.EnemyType))
                    {
                        _spawnsOfType.Add(enemy.EnemyType, 1);
                    }
                    else
                    {
                        _spawnsOfType[enemy.EnemyType]++;
                    }
                    if (_spawnsOfType[enemy.EnemyType] >= enemy.MaxCountPerWave)
                    {
                        // Once a type reaches its per-wave cap, its weight drops to zero until the
                        // next SetSpawnValues call.
                        _probabilityItems.First(o => o.Item.EnemyType == enemy.EnemyType).Probability = 0;
                    }
                }

                if (specialSpawn)
                {
                    // Spawn point groups give each enemy a distinct point, and the group ends when
                    // the points run out.
                    spawn.position = specialSpawnPoints.PopRandom();
                }
                else
                {
                    spawn.position = spawnposition;
                    // The first enemy of a group stands at the centre. Each later one takes a ring
                    // offset that is not yet used, turned into the surface frame and projected
                    // back onto the sphere.
                    var nextPositionIndex = possiblePositions.PopRandom();
                    var next = _placeTransform.TransformDirection(_innerSpawnPositions[nextPositionIndex]);
                    spawnposition = (next + _placeTransform.position).normalized * PlanetMarker.Radius;
                }
                Singleton<ParticleManager>.Instance.PlayEffect(enemy.SpawnEffect, spawn.position, Vector3.ProjectOnPlane(spawn.forward, spawn.position).normalized);

                // Rotates the enemy so its up axis matches the surface normal at its position.
                spawn.rotation = Quaternion.FromToRotation(spawn.up, spawn.position) * spawn.rotation;
                // Reaching the alive cap ends the whole batch. Otherwise enemies appear 0.2 s
                // apart.
                if (ActiveEnemies.Count >= _maxEnemiesAlive)
                    yield break;
                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    /// <summary>
    /// Returns a distance from the distance ring with a random sign, each sign with a 50% chance.
    /// </summary>
    private float GetNewCoordinate()
    {
        //Generate distance
        float distance = UnityEngine.Random.Range(this._distanceToPlayerRange.min, this._distanceToPlayerRange.max);
        if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
        {
            return distance * -1;
        }
        return distance;
    }

    protected virtual void OnEnemyKilled(EnemyBase obj)
    {
        // Copying the delegate to a local means it cannot change between the null check and the
        // call.
        var handler = EnemyKilled;
        if (handler != null) handler(obj);
    }
}
